/*
 * Exposes the HTTP API for managing sensor devices, reading their measurements, events and alarms,
 * editing notification and display settings, and handling licenses and firmware uploads. Nearly
 * every action gets the device service from the core service singleton, finds a device in its
 * Devices collection by ID, delegates the work to it, and wraps the outcome in a
 * TransactionResultGUI object returned as JSON. POST bodies are read synchronously and either
 * parsed as URL-encoded form fields or deserialized with JavaScriptSerializer. The controller
 * keeps no state of its own; device, settings, measurement and license state all live in shared
 * singletons, so every request sees and changes the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using Peldenor.Infrastructure.Core;
using System.Web.Http;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Logger;
using Newtonsoft.Json;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using System.Diagnostics;
using Peldenor.Sensor.Utils;
using System.Web.Script.Serialization;
using System.IO.Ports;

namespace Peldenor.Infrastructure.ServiceManager
{
    /// <summary>
    /// Every action requires an authenticated caller except Authenticate, which opts out with
    /// AllowAnonymous.
    /// </summary>
    [Authorize]
    public class PeldenorServiceController : ApiController
    {
        /// <summary>
        /// Returns one of three snapshots selected by id: 0 gives process CPU share and memory, 1
        /// gives the process start time, 2 gives service and device counts; any other id returns a
        /// single false.
        /// </summary>
        [HttpGet]
        public IHttpActionResult SystemInfo(int id)
        {
            Process p = System.Diagnostics.Process.GetCurrentProcess();
            switch (id)
            {
                case 0:
                    // Ratio of user-mode CPU time to total CPU time of this process, rounded to
                    // two decimals; for example 300 ms user out of 400 ms total gives 0.75.
                    double cpuload = Math.Round((double)p.UserProcessorTime.TotalMilliseconds / (double)p.TotalProcessorTime.TotalMilliseconds, 2);

                    // Private memory is divided by 1,000,000, giving decimal megabytes; 52,428,800
                    // bytes becomes 52.43.
                    return Json(new SystemInfoGUI<double, double>(cpuload, Math.Round((double)p.PrivateMemorySize64 / 1000000, 2)));
                case 1:
                    // The start time is formatted as hour:minute then month/day in the server's
                    // local time, with no year.
                    String upTimeString = p.StartTime.ToString("HH:mm MM/dd");


                    return Json(new SystemInfoGUI<String>(upTimeString));

                case 2:
                    // The three counts come from separate calls on the core service, so they are
                    // not taken as one atomic snapshot.
                    int serviceCount = PeldenorCoreService.Instance.GetServiceCount();
                    int devicecounnt = PeldenorCoreService.Instance.GetConnectedDeviceCount();


                    int failedDevicesCount = PeldenorCoreService.Instance.GetFailedDeviceCount();
                    return Json(new SystemInfoGUI<int, int, int>(serviceCount, devicecounnt, failedDevicesCount));
                default:
                    // Unknown ids get the same single-boolean shape the settings endpoints use for
                    // failure.
                    return Json(new TransactionResultGUI<bool>(false));
            }
                  
        }

        /// <summary>
        /// Form-post entry point: reads URL-encoded fields from the body, converts them to typed
        /// values and passes them to the typed AddDevice overload.
        /// </summary>
        [HttpPost]
        public IHttpActionResult AddDevice()
        {

            // The body is read by blocking on the async read, then parsed as a query string, so
            // fields arrive as in a "key=value&key=value" form post.
            NameValueCollection postParams = HttpUtility.ParseQueryString(Request.Content.ReadAsStringAsync().Result);

            string family = postParams.Get("family");
            string model = postParams.Get("model");
            string itf = postParams.Get("itf");
            string deviceAddress = postParams.Get("deviceaddress");
            string endPointAddress = postParams.Get("endpointAddress");
            string deviceID = postParams.Get("deviceID");
            string user = postParams.Get("user");
            string password = postParams.Get("password");
            // useSecureConnection and interval are required; a missing or malformed value makes
            // bool.Parse or int.Parse throw before any device is created.
            bool useSecureConnection = bool.Parse(postParams.Get("useSecureConnection"));
            // The interval is parsed with invariant culture and NumberStyles.Any, so surrounding
            // whitespace, a sign or group separators are accepted regardless of the server locale.
            int interval = int.Parse(postParams.Get("interval"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            string name = postParams.Get("deviceName");

            bool disconnectAfterRead =  bool.Parse(postParams.Get("disconnectAfterRead"));

            // Serial defaults that are passed to the overload even for TCP and USB devices, where
            // the overload ignores them.
            int baud = 0, databits = 0, stopbitsi = 0;
            System.IO.Ports.StopBits stopbits = StopBits.One;
            System.IO.Ports.Parity parity = Parity.Even;
            // Serial fields are read only for RS232 and RS485; for other interfaces baud, data
            // bits and stop bits stay 0, StopBits.One and Parity.Even.
            if (itf == "RS232" || itf == "RS485")
            {
                baud = int.Parse(postParams.Get("baud"));
                databits = int.Parse(postParams.Get("databits"));
                stopbitsi = int.Parse(postParams.Get("stopbits"));
                // Maps the numeric stop bits field to the enum: 0, 1 and 2 map to None, One and
                // Two; any other number keeps the StopBits.One default.
                switch (stopbitsi)
                {
                    case 0:
                        stopbits = StopBits.None;
                        break;
                    case 1:
                        stopbits = StopBits.One;
                        break;
                    case 2:
                        stopbits = StopBits.Two;
                        break;
                }

                // Parity must be an enum member name such as "None", "Odd" or "Even"; Enum.Parse
                // here is case-sensitive and throws on anything else.
                parity = (Parity)Enum.Parse(typeof(Parity), postParams.Get("parity"));
                // For serial interfaces the device ID is replaced by the endpoint address, which
                // the overload then parses as the bus address.
                deviceID = endPointAddress;
            }

            return AddDevice(family, model, itf, deviceAddress, endPointAddress, deviceID, user, password, useSecureConnection,
                baud, databits, stopbits, parity, interval, name, disconnectAfterRead);
        }

        /// <summary>
        /// Builds communication parameters for the interface, picks a protocol from family and
        /// model, names the device and registers it with the core service. For TCP the tcpPort
        /// argument carries the form's endpointAddress value and deviceID becomes the endpoint
        /// address; with itf "TCP", endpointAddress "1000" and an empty deviceID, the result is
        /// Port 1000 and EndPointAddress 0.
        /// </summary>
        [HttpPost]
        public IHttpActionResult AddDevice(string family, string model, string itf, string deviceAddress,
            string tcpPort, string deviceID, string user, string password, bool useSecureConnection, int baud,
            int databits, System.IO.Ports.StopBits stopbits, System.IO.Ports.Parity parity, int interval, string name,
            bool disconnectAfterRead)
        {

            // A missing device ID becomes "0" so the int.Parse calls below for TCP and serial
            // endpoints have a number to parse.
            if(string.IsNullOrEmpty(deviceID))
            {
                deviceID = "0";
            }

            CommParams commParams = null;

            // Interface names are matched exactly and case-sensitively; any other value leaves
            // commParams null and ends the request with "not supported".
            switch (itf)
            {
                case "TCP":
                    // Every interface gets a 2000 command timeout; tcpPort and deviceID must be
                    // numeric here or int.Parse throws.
                    commParams = new TCPCommParams { DeviceAddress = deviceAddress, Port = int.Parse(tcpPort), EndPointAddress = int.Parse(deviceID), CommandTimeout = 2000 };
                    break;
                case "USB":
                    commParams = new UsbParams { DeviceAddress = deviceAddress, CommandTimeout = 2000 };
                    // USB devices always stay connected between reads, whatever the caller asked
                    // for.
                    disconnectAfterRead = false;
                    break;
                case "RS485":
                case "RS232":

                    commParams = new SerialCommParams { DeviceAddress = deviceAddress, EndPointAddress = int.Parse(deviceID), BaudRate = baud, DataBits = databits, Parity = parity, StopBits = stopbits, CommandTimeout = 2000 };
                    // RS232 devices also stay connected between reads; RS485 keeps the caller's
                    // disconnectAfterRead choice.
                    if (itf == "RS232")
                        disconnectAfterRead = false;
                    break;
            }


            // Reached only for unsupported interfaces, before any settings object is built or any
            // device is registered.
            if (commParams == null)
            {
                return Json(new TransactionResultGUI<bool, string>(false, "not supported"));
            }

            DeviceSettings settings = new DeviceSettings
            {
                CommParams = commParams,
                Credential = new DeviceCredential { User = user, Password = password },
                DisconnectAfterRead = disconnectAfterRead
            };
            PeldenorServiceResult sr;            
            // Family and model are compared lower-cased, so matching is case-insensitive, but
            // family must not be null. A family or model not listed below leaves settings.Protocol
            // at its default value and the device is still added.
            switch (family.ToLower())
            {

                case "controller":
                    switch (model.ToLower())
                    {
                        case "platinum":
                            // Platinum controllers use the TCP variant over Ethernet and the RTU
                            // variant over every other interface.
                            if (itf == "TCP")
                                settings.Protocol = ProtocolType.Modbus_TCP;
                            else
                                settings.Protocol = ProtocolType.Modbus_RTU;
                            break;
                        case "iseries":
                        case "infinit":
                        case "ith":
                            settings.Protocol = ProtocolType.iSeries;
                            break;
                    }

                    break;
                case "iserver":
                    settings.Protocol = ProtocolType.Modbus_TCP;
                    break;
                // Any wireless model other than uwtc_rec12 falls back to the zwSeries protocol.
                case "wireless":
                    if (model.ToLower() == "uwtc_rec12")
                    {
                        settings.Protocol = ProtocolType.UWTCREC12;
                    }
                    else
                    {
                        settings.Protocol = ProtocolType.zwSeries;
                    }
                    // Wireless devices also get a 200 transaction timeout on the communication
                    // parameters built above, alongside the 2000 command timeout.
                    settings.CommParams.TransactionTimeout = 200;
                    break;
                case "daq":
                    switch (model.ToLower())
                    {
                        case "om_daq_xl":
                            settings.Protocol = ProtocolType.OM_DAQ_XL;
                            break;
                        case "om_daq_usb":
                            settings.Protocol = ProtocolType.OM_DAQ;
                            break;
                    }
                    break;  

                case "pressure":
                    switch(model.ToLower())
                    {
                        case "generic":
                            settings.Protocol = ProtocolType.Pressure;
                            break;
                    }
                    break;

            }


            
            // Model and family are stored exactly as received, not lower-cased.
            settings.Model = model;
            settings.Family = family;

            // Without a display name the device is named after its own ID as computed by the
            // settings object.
            if (string.IsNullOrEmpty(name) == false)
            {
                settings.DeviceName = name;
            }
            else
            {
                settings.DeviceName = settings.GetDeviceID();
            }

            // DeviceRuntimeName copies DeviceName, so it must come after the naming step above.
            settings.RuntimeParams.PullInterval = interval;
            settings.RuntimeParams.DeviceRuntimeName = settings.DeviceName;


             // The core service decides whether registration succeeds; its result and reason are
             // passed straight back to the caller.
             sr = PeldenorCoreService.Instance.AddDevice(settings);


           

            return Json(new TransactionResultGUI<bool, string>(sr.Result, sr.Reason));
        }



        /// <summary>
        /// Removal by ID is delegated to the core service, and its result and reason are returned
        /// unchanged.
        /// </summary>
        [HttpGet]
        public IHttpActionResult DeleteDevice(string deviceID)
        {
            PeldenorServiceResult sr= PeldenorCoreService.Instance.DeleteDevice(deviceID);
            return Json(new TransactionResultGUI<bool, string>(sr.Result,sr.Reason));
        }

        [HttpGet]
        public IHttpActionResult DeleteAllDevice()
        {
            PeldenorServiceResult sr = PeldenorCoreService.Instance.DeleteAllDevice();
            return Json(new TransactionResultGUI<bool, string>(sr.Result, sr.Reason));
        }

        /// <summary>
        /// Returns the state of each device in the named service; an unknown service name gives an
        /// empty list rather than an error.
        /// </summary>
        [HttpGet]        
        public IHttpActionResult GetDevices(string serviceName)
        {
            DeviceService serv ;
            serv= PeldenorCoreService.Instance.GetDeviceService(serviceName );
            List < DeviceStates > allDevices= new List<DeviceStates>();
            if (serv != null)
            {
                // One state object is collected per device, in the order the Devices collection
                // enumerates its values.
                foreach (IDevice d in serv.Devices.Values)
                {
                    DeviceStates ds = d.GetDeviceState();
                    allDevices.Add(ds);
                }
            }

            // The list is serialized to a JSON string first, so the response carries JSON text
            // inside the JSON envelope and clients must parse it a second time.
            var serializer = new JavaScriptSerializer();
            return Json(new TransactionResultGUI<string>(serializer.Serialize(allDevices)));
        }

        [HttpGet]
        public IHttpActionResult ConnectDevice(string deviceID)
        {
            PeldenorServiceResult sr = PeldenorCoreService.Instance.ConnectDevice(deviceID);
            return Json(new TransactionResultGUI<bool, String>(sr.Result, sr.Reason));
        }

        [HttpGet]
        public IHttpActionResult StartDevice(string deviceID)
        {            
            PeldenorServiceResult sr = PeldenorCoreService.Instance.StartDevice(deviceID);
            return Json(new TransactionResultGUI<bool, String>(sr.Result, sr.Reason));

        }

        [HttpGet]
        public IHttpActionResult StopDevice(string deviceID)
        {
            PeldenorServiceResult sr = PeldenorCoreService.Instance.StopDevice(deviceID);
            return Json(new TransactionResultGUI<bool, String>(sr.Result, sr.Reason));
        }



        /// <summary>
        /// Lists the device types the registration helper knows, passed through without changes.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetSupportedDevices()
        {
            return Json(new TransactionResultGUI<IList<SupportedDevice>>(DeviceRegistrationHelper.Instance.GetSupportedDevices()));
        }

        /// <summary>
        /// Returns each device's ID with its current measure rate, serialized to a JSON string; an
        /// unknown service name returns a single false.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetActivities(string serviceName)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            List<MeasureRate> rates = new List<MeasureRate>();
            foreach (IDevice d in serv.Devices.Values)
            {
                // The cast assumes every device in the service is a Device; only the base class
                // exposes ID and MeasureRate.
                Device dev = d as Device;
                rates.Add(new MeasureRate { DeviceID = dev.ID, Rate = dev.MeasureRate  });
            }

            var serializer = new JavaScriptSerializer();
            return Json(new TransactionResultGUI<bool, String>(true, serializer.Serialize(rates)));
        }

        /// <summary>
        /// Returns the current readings of one device as text produced by the device service.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetReadings(string serviceName, string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            return Json(new TransactionResultGUI<bool, string>(true, serv.GetCurrentReadings(deviceID)));
        }

        [HttpGet]
        public IHttpActionResult GetReadingsByChannel(string serviceName, string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            // Same lookup as GetReadings, but returns the service's per-channel measurements as a
            // dictionary that the envelope serializes as nested JSON.
            return Json(new TransactionResultGUI<bool, Dictionary<String,SensingData>>(true, serv.GetCurrentMeasurements(deviceID)));
        }


        /// <summary>
        /// Historical readings overload: the measurement store receives the original startTime and
        /// endTime strings, and its JSON text is returned as is.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetReadings(string serviceName, string deviceID, string startTime, string endTime)
        {
            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture);
            DateTime end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture);
            start=start.ToUniversalTime();
            end=end.ToUniversalTime();


            string json = DeviceMeasurements.Instance.GetMeasurements(deviceID, startTime, endTime);

            return Json(new TransactionResultGUI<bool, String>(true, json));

            
        }

        /// <summary>
        /// Returns stored events for the given device IDs between two times, passed to the event
        /// store as UTC tick counts. With sinceStart set, the range starts when this process
        /// started and covers every device of the named service.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetEvents(string serviceName, string deviceID, string startTime, string endTime, bool sinceStart=false)
        {

            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture);
            DateTime end;
            
            // In the since-start path startTime is still parsed above, so it must still be a valid
            // date string even though its value is replaced here.
            if (sinceStart == true)
            {
                //this is a workaround. since the service name is not defined for GUI, we assume the service manager GUI only talks to the first service
                start = Process.GetCurrentProcess().StartTime;
                start = start.ToUniversalTime();

                DeviceService serv;
                serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
                // Device keys are joined into one comma-separated string, for example "a,b,c"; any
                // deviceID the caller sent is discarded.
                deviceID = string.Join(",", serv.Devices.Keys.ToArray());

            }
            
            // ToUniversalTime on a value that is already UTC returns it unchanged, so converting
            // start again below does not shift the since-start value a second time.
            end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture);
                start = start.ToUniversalTime();
                end = end.ToUniversalTime();


            // Ticks count 100-nanosecond intervals, so both bounds reach the event store as UTC
            // tick values.
            string json = DeviceEvents.Instance.GetDeviceEvents(deviceID, null, start.Ticks, end.Ticks);

            return Json(new TransactionResultGUI<bool, String>(true, json));

          
        }

        /// <summary>
        /// Same time-window and since-start handling as GetEvents, but queries alarms instead of
        /// events.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetAlarms(string serviceName, string deviceID, string startTime, string endTime, bool sinceStart = false)
        {

            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture);
            DateTime end;

            if (sinceStart == true)
            {
                //this is a workaround. since the service name is not defined for GUI, we assume the service manager GUI only talks to the first service
                start = Process.GetCurrentProcess().StartTime;
                start = start.ToUniversalTime();

                DeviceService serv;
                serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
                deviceID = string.Join(",", serv.Devices.Keys.ToArray());

            }
            end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture);
            start = start.ToUniversalTime();
            end = end.ToUniversalTime();
            

            string json = DeviceEvents.Instance.GetDeviceAlarms(deviceID, null, start.Ticks, end.Ticks);

            return Json(new TransactionResultGUI<bool, String>(true, json));

            
        }

        /// <summary>
        /// Same time-window and since-start handling as GetEvents, but queries exceptions instead
        /// of events.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetExceptions(string serviceName, string deviceID, string startTime, string endTime,bool sinceStart=false)
        {           
            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture);  
            DateTime end ;          
            if (sinceStart == true)
            {
                //this is a workaround. since the service name is not defined for GUI, we assume the service manager GUI only talks to the first service
                start = Process.GetCurrentProcess().StartTime;
                start = start.ToUniversalTime();

                DeviceService serv;
                serv = PeldenorCoreService.Instance.GetDeviceService(serviceName);
                deviceID =string.Join(",",serv.Devices.Keys.ToArray ());

            }
            end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture);
            start = start.ToUniversalTime();
            end=end.ToUniversalTime();
            string json = DeviceEvents.Instance.GetDeviceExceptions(deviceID, null, start.Ticks, end.Ticks);

            return Json(new TransactionResultGUI<bool, String>(true, json));               

        }


        /// <summary>
        /// Returns system usage records between two times; serviceName is accepted but the query
        /// does not use it.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetSystemUsage(string serviceName, string startTime, string endTime)
        {
            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture);
            DateTime end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture);
            start = start.ToUniversalTime();
            end = end.ToUniversalTime();

            // Bounds are passed as UTC ticks; the meaning of the false flag belongs to the data
            // store.
            string json = DataStore.Instance.GetSystemUsage( start.Ticks, end.Ticks, false);

            return Json(new TransactionResultGUI<bool, String>(true, json));  
        }
       
        /// <summary>
        /// Returns the measurement store's summary of available data as an object, so it is
        /// embedded as structured JSON rather than as a string.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetAvailableDataInfo(string serviceName)
        {
            var availbaleData = DeviceMeasurements.Instance.GetAvailableDataInfo(serviceName);
           
            return Json(new TransactionResultGUI<bool,object>(true, availbaleData));

         

        }
        /// <summary>
        /// Returns info on the data within a time range; if either bound is missing or empty, both
        /// are sent as 0.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetRangedDataInfo(string serviceName, string startTime, string endTime)
        {
            long start;
            long end;
            if (string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(endTime))
            {
                start = 0;
                end = 0;
            }
            else
            {
                // Unlike the other range endpoints, these bounds are parsed with a fixed en-US
                // culture (month first), so the result does not depend on the server locale.
                DateTime s = DateTime.Parse(startTime, new System.Globalization.CultureInfo("en-us"));
                s = s.ToUniversalTime();
                start = s.Ticks;

                s = DateTime.Parse(endTime, new System.Globalization.CultureInfo("en-us"));
                s = s.ToUniversalTime();
                end = s.Ticks;
            }

            String content = DeviceMeasurements.Instance.GetRangedDataInfo(serviceName, start, end);

            return Json(new TransactionResultGUI<bool, String>(true, content));

            

            
        }

        /// <summary>
        /// Deserializes a retrieval request from the JSON body, runs it against the measurement
        /// store and returns the resulting JSON text.
        /// </summary>
        [HttpPost]
        public IHttpActionResult RetrieveData()
        {
            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            RetrieveDataRequest requestData = serializer.Deserialize<RetrieveDataRequest>(postParams);
            

            string json = DeviceMeasurements.Instance.RetrieveData(requestData);
            // Replaces only NaN values written as " NaN," (leading space, trailing comma) with the
            // text 0/0; a NaN right before a closing bracket or without the leading space is left
            // as is.
            json = json.Replace(" NaN,", " 0/0,");

            return Json(new TransactionResultGUI<bool, String>(true, json));


        }

        /// <summary>
        /// Deletes stored measurements selected by a request body of the same shape that
        /// RetrieveData uses; mode is passed through to the store without checks.
        /// </summary>
        [HttpPost]
        public IHttpActionResult DeleteData(int mode)
        {
            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            RetrieveDataRequest requestData = serializer.Deserialize<RetrieveDataRequest>(postParams);


            string json = DeviceMeasurements.Instance.DeleteData(requestData, mode);

            return Json(new TransactionResultGUI<bool, String>(true, json));
        }

        /// <summary>
        /// Runs an export for a request body of the same shape that RetrieveData uses and returns
        /// the store's text result.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ExportData()
        {
            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            RetrieveDataRequest requestData = serializer.Deserialize<RetrieveDataRequest>(postParams);


            string json= DeviceMeasurements.Instance.ExportData(requestData);

            return Json(new TransactionResultGUI<bool, String>(true, json));

        }

        /// <summary>
        /// Returns one device's measure points. Like the endpoints below, it calls GetDeviceService
        /// with null instead of a request-supplied service name.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetMeasurePoints(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            IDevice d = serv.Devices[deviceID ];
            var serializer = new JavaScriptSerializer();
            // The measure point list is serialized by the envelope, so it arrives as nested JSON,
            // not as a string.
            return Json(new TransactionResultGUI<bool,List<MeasurePointExt>>(true, d.GetMeasurePoints()));

        }

        /// <summary>
        /// Replaces a device's measure points with the list deserialized from the JSON body; the
        /// device reports whether it accepted them.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetMeasurePoints(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var coll = serializer.Deserialize<List <MeasurePointExt>>(postParams);

            IDevice d = serv.Devices[deviceID ];

            return Json(new TransactionResultGUI<bool>(d.SetMeasurePoints(coll)));
        }

        /// <summary>
        /// Sets the unit of one named channel on a device; all three values are passed to the
        /// device exactly as received.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetMeasureUnit(string deviceID, string name,string channel, string unit)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            IDevice d = serv.Devices[deviceID ];
            
           

            return Json(new TransactionResultGUI<bool>(d.SetMeasureUnit(name,channel ,unit)));
        }

        /// <summary>
        /// Returns the alarm definition for one source and channel of a device.
        /// </summary>
        [HttpGet ]
        public IHttpActionResult GetAlarmDef(string deviceID, string source, string channel)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            IDevice d = serv.Devices[deviceID];
            var serializer = new JavaScriptSerializer();
            return Json(new TransactionResultGUI<bool, AlarmDef>(true,d.GetAlarmDef(source,channel)));
        }

        /// <summary>
        /// The device ID comes from the deserialized body, not from the URL, and the whole
        /// definition object is handed to that device.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetAlarmDef()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var alarmDef = serializer.Deserialize<SetAlarmDef>(postParams);

            IDevice d = serv.Devices[alarmDef.DeviceID ];

            return Json(new TransactionResultGUI<bool>(d.SetAlarmDef(alarmDef)));
        }

        /// <summary>
        /// Same body shape and lookup as SetAlarmDef, but asks the device to clear the definition.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ClearAlarmDef()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var alarmDef = serializer.Deserialize<SetAlarmDef>(postParams);

            IDevice d = serv.Devices[alarmDef.DeviceID];

            return Json(new TransactionResultGUI<bool>(d.ClearAlarmDef(alarmDef)));
        }

        /// <summary>
        /// Returns a device's runtime parameters, such as pull interval and runtime name.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetRuntimeParams(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            IDevice d = serv.Devices[deviceID];
            var serializer = new JavaScriptSerializer();
            return Json(new TransactionResultGUI<bool, DeviceRuntimeParams>(true, d.GetRuntimeParams(deviceID  )));
        }

        /// <summary>
        /// Applies runtime parameters from the JSON body to a device.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetRuntimeParams(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var runtimeParams = serializer.Deserialize<DeviceRuntimeParams>(postParams);

            // A non-empty runtime name is also pushed to the measurement store, before the device
            // itself is updated, so stored data follows the new name.
            if (string.IsNullOrEmpty(runtimeParams.DeviceRuntimeName) == false)
            {
                DeviceMeasurements.Instance.ChangeDeviceName(deviceID, runtimeParams.DeviceRuntimeName);
            }

            IDevice d = serv.Devices[deviceID];
            

            return Json(new TransactionResultGUI<bool>(d.SetRuntimeParams(runtimeParams)));
        }

        /// <summary>
        /// Stores notification server settings through the device service, which returns whether it
        /// accepted them.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetNtfServerSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var ntfSettings = serializer.Deserialize < NotificationServerSettings >(postParams);
                        
          

            return Json(new TransactionResultGUI<bool>(serv.SetNtfServerSetttings(ntfSettings)));
        }

        /// <summary>
        /// Returns the notification server settings currently held in the service settings.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetNtfServerSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

           
           

            return Json(new TransactionResultGUI<NotificationServerSettings>(serv.Settings.NtfServerSettings));
        }

        /// <summary>
        /// Stores general notification settings through the device service, which returns whether
        /// it accepted them.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetNtfSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var ntfSettings = serializer.Deserialize<NotificationSettings >(postParams);



            return Json(new TransactionResultGUI<bool>(serv.SetNtfSetttings(ntfSettings)));
        }

        /// <summary>
        /// Returns the general notification settings currently held in the service settings.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetNtfSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }





            return Json(new TransactionResultGUI<NotificationSettings>(serv.Settings.NtfSettings));
        }

        /// <summary>
        /// Stores settings for the receiver of pushed data through the device service.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetPushSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var ntfSettings = serializer.Deserialize<PassiveDataReceiverSettings>(postParams);



            return Json(new TransactionResultGUI<bool>(serv.SetDataReceiverSetttings(ntfSettings)));
        }

        /// <summary>
        /// Replaces the display units in the service settings with the deserialized body, then
        /// persists them.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetDisplayUnits()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            var postParams = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var units = serializer.Deserialize<DisplayUnits>(postParams);

            serv.Settings.DisplayUnits = units;
            // Parse runs after the assignment so the object held in settings is the processed one,
            // and Save comes last so the stored copy includes that processing.
            serv.Settings.DisplayUnits.Parse();
            serv.Settings.Save();

            // Always reports true once the steps above finish without throwing.
            return Json(new TransactionResultGUI<bool>(true));
        }

        /// <summary>
        /// Returns the settings for the receiver of pushed data currently held in the service
        /// settings.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetPushSettings()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }





            return Json(new TransactionResultGUI<PassiveDataReceiverSettings>(serv.Settings.DataReceiverSettings));
        }

        /// <summary>
        /// Saves the uploaded license text next to the executable, reloads it and returns the
        /// resulting license state, or a single false if any step throws.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UploadLicense()
        {
            var content = Request.Content.ReadAsByteArrayAsync().Result;

            // The body is decoded as ASCII, so any non-ASCII bytes become '?' before the text is
            // written.
            string licenseString = Encoding.ASCII.GetString(content);

            

               

                try
                {
                    // The file is created or overwritten in full, and the using block closes it
                    // before LoadLicense reads it back.
                    using (var writer = new StreamWriter(Path.Combine(EnvUtil.GetCurrentExePath(), "license.lic")))
                    {
                        writer.Write(licenseString);
                    }

                    // Loading must run before TryCreateLicensedServices so that services are
                    // created under the newly written license.
                    PeldenorCoreService.Instance.LoadLicense();
                    PeldenorCoreService.Instance.TryCreateLicensedServices();
                    // The response carries edition, host ID, whether the trial has expired and the
                    // trial units remaining; this four-value shape is how clients tell success
                    // from the single-false failure shape.
                    return Json(new
                        TransactionResultGUI<string, String,bool,int>(
                        PeldenorCoreService.Instance.LicenceEdition, 
                        PeldenorCoreService.Instance.HostID,
                        PeldenorCoreService.Instance.IsTrialExpired,
                        PeldenorCoreService.Instance.TrialRemains)
                        );
                }
                catch (Exception e)
                {
                    // Any failure, from the file write, the reload or the service creation, is
                    // logged with its message and reported only as false.
                    PeldenorLogger.Instance.Error("unable to write license: " + e.Message);
                    return Json(new TransactionResultGUI<bool>(false));
                }
            
              
        }

        /// <summary>
        /// Submits an activation code to the core service and returns the license state afterwards,
        /// whether or not activation succeeded.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ActivateLicenseCode()
        {
            var content = Request.Content.ReadAsByteArrayAsync().Result;

            string licenseString = Encoding.ASCII.GetString(content);


                try
                {
                    string id ;
                    // Only a successful activation stores the code in global parameters, saves
                    // them and retries creating licensed services; a refused code changes nothing.
                    if (PeldenorCoreService.Instance.ActivateFlexeraLicense(licenseString,out id))
                    {
                        GlobalParameters .Instance.FlexActivationID =licenseString ;
                        GlobalParameters.Instance.Save ();
                        PeldenorCoreService.Instance.TryCreateLicensedServices();
                    }

                    // The four-value state is returned after a refused activation as well, so
                    // clients must inspect edition and trial fields to tell the outcome.
                    return Json(new
                        TransactionResultGUI<string, String,bool,int>(
                   PeldenorCoreService.Instance.LicenceEdition, 
                    PeldenorCoreService.Instance.HostID,
                                    PeldenorCoreService.Instance.IsTrialExpired,
                                    PeldenorCoreService.Instance.TrialRemains )
                        );
                }
                catch (Exception e)
                {
                    PeldenorLogger.Instance.Error("Failed to activate license: " + e.Message);
                    return Json(new TransactionResultGUI<bool>(false));
                }


        }

        /// <summary>
        /// Reports the current edition, host ID, trial-expired flag and trial remainder with no
        /// side effects.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetLicense()
        {
            
           
            return Json(new
                        TransactionResultGUI<string, String, bool, int>(
                        PeldenorCoreService.Instance.LicenceEdition,
                        PeldenorCoreService.Instance.HostID,
                        PeldenorCoreService.Instance.IsTrialExpired,
                        PeldenorCoreService.Instance.TrialRemains )
                        
                        );
            
           
            
        }

        /// <summary>
        /// Configures one sensor on a passive device: sensor type, offset and gain. Unknown
        /// services, unknown device IDs and devices of any other type all return false.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetSensorConfig(string deviceID, int sensorID, int sensorType, float offset, float gain)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            if (serv.Devices.ContainsKey(deviceID) == false)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            IDevice d = serv.Devices[deviceID];
            // The exact type is compared, so a subclass of PassiveDevice is rejected as well.
            if (d.GetType() != typeof(PassiveDevice))
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            PassiveDevice pd = d as PassiveDevice;

            // The device method takes the sensor type before the sensor ID, the reverse of this
            // action's parameter order.
            return Json(new TransactionResultGUI<bool>(  pd.SetSensor( sensorType,  sensorID,  offset , gain)));
        }


        /// <summary>
        /// Returns the configuration of one sensor of a passive device as text, with the same
        /// service, ID and exact-type checks as SetSensorConfig.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetSensorConfig(string deviceID, int sensorID )
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            if (serv.Devices.ContainsKey(deviceID) == false)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            IDevice d = serv.Devices[deviceID];
            if (d.GetType() != typeof(PassiveDevice))
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            PassiveDevice pd = d as PassiveDevice;
            


            return Json(new TransactionResultGUI<string>(pd.GetSensor(  sensorID)));
        }

        /// <summary>
        /// Saves an uploaded firmware file, unpacks zip archives into a firmware folder next to the
        /// executable, then flags the firmware as uploaded for the given device. Any exception is
        /// logged and reported as false.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UploadFirmware(int device, string fileName, string firmwareVer)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            var content = Request.Content.ReadAsByteArrayAsync().Result;            
            try
            {
                // Only a bare file name is accepted: any directory part makes Path.GetFileName
                // differ from the input, and the upload is rejected before anything is written.
                if (string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName)
                {
                    PeldenorLogger.Instance.Error("unable to upload firmware: invalid file name");
                    return Json(new TransactionResultGUI<bool>(false));
                }

                // The file is written under its bare name, so it lands in the process's current
                // working directory, overwriting any file of that name.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    using (BinaryWriter w = new BinaryWriter(fs, Encoding.UTF8))
                    {
                        w.Write(content);
                    }
                }


                // after save, need to unpack for platinum and daq
                if (fileName.Contains(".zip"))
                {
                    // The name before ".zip" is split on underscores: "platinum_1.2.zip" gives
                    // family folder "platinum" and version "1.2". A name with no underscore makes
                    // parts[1] throw, which the outer catch turns into false.
                    var parts = fileName.Substring(0, fileName.IndexOf(".zip")).Split('_');
                    string firmwareRoot = Path.Combine(EnvUtil.GetCurrentExePath(), "firmware");
                    string directoryName = Path.Combine(EnvUtil.GetCurrentExePath(), "firmware",parts [0 ]);
                    string targetDirectory = Path.Combine(EnvUtil.GetCurrentExePath(), "firmware", parts[0], parts[1]);

                    // Both derived folders must resolve to a path strictly below the firmware
                    // root; otherwise the saved upload is deleted and the request fails.
                    if (!IsWithinDirectory(firmwareRoot, directoryName) || !IsWithinDirectory(firmwareRoot, targetDirectory))
                    {
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch
                        {

                        }
                        PeldenorLogger.Instance.Error("unable to upload firmware: invalid file name");
                        return Json(new TransactionResultGUI<bool>(false));
                    }

                    try
                    {
                        // The whole family folder is removed, including every earlier version,
                        // before the new archive is extracted; a failed delete is ignored.
                        if (Directory.Exists (directoryName ))
                        {
                            Directory.Delete(directoryName, true);
                        }
                    }
                    catch
                    {

                    }

                    PeldenorLogger.Instance.Info("unzip firmware to folder: " + directoryName );
                    // Extraction creates the version folder under the family folder; it throws if
                    // a file there already exists, which the outer catch reports as false.
                    System.IO.Compression .ZipFile.ExtractToDirectory(fileName,targetDirectory);
                    
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {

                    }
                    // For archives the version from the file name replaces the firmwareVer
                    // argument before the service is flagged.
                    firmwareVer = parts[1];


                    
                }

                serv.FlagFirmUploaded(device,firmwareVer);

                return Json(new TransactionResultGUI<bool>(true));
            }
            catch (Exception e)
            {
                PeldenorLogger.Instance.Error("unable to upload firmware: " + e.Message);
                return Json(new TransactionResultGUI<bool>(false));
            }

        }

        /// <summary>
        /// Reports whether path resolves to a location strictly inside baseDirectory, after turning
        /// both into full paths with a single trailing separator.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            // Adding the separator keeps a sibling such as "firmware2" from matching the prefix
            // "firmware" and makes inputs with or without a trailing slash compare alike.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // With base "C:\app\firmware", the path "C:\app\firmware\abc" passes, while
            // "C:\app\firmware\..\x" resolves to "C:\app\x\" and fails; the base folder itself
            // fails because the lengths are equal.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Scans all devices and returns two lists: IDs of devices that are offline or faulted, and
        /// "deviceID.channel" entries for channels with an active alarm.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetAlarmsEventState()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            List<String> detailAlarms = new List<String>();
            List<String> failedDevices = new List<String>();
            foreach (IDevice d in serv.Devices.Values)
            {
                Device d_ = d as Device;

                DeviceStates ds = d_.GetDeviceState();

                List<DeviceEvent> events = new List<DeviceEvent>();
                // Status is compared as text against the enum names, so only the Offline and Fault
                // states count as failed.
                if (ds.Status == DeviceStatus.Offline.ToString() || ds.Status == DeviceStatus.Fault.ToString())
                    failedDevices.Add (d_.ID );

                foreach (string  alarmChannel in d_.Alarms.Keys)
                {
                    // The null-conditional skips channels whose alarm entry is null; only entries
                    // whose category is Alarm are listed, for example "dev1.ch2".
                    if(d_.Alarms[ alarmChannel ]?.AlarmCategory == AlarmCategory.Alarm)
                        detailAlarms .Add (string.Format ("{0}.{1}", d_.ID ,alarmChannel));
                }

            }

            return Json(new TransactionResultGUI<bool, string[],string[]>(true, failedDevices .ToArray (), detailAlarms .ToArray ()));

        }

        /// <summary>
        /// Returns the service's most recent alarm messages as a list of strings.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetLastAlarms()
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }

            return Json(new TransactionResultGUI<bool, List < String>>(true, serv.GetLastAlarms ()));
        } 


       
        /// <summary>
        /// The only anonymous action: compares the given user name and password with the stored
        /// admin values and returns true or false.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public IHttpActionResult Authenticate(string userName, string password)
        {
            // Both comparisons are exact and case-sensitive string equality.
            if (userName == GlobalParameters.Instance.AdminUserName && password == GlobalParameters.Instance.AdminPassword)
            {
                return Json(new TransactionResultGUI<bool>(true));
            }
            
            return Json(new TransactionResultGUI<bool>(false));
        }
       

        /// <summary>
        /// Passes the raw request body to the device as extra configuration; the device decides how
        /// to parse it.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetDeviceConfig(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            if(!serv.Devices.ContainsKey(deviceID))
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
             var postParams = Request.Content.ReadAsStringAsync().Result;
             IDevice device = serv.Devices[deviceID];

             return Json(new TransactionResultGUI<bool>(device.SetAdditionalDeviceConfig(postParams)));

        }

        /// <summary>
        /// Returns a device's extra configuration, which the device supplies as a JSON string.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDeviceConfig(string deviceID)
        {
            DeviceService serv;
            serv = PeldenorCoreService.Instance.GetDeviceService(null);
            if (serv == null)
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            if (!serv.Devices.ContainsKey(deviceID))
            {
                return Json(new TransactionResultGUI<bool>(false));
            }
            var content = serv.Devices[deviceID].GetAdditionalDeviceConfig();

            // Parsing the string into an object lets the envelope emit it as nested JSON rather
            // than as an escaped string.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject( content);


            return Json(new TransactionResultGUI<object >(result));

        }

        /// <summary>
        /// Returns the default communication settings the registration helper holds for a family
        /// and model.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDeviceDefaultComnunication(string family, string model)
        {
            var result = DeviceRegistrationHelper.Instance.GetDefaultCommunication(family, model);

            return Json(new TransactionResultGUI<object>(result));
            
        }

    }
}
