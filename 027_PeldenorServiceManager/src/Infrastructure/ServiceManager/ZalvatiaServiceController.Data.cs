/*
 * Web API actions on a partial controller that expose stored device history (events, alarms,
 * exceptions, properties, status, measurements) and live readings from a device service, plus
 * process and service diagnostics. Most GET actions that take a time range parse the start and end
 * strings, convert them to UTC ticks and pass them to a singleton store: DeviceEvents,
 * DeviceProperties or DeviceMeasurements. Most actions return an anonymous object serialized as
 * JSON, with a success flag and the store's result. POST actions read the raw request body
 * synchronously and deserialize it with JavaScriptSerializer. Actions that use a live
 * DeviceService first look it up through PeldenorCoreService and return success false when none is
 * found. GetInsights combines several stores and builds its lists with the CountTuples and
 * GroupTuples helpers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using MongoDB.Bson;
using Peldenor.Sensor;
using Peldenor.Infrastructure.Core;
using System.Web.Script.Serialization;
using System.Globalization;

namespace Peldenor.Infrastructure.ServiceManager
{
    public partial class ZalvatiaServiceController : ApiController
    {
        /// <summary>
        /// Builds a dashboard summary over one time range: per-device, per-source counts of events,
        /// alarms and exceptions, and per-device, per-source time series of battery level, signal
        /// strength and status. Every query passes null for device and source.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetInsights(string startTime, string endTime)
        {
            // DateTime.Parse uses the server's current culture, so the same text can give a
            // different day and month order on another machine; a null or unparseable string
            // throws before any query runs. ToUniversalTime treats an unspecified kind as local
            // time before converting, and Ticks counts 100-nanosecond units, which is the unit the
            // stores receive.
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture);
            var stime = start.ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture);
            var etime = end.ToUniversalTime();

            // The first argument names the collection to read, so the string must match the stored
            // collection name exactly as written.
            List<BsonDocument> docevent = DeviceEvents.Instance.RetrieveDeviceEventData("DeviceEvents", null, null, stime.Ticks, etime.Ticks);
            var EventCounts = new List<EventCounts>();
            foreach (var doc in docevent)
            {
                // Each document either raises the count of an existing DeviceID/Source entry or
                // adds a new entry, so every pair appears at most once in the list.
                CountTuples(doc, ref EventCounts);
            }

            List<BsonDocument> docalarm = DeviceEvents.Instance.RetrieveDeviceEventData("DeviceAlarms", null, null, stime.Ticks, etime.Ticks);
            var AlarmCounts = new List<EventCounts>();
            foreach (var doc in docalarm)
            {
                CountTuples(doc, ref AlarmCounts);
            }

            List<BsonDocument> docexcpetion = DeviceEvents.Instance.RetrieveDeviceEventData("DeviceExcpetions", null, null, stime.Ticks, etime.Ticks);
            var ExceptionCounts = new List<EventCounts>();
            foreach (var doc in docexcpetion)
            {
                CountTuples(doc, ref ExceptionCounts);
            }

            // Unlike the signal strength query, this call passes a trailing true; its effect is
            // decided inside GetDynamicProperties.
            List<BsonDocument> docbattery = DeviceProperties.Instance.GetDynamicProperties(null, null, "BatteryLevel", stime.Ticks, etime.Ticks,true);
            var batteryData = new List<TimedValues>();
            foreach (var doc in docbattery)
            {
                GroupTuples(doc, "Value", ref batteryData);
            }

            List<BsonDocument> docrssi = DeviceProperties.Instance.GetDynamicProperties(null, null, "SignalStrength", stime.Ticks, etime.Ticks);
            var rssiData = new List<TimedValues>();
            foreach (var doc in docrssi)
            {
                GroupTuples(doc, "Value", ref rssiData);
            }

            List<BsonDocument> docstatus = DeviceEvents.Instance.GetDeviceStatus(null, null, stime.Ticks, etime.Ticks);
            var statusData = new List<TimedValues>();
            foreach (var doc in docstatus)
            {
                // Status documents keep their value in the Event field rather than Value, so that
                // field name is passed to the grouping helper.
                GroupTuples(doc, "Event", ref statusData);
            }

            // The anonymous property names become the JSON keys the client reads, so renaming them
            // changes the response shape.
            return Json(new
            {
                success = true,
                eventCount = EventCounts,
                alarmCount = AlarmCounts,
                exceptionCount = ExceptionCounts,
                batteryData = batteryData,
                rssiData = rssiData,
                statusData = statusData
            });
        }

        /// <summary>
        /// Counts documents per DeviceID and Source pair. It searches the list linearly, so the
        /// cost grows with the number of distinct pairs. Example: documents (A,x), (A,x), (B,x)
        /// give [{A,x,2}, {B,x,1}]. The list is changed in place.
        /// </summary>
        private void CountTuples(BsonDocument bs, ref List<EventCounts> list)
        {
            // BsonDocument.GetValue throws when the field is absent, so every document must carry
            // DeviceID and Source.
            var id = bs.GetValue("DeviceID").ToString();
            var source = bs.GetValue("Source").ToString();
            int idx = list.FindIndex(o => o.DeviceID == id && o.Source == source);
            if (idx >= 0)
                list[idx].Count++;
            else
                list.Add(new EventCounts() { DeviceID = id, Source = source, Count = 1 });
        }

        /// <summary>
        /// Groups documents into one TimedValues entry per DeviceID and Source pair and appends a
        /// time/value point for each document, in the order the documents arrive. The chosen field
        /// is turned into a string, so numbers and text share one value type.
        /// </summary>
        private void GroupTuples(BsonDocument bs, string field, ref List<TimedValues> list)
        {
            var id = bs.GetValue("DeviceID").ToString();
            var source = bs.GetValue("Source").ToString();
            var value = bs.GetValue(field).ToString();
            // ToInt64 requires Timestamp to hold a numeric BSON value.
            var time = bs.GetValue("Timestamp").ToInt64();
            int idx = list.FindIndex(o => o.DeviceID == id && o.Source == source);
            if (idx >= 0)
                list[idx].Values.Add(new TimeValue() { Time = time, Value = value });
            else
            {
                var newvalue = new TimedValues() { DeviceID = id, Source = source };
                // Values is added to right after construction, so TimedValues must already create
                // the list itself.
                newvalue.Values.Add(new TimeValue() { Time = time, Value = value });
                list.Add(newvalue);
            }
        }

        /// <summary>
        /// Static properties take no time range and come back exactly as the store returns them.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDeviceStaticProperties(string deviceID, string source)
        {
            var data = DeviceProperties.Instance.GetStaticProperties(deviceID, source);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Returns the time series of one named property for one device and source within the UTC
        /// tick range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDeviceDynamicProperties(string deviceID, string source, string property, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceProperties.Instance.GetDynamicProperties(deviceID, source, property, start.Ticks, end.Ticks);

            return Json(new
            {
                success = true,
                value = data
            });

        }

        /// <summary>
        /// Returns the distinct dynamic property data the store finds for the device and source
        /// within the range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDictinctProperties(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceProperties.Instance.GetDistinctDynamicProperties(deviceID, source, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Returns the stored events for one device and source within the range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetEvents(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceEvents.Instance.GetDeviceEvents(deviceID, source, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Returns the stored alarms for one device and source within the range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetAlarms(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceEvents.Instance.GetDeviceAlarms(deviceID, source, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Returns the stored exceptions for one device and source within the range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetExceptions(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceEvents.Instance.GetDeviceExceptions(deviceID, source, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Returns counts for one event name across devices, as computed by the store for the
        /// range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDeviceEventsCounts(string eventName, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceEvents.Instance.GetEventsCounts(eventName, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Downtime is computed by the store from the device's records in the range.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDevicesDownTime(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var data = DeviceEvents.Instance.GetDeviceDownTime(deviceID, source, start.Ticks, end.Ticks);
            return Json(new
            {
                success = true,
                value = data
            });
        }

        [HttpGet]
        public IHttpActionResult GetDeviceStatus(string deviceID, string source, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            // ToJson turns the BSON documents into a JSON string first, so the client gets value
            // as a string to parse, not as a nested object like the other actions return.
            var data = DeviceEvents.Instance.GetDeviceStatus(deviceID, source, start.Ticks, end.Ticks).ToJson();
            return Json(new
            {
                success = true,
                value = data
            });
        }

        /// <summary>
        /// Reads current values from a live device service named by serviceName instead of from
        /// stored history.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetReadings(string serviceName, string deviceID)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }
            else
            {
                return Json(new { success = true, result = deviceService.GetCurrentReadings(deviceID) });
            }
        }


        /// <summary>
        /// The body must be JSON with an MPs list whose items carry Device, Source and Channel.
        /// Each point is looked up in turn, and the results are returned in request order. Reading
        /// .Result blocks the request thread until the body has been read.
        /// </summary>
        [HttpPost]
        public IHttpActionResult GetReadingsByMPs()
        {
            var content = Request.Content;
            string jsonString = content.ReadAsStringAsync().Result;
            var ser = new JavaScriptSerializer();
            RetrieveDataRequest req = ser.Deserialize<RetrieveDataRequest>(jsonString);

            // Passing null as the service name leaves the choice of service to GetDeviceService.
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }

            List<SensingData> retList = new List<SensingData>();
            foreach (var mp in req.MPs)
            {
                // Channel arrives as text and int.Parse throws on anything that is not an integer,
                // failing the whole request. A null reading is still added, so positions in the
                // result match positions in MPs.
                SensingData data = deviceService.GetSingleLastReading(mp.Device, mp.Source, int.Parse(mp.Channel));
                retList.Add(data);
            }

            return Json(new { success = true, result = retList });
        }

        [HttpGet]
        public IHttpActionResult GetSingleReading(string deviceID, string source, int channel)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }

            SensingData data = deviceService.GetSingleLastReading(deviceID, source, channel);
            // success reports whether a reading was found, and result is null when none was.
            return Json(new { success = data != null, result = data });
        }

        [HttpGet]
        public IHttpActionResult GetReadingsByChannel(string serviceName, string deviceID)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }
            else
            {
                // Returns measurements grouped as GetCurrentMeasurements provides them, rather
                // than the reading list of GetReadings.
                return Json(new { success = true, result = deviceService.GetCurrentMeasurements(deviceID) });
            }
        }


        /// <summary>
        /// A device with no parent, or whose parent is itself, is queried alone. Otherwise the
        /// parent and child IDs are passed together. Time strings go to the store unparsed, and
        /// downSample is passed through.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetReadings(string parentID, string deviceID, string startTime, string endTime, bool downSample)
        {
            if (string.IsNullOrEmpty(parentID) || parentID == deviceID)
            {
                var readings = DeviceMeasurements.Instance.GetMeasurements(deviceID, startTime, endTime, downSample);
                return Json(new { success = true, result = readings });
            }
            else
            {
                var readings = DeviceMeasurements.Instance.GetMeasurements(parentID, deviceID, startTime, endTime, downSample);
                return Json(new { success = true, result = readings });
            }
        }


        [HttpGet]
        public IHttpActionResult GetAvailableDataInfo(string serviceName)
        {
            // Reports what stored data the store lists for the named service.
            var info = DeviceMeasurements.Instance.GetAvailableDataInfo(serviceName);
            return Json(new { success = true, result = info });
            
        }

        [HttpGet]
        public IHttpActionResult GetStatistics(string serviceName, string deviceID, string source, int channel, string startTime, string endTime)
        {
            var start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime();
            var end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime();
            // Statistics are computed for a single channel over the UTC tick range.
            var stat = DeviceMeasurements.Instance.GetMeasurementStatistics(deviceID, source, channel, start.Ticks, end.Ticks);
            return Json(new { success = true, result = stat });
        }

        [HttpGet]
        public IHttpActionResult GetRangedDataInfo(string user, string startTime, string endTime)
        {
            // Both bounds stay 0 unless both strings are given. If only one is supplied, it is
            // ignored and the store receives 0 and 0.
            long start = 0;
            long end = 0;
            if(!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                start = DateTime.Parse(startTime, CultureInfo.CurrentCulture).ToUniversalTime().Ticks;
                end = DateTime.Parse(endTime, CultureInfo.CurrentCulture).ToUniversalTime().Ticks;
            }
            var info = DeviceMeasurements.Instance.GetRangedDataInfo(user, start, end);
            return Json(new { success = true, result = info });
        }


        [HttpPost]
        public IHttpActionResult RetrieveData()
        {
            var content = Request.Content;
            string jsonString = content.ReadAsStringAsync().Result;
            var ser = new JavaScriptSerializer();
            RetrieveDataRequest req = ser.Deserialize<RetrieveDataRequest>(jsonString);
            string results = DeviceMeasurements.Instance.RetrieveData(req);
            // Standard JSON has no NaN literal, so each " NaN," in the store's text becomes "
            // 0/0,", which yields NaN when evaluated as JavaScript. Only a NaN with a space before
            // it and a comma after it is matched, so one closing an array, such as " NaN]", stays
            // unchanged.
            results = results.Replace(" NaN,", " 0/0,");
            return Json(new { success = true, result = results });
        }

        [HttpPost]
        public IHttpActionResult DeleteData(int mode)
        {
            var content = Request.Content;
            string jsonString = content.ReadAsStringAsync().Result;
            var ser = new JavaScriptSerializer();
            RetrieveDataRequest req = ser.Deserialize<RetrieveDataRequest>(jsonString);
            // The meaning of mode is decided by DeleteData; the action only passes it through with
            // the deserialized request.
            string results = DeviceMeasurements.Instance.DeleteData(req, mode);
            return Json(new { success = true, result = results });
        }

        [HttpPost]
        public IHttpActionResult ExportData()
        {
            var content = Request.Content;
            string jsonString = content.ReadAsStringAsync().Result;
            var ser = new JavaScriptSerializer();
            RetrieveDataRequest req = ser.Deserialize<RetrieveDataRequest>(jsonString);
            // The export result string comes back inside the same success envelope.
            string results = DeviceMeasurements.Instance.ExportData(req);
            return Json(new { success = true, result = results });
        }

        [HttpGet]
        public IHttpActionResult GetMeasurePoints(string deviceID)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }

            // The device is looked up by ID in the service's Devices collection, and its measure
            // points are returned as objects.
            IDevice device = deviceService.Devices[deviceID];
            var ser = new JavaScriptSerializer();
            return Json(new { success = true, result = device.GetMeasurePoints() });
        }

        [HttpPost]
        public IHttpActionResult SetMeasurePoints(string deviceID)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }

            var content = Request.Content;
            string jsonString = content.ReadAsStringAsync().Result;

            var ser = new JavaScriptSerializer();
            // The body must be a JSON array of measure points. success reports the bool that the
            // device's SetMeasurePoints returns.
            List<MeasurePointExt> points = ser.Deserialize<List<MeasurePointExt>>(jsonString);

            IDevice device = deviceService.Devices[deviceID];
            return Json(new { success = device.SetMeasurePoints(points) });
        }

        [HttpPost]
        public IHttpActionResult SetMeasureUnit(string deviceID, string name, string channel, string unit)
        {
            DeviceService deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
            if (deviceService == null)
            {
                return Json(new { success = false });
            }
            
            IDevice device = deviceService.Devices[deviceID];
            // Name, channel and unit come from the query string as text, and success mirrors the
            // device's return value.
            return Json(new { success = device.SetMeasureUnit(name, channel, unit) });
        }

        /// <summary>
        /// id selects the report: 0 for CPU share and memory, 1 for process start time, 2 for
        /// service and device counts. Any other value returns success false.
        /// </summary>
        [HttpGet]
        public IHttpActionResult SystemInfo(int id)
        {
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();

            if (id == 0)
            {
                // User processor time divided by total processor time gives the user-mode share of
                // CPU time used, not current load. Example: 300 ms user out of 400 ms total gives
                // 0.75. A total of zero gives NaN.
                var processorTime = Math.Round(current.UserProcessorTime.TotalMilliseconds / current.TotalProcessorTime.TotalMilliseconds, 2);
                // The long divided by a float gives megabytes in powers of ten, in float
                // precision. Example: 52,428,800 bytes becomes 52.4288, rounded to 52.43.
                var memoryUsage = Math.Round((double)(current.PrivateMemorySize64 / 1e6f), 2);
                return Json(new { processorTime, memoryUsage });
            }
            else if (id == 1)
            {
                // Local start time with no year. In .NET format strings, "/" is replaced by the
                // current culture's date separator.
                string start = current.StartTime.ToString("HH:mm MM/dd");
                return Json(new { upSince = start });
            }
            else if (id == 2)
            {
                // All three counts come from the core service at the moment of the call.
                var totalService = PeldenorCoreService.Instance.GetServiceCount();
                var connectedDevices = PeldenorCoreService.Instance.GetConnectedDeviceCount();
                var disconnectedDevices = PeldenorCoreService.Instance.GetFailedDeviceCount();
                return Json(new { totalService, connectedDevices, disconnectedDevices });
            }

            return Json(new { success = false });
        }
    }
}
