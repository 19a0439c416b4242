/*
 * Serves device data from the core service as JSON over HTTP GET. GetDevices turns each device
 * into parent/child ID pairs. The reading, event and alarm actions pass IDs and time ranges to
 * singleton stores that return JSON text. That text is parsed back into objects and wrapped in a
 * TransactionResultGUI, so the response holds nested JSON instead of a quoted string. Event and
 * alarm ranges become UTC ticks, while reading ranges are passed on unparsed.
 */
using Newtonsoft.Json;
using Peldenor.Infrastructure.Core;
using System.Collections.Generic;
using System.Web.Http;
using System;
using System.Web.Http.Results;

namespace Peldenor.Infrastructure.ServiceManager.controllers
{
    public class WebAPIController : ApiController
    {
        [HttpGet]
        public IHttpActionResult GetDevices()
        {
            var dm = PeldenorCoreService.Instance.GetDeviceService();
            List<DeviceInfo> list = new List<DeviceInfo>();
            foreach (var device in dm.Devices.Values)
            {
                device.GetDeviceState();

                // Twin data counts as child entries only when it is exactly a List<object>; any
                // other type, or null, makes the as-cast yield null.
                var dlist = device.GetDeviceTwinData() as System.Collections.Generic.List<object>;

                if (dlist == null)
                {
                    // A device with no parent is listed as its own parent, so root device "A"
                    // becomes {DeviceID "A", ParentID "A"} and ParentID is never null here.
                    list.Add(new DeviceInfo() { DeviceID = device.ID, ParentID = device.Parent != null ? device.Parent.ID : device.ID });
                }
                else
                {
                    foreach (var d in dlist)
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // Each twin entry is serialized and read back with Json.NET so its Name
                        // can be reached dynamically whatever its runtime type; that Name becomes
                        // the child ID under this device.
                        var json = jsSerializer.Serialize(d);

                        dynamic jsonO = JsonConvert.DeserializeObject<object>(json);
                        list.Add(new DeviceInfo() { DeviceID = jsonO.Name, ParentID = device.ID });
                    }
                }
            }

            return Json(new TransactionResultGUI<List<DeviceInfo>>(list));
        }

        [HttpGetAttribute]
        [Route("~/webapi/getlastreadings/{deviceID}")]
        public IHttpActionResult GetLastReadings(string deviceID)
        {
            // If the service is not a DeviceService, the as-cast gives null and the response
            // carries only false.
            var dvm = PeldenorCoreService.Instance.GetDeviceService() as DeviceService;
            if(dvm == null)
                return Json(new TransactionResultGUI<bool>(false));

            // GetCurrentReadings returns JSON text, which is parsed here so it is embedded as
            // structure.
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(dvm.GetCurrentReadings(deviceID))));
        }

        [HttpGet]
        public IHttpActionResult GetReadings(string parentID, string deviceID, string startTime, string endTime)
        {
            // This overload differs from the next only by parentID; Web API chooses between them
            // by which query parameters are present.
            var json = DeviceMeasurements.Instance.GetMeasurements(parentID, deviceID, startTime, endTime);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }

        [HttpGet]
        public IHttpActionResult GetReadings(string deviceID, string startTime, string endTime)
        {
            var json = DeviceMeasurements.Instance.GetMeasurements(deviceID, startTime, endTime);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }

        [HttpGet]
        public IHttpActionResult GetEvents(string deviceID, string startTime, string endTime)
        {
            // Parsing uses the server's culture, so the same string can fail or mean another date
            // on a differently configured host; a time without a zone counts as local, e.g. 10:00
            // on a UTC+2 host becomes 08:00 UTC.
            var StartTime = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            var EndTime = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();

            // Null takes the place of the second ID when only one device is given.
            var json = DeviceEvents.Instance.GetDeviceEvents(deviceID, null, StartTime.Ticks, EndTime.Ticks);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }

        [HttpGet]
        public IHttpActionResult GetAlarms(string deviceID, string startTime, string endTime)
        {
            var StartTime = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            var EndTime = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();

            var json = DeviceEvents.Instance.GetDeviceAlarms(deviceID, null, StartTime.Ticks, EndTime.Ticks);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }

        [HttpGet]
        public IHttpActionResult GetEvents(string parentID, string deviceID, string startTime, string endTime)
        {
            var StartTime = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            var EndTime = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();

            var json = DeviceEvents.Instance.GetDeviceEvents(parentID, deviceID, StartTime.Ticks, EndTime.Ticks);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }

        [HttpGet]
        public IHttpActionResult GetAlarms(string parentID, string deviceID, string startTime, string endTime)
        {
            var StartTime = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            var EndTime = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();

            var json = DeviceEvents.Instance.GetDeviceAlarms(parentID, deviceID, StartTime.Ticks, EndTime.Ticks);
            return Json(new TransactionResultGUI<bool, object>(true, JsonConvert.DeserializeObject(json)));
        }
    }

    /// <summary>
    /// One row of the device list returned by GetDevices.
    /// </summary>
    public class DeviceInfo
    {
        public string ParentID { get; set; }
        public string DeviceID { get; set; }
    }
}
