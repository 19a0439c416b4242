/*
 * Exposes dashboard, panel and chart operations as HTTP endpoints under the dashboard route
 * prefix. Each action takes its inputs from the route, the query string or a dynamic JSON body,
 * passes them to the shared DashboardManager.Instance, and wraps the result in an anonymous JSON
 * object. An exception thrown inside an action's try block is caught and returned as a JSON body
 * with success false and the exception message, not as an HTTP error status. The actions keep no
 * state of their own and do not depend on the order in which they are called.
 */
#region Libraries
using MongoDB.Bson;
using Newtonsoft.Json;
using Peldenor.Infrastructure.Core;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.IO.Ports;
using System.Net.Http;
using System.Web.Http;
#endregion

namespace Peldenor.Infrastructure.ServiceManager.controllers
{
    public class DashboardController : ApiController
    {
        /// <summary>
        /// The email parameter is not part of the route template, so Web API binds it from the
        /// query string parameter of the same name.
        /// </summary>
        [HttpGet]
        [Route("~/dashboard/getDashboards")]
        public IHttpActionResult GetDashboards(string email)
        {
            object data = null;
            string msg = "";
            try
            {
                data = DashboardManager.Instance.GetDashboardsOnUser(email);
                // The anonymous property named msg takes its name from the local variable, and on
                // this path it is always the empty string.
                return Json(new { success = true, data = data, msg });
            }
            catch(Exception e)
            {
                // Only the exception's message text is returned to the caller; the stack trace and
                // inner exceptions are not part of the response.
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpGet]
        [Route("~/dashboard/getDashboardWidgets")]
        public IHttpActionResult GetDashboardWidgets()
        {
            object data = null;
            string msg = "";
            try
            {
                data = DashboardManager.Instance.GetDashboardWidgets();
                return Json(new { success = true, data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        /// <summary>
        /// The id route segment is passed to the manager as an unparsed string, so any lookup or
        /// validation of it happens there.
        /// </summary>
        [HttpGet]
        [Route("~/dashboard/getDashboard/{id}")]
        public IHttpActionResult GetDashboard(string id)
        {
            object data = null;
            string msg = "";
            try
            {
                data = DashboardManager.Instance.GetDashboardsOnId(id);
                return Json(new { success = true, data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpPost]
        [Route("~/dashboard/updateDashboard/{id}")]
        public IHttpActionResult updateDashboard(string id, [FromBody]dynamic parameters)
        {
            object data = null;
            string msg = "";
            try
            {
                // Indexing the dynamic body is resolved at runtime, so a value that cannot be
                // converted to string throws here and is reported through the catch block below.
                string model = parameters["Model"];
                data = DashboardManager.Instance.UpdateDashboardsOnId(id, model);
                return Json(new { success = true, data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpPost]
        [Route("~/dashboard/addNewDashboard")]
        public IHttpActionResult addNewDashboard([FromBody]dynamic parameters)
        {
            object data = null;
            string msg = "";
            try
            {
                // All four values are read before the manager is called, so a failure reading any
                // of them stops the dashboard from being created.
                string dashboardName = parameters["DashboardName"];
                string email = parameters["Email"];
                string model = parameters["Model"];
                string createdBy = parameters["CreatedBy"];
                data = DashboardManager.Instance.AddNewDashboard(dashboardName, email, model, createdBy, out msg);
                // This response has no success field; the manager reports the outcome through the
                // msg out parameter instead.
                return Json(new { data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        /// <summary>
        ///  Delete a dashboard
        /// </summary>
        [HttpPost]
        [Route("~/dashboard/deleteDashboard")]
        public IHttpActionResult deleteDashboard([FromBody]dynamic parameters)
        {
            bool data = false;
            string msg = "";
            try
            {
                // The dashboard to remove is named by the DashboardId key in the body, not by a
                // route segment as in the update action.
                string id = parameters["DashboardId"];
                data = DashboardManager.Instance.DeleteDashboard(id);
                // The manager's boolean sets both the success flag and the fixed message. For
                // example, false gives success false with "Failed to delete dashboard".
                msg = data ? "Dashboard deleted." : "Failed to delete dashboard";
                return Json(new { success = data, msg = msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpGet]
        [Route("~/dashboard/getDashboardSensorDataPanel/{dashboardPanelId}")]
        public IHttpActionResult GetDashboardSensorDataPanel(string dashboardPanelId)
        {
            object data = null;
            string msg = "";
            try
            {
                data = DashboardManager.Instance.GetSensorDataPanelOnId(dashboardPanelId);
                return Json(new { success = true, data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpPost]
        [Route("~/dashboard/addOrUpdateSensorDataPanel")]
        public IHttpActionResult addOrUpdateSensorDataPanel([FromBody]dynamic parameters)
        {
            object data = null;
            string msg = "";
            try
            {
                // The panel, device, source and channel values are passed to the manager as raw
                // strings with no checks here.
                string dashboardPanelId = parameters["DashboardPanelId"];
                string deviceId = parameters["DeviceId"];
                string source = parameters["Source"];
                string channel = parameters["Channel"];
                data = DashboardManager.Instance.ModifySensorDataPanel(dashboardPanelId, deviceId, 
                    source, channel, out msg);
                // success and data both hold the manager's return value, so the client sees the
                // same value in both fields, and msg is whatever the manager wrote to its out
                // parameter.
                return Json(new { success = data, data = data, msg = msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpGet]
        [Route("~/dashboard/getDashboardPanels/{dashboardId}")]
        public IHttpActionResult getDashboardPanels(string dashboardId)
        {
            string msg = "";
            try
            {
                // The dashboardId route value selects which dashboard's sensor data panels are
                // returned.
                var data = DashboardManager.Instance.GetDbSensorDataPanelsOnId(dashboardId);
                return Json(new { success = true, data = data, msg = msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpGet]
        [Route("~/dashboard/getDashboardDataChartPanel/{dashboardPanelId}")]
        public IHttpActionResult GetDashboardDataChartPanel(string dashboardPanelId)
        {
            object data = null;
            string msg = "";
            try
            {
                data = DashboardManager.Instance.GetDataChartPanelOnId(dashboardPanelId);
                return Json(new { success = true, data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }

        [HttpPost]
        [Route("~/dashboard/modifyDataChartPanel")]
        public IHttpActionResult modifyDataChartPanel([FromBody]dynamic parameters)
        {
            object data = null;
            string msg = "";
            try
            {
                string dashboardPanelId = parameters["DashboardPanelId"];
                // These values are read as plain strings, including the dates and the device id
                // list, so parsing them into dates or lists is left to the manager.
                string gwDeviceIds = parameters["GwDeviceIds"];
                string sensorType = parameters["SensorType"];
                string chartType = parameters["ChartType"];
                string startDate = parameters["StartDate"];
                string endDate = parameters["EndDate"];
                string editBy = parameters["EditBy"];
                string editByEmail = parameters["EditBy"];
                string chartName = parameters["ChartName"];
           
                // The manager receives every chart setting in a single call and reports its result
                // text through msg.
                data = DashboardManager.Instance.ModifyDataChartPanel(dashboardPanelId, gwDeviceIds, sensorType, chartType, startDate,
                    endDate, editBy, editByEmail, chartName, out msg);

                // As in addNewDashboard, the response carries only data and msg, with no success
                // field.
                return Json(new { data = data, msg });
            }
            catch (Exception e)
            {
                msg = e.Message;
                return Json(new { success = false, msg = msg });
            }
        }
    }
}
