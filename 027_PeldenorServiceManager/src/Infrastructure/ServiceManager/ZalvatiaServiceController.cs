/*
 * Exposes device management as Web API actions that turn query parameters and request bodies into
 * calls on the shared PeldenorCoreService singleton and its DeviceService. Most actions fetch the
 * device service first and answer Accepted = false when none is available, then look a device up
 * by ID and forward the request to it. Results are wrapped in anonymous objects and returned as
 * JSON, sometimes with inner payloads already serialized to strings by JavaScriptSerializer.
 * Aliases, measurement metadata and firmware files are handled by the DeviceManagement,
 * DeviceMeasurements and DataStore singletons alongside the device calls.
 */
namespace Peldenor.Infrastructure.ServiceManager
{
    using log4net;
    using Newtonsoft.Json;
    using Peldenor.Infrastructure.Core;
    using Peldenor.Logger;
    using Peldenor.LicensePack;
    using Peldenor.Sensor;
    using Peldenor.Sensor.CommLib;
    using Peldenor.Sensor.Utils;
    using System;
    using System.Collections.Generic;
    using System.Configuration.Install;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.IO.Ports;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Dispatcher;
    using System.Text;
    using System.Web.Http;
    using System.Web.Script.Serialization;

    public partial class ZalvatiaServiceController : ApiController
    {
        /// <summary>
        /// Builds a DeviceSettings from flat form parameters and registers it with the core
        /// service. The interface name picks which CommParams subtype is built, and for some
        /// interfaces it overrides the caller's disconnectAfterRead flag before that flag is copied
        /// into the settings.
        /// </summary>
        [HttpPost]
        public IHttpActionResult AddDevice(string family, string model, string itf, string deviceAddress, string tcpPort, string deviceID, string user, string password, 
            bool useSecureConnection, int baud, int databits, StopBits stopbits, Parity parity, int interval, string name, bool disconnectAfterRead)
        {
            // Treats a missing device ID as endpoint "0" so the int.Parse calls below receive a
            // number.
            if (string.IsNullOrEmpty(deviceID))
            {
                deviceID = "0";
            }
            CommParams comm = null;
            // Only the exact, case-sensitive strings "TCP", "USB", "RS232", "RS485" and
            // "USBSerial" produce parameters; any other value leaves comm null.
            switch (itf)
            {
                case "TCP":
                    // tcpPort and deviceID go through int.Parse, so a non-numeric value throws a
                    // FormatException before any device is added. TCP uses a 3000 ms command
                    // timeout, while USB and serial use 500 ms.
                    comm = new TCPCommParams
                    {
                        DeviceAddress = deviceAddress,
                        Port = int.Parse(tcpPort),
                        EndPointAddress = int.Parse(deviceID),
                        CommandTimeout = 3000,
                        AsyncRead = true
                    };
                    break;

                case "USB":
                    comm = new UsbParams
                    {
                        DeviceAddress = deviceAddress,
                        CommandTimeout = 500
                    };
                    // USB connections ignore the caller's flag and always stay connected between
                    // reads.
                    disconnectAfterRead = false;
                    break;

                case "RS232":
                case "RS485":
                case "USBSerial":
                    comm = new SerialCommParams
                    {
                        DeviceAddress = deviceAddress,
                        EndPointAddress = int.Parse(deviceID),
                        BaudRate = baud,
                        DataBits = databits,
                        Parity = parity,
                        StopBits = stopbits,
                        CommandTimeout = 500
                    };
                    
                    // These two models are switched from async to synchronous reads; every other
                    // serial model keeps the CommParams default.
                    if (model == "PX409" || model == "USBH")
                    {
                        comm.AsyncRead = false;
                    }
                    // RS232 never disconnects after a read, while RS485 and USBSerial keep the
                    // caller's flag.
                    if (itf == "RS232")
                    {
                        disconnectAfterRead = false;
                    }
                    break;
            }

            if (comm == null)
            {
                // Reached only for an unrecognised interface string.
                return Json(new { Accepted = false, Reason = "not supported" });
            }

            // An empty or null password is stored as "" and left unencrypted; any other value is
            // encrypted before it is stored in the credential.
            DeviceSettings setting = new DeviceSettings()
            {
                CommParams = comm,
                Credential = new DeviceCredential()
                {
                    User = user,
                    Password = (string.IsNullOrEmpty(password) ? "" : PeldenorLicenseManager.EncryptString(password, "ENCRYPTION_KEY_PLACEHOLDER"))
                },
                 DisconnectAfterRead = disconnectAfterRead,
                SecureConnection = useSecureConnection
            };
            setting.Model = model;
            setting.Family = family;
            // Without a caller-supplied name, the device is labelled with the ID computed from its
            // own settings.
            if (string.IsNullOrEmpty(name))
            {
                setting.DeviceName = setting.GetDeviceID();
            }
            else
            {
                setting.DeviceName = name;
            }
            // Runtime parameters repeat the name and disconnect flag from the settings, so both
            // copies start with the same values.
            setting.RuntimeParams.PullInterval = interval;
            setting.RuntimeParams.DeviceRuntimeName = setting.DeviceName;
            setting.RuntimeParams.DisconnectAfterRead = setting.DisconnectAfterRead;

            // The core service's Result and Reason are passed back to the caller unchanged.
            PeldenorServiceResult result = PeldenorCoreService.Instance.AddDevice(setting);
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        [HttpGet]
        public IHttpActionResult DeleteDevice(string deviceID)
        {
            PeldenorServiceResult result = PeldenorCoreService.Instance.DeleteDevice(deviceID);
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        [HttpGet]
        public IHttpActionResult DeleteAllDevice()
        {
            PeldenorServiceResult result = PeldenorCoreService.Instance.DeleteAllDevice();
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        /// <summary>
        /// Lists device states visible to the given user, sorted by device name. The list is
        /// serialized to a string and placed inside the JSON response, so the client has to parse
        /// Modules a second time.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetDevices(string user)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            List<DeviceStates> statesList = new List<DeviceStates>();

            // User keys are compared in lower case, so "Admin" and "admin" match the same account.
            user = user.ToLower();
            if (!PeldenorCoreService.Instance.UserMan.Users.ContainsKey(user))
            {
                // An unknown user gets an empty string rather than an empty list.
                return Json(new
                {
                    Modules = ""
                });
            }

            User us = PeldenorCoreService.Instance.UserMan.Users[user];

            if (service != null)
            {                
                foreach (IDevice dev in service.Devices.Values)
                {
                    // The "admin" account sees every device; any other user sees only devices
                    // whose IDs are in its Assigned collection, and nothing when that collection
                    // is null.
                    if (user == "admin" || (us.Assigned != null && us.Assigned.Contains(dev.ID)))
                    {
                        DeviceStates state = dev.GetDeviceState();
                        // Fills in a missing DeviceID from the device's own ID so every entry in
                        // the list can be matched back to a device.
                        if (string.IsNullOrEmpty(state.DeviceID))
                        {
                            state.DeviceID = dev.ID;
                        }
                        statesList.Add(state);
                    }                         
                }
            }

            var returnList = from o in statesList orderby o.DeviceName select o;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return Json(new
            {
                Modules = ser.Serialize(returnList)
            });
        }

        [HttpGet]
        public IHttpActionResult ConnectDevice(string deviceID)
        {
            PeldenorServiceResult result = PeldenorCoreService.Instance.ConnectDevice(deviceID);
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        [HttpGet]
        public IHttpActionResult StartDevice(string deviceID)
        {
            PeldenorServiceResult result = PeldenorCoreService.Instance.StartDevice(deviceID);
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        [HttpGet]
        public IHttpActionResult StopDevice(string deviceID)
        {
            PeldenorServiceResult result = PeldenorCoreService.Instance.StopDevice(deviceID);
            return Json(new { Accepted = result.Result, Reason = result.Reason });
        }

        [HttpGet]
        public IHttpActionResult GetSupportedDevices()
        {
            return Json(new { Devices = DeviceRegistrationHelper.Instance.GetSupportedDevices() });
        }


        /// <summary>
        /// Collects the current measure rate of every device in the named service, serialized as a
        /// JSON string in Rates. Each device is cast to the concrete Device type to read
        /// MeasureRate.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetActivities(string serviceName)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            if (service == null)
            {
                 return Json(new { Accepted = false });
            }

            List<MeasureRate> rateLst = new List<MeasureRate>();
            foreach (IDevice dev in service.Devices.Values)
            {
                Device d = dev as Device;
                rateLst.Add(new MeasureRate() { DeviceID = d.ID, Rate = d.MeasureRate });
            }

            JavaScriptSerializer ser = new JavaScriptSerializer();
            return Json(new { Accepted = true, Rates = ser.Serialize(rateLst) });
        }

        [HttpGet]
        public IHttpActionResult GetSystemUsage(string serviceName, string startTime, string endTime)
        {
            // Both bounds are parsed in the server's current culture, converted to UTC and passed
            // on as tick counts, so the accepted date format depends on the host's regional
            // settings.
            DateTime start = DateTime.Parse(startTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            DateTime end = DateTime.Parse(endTime, System.Globalization.CultureInfo.CurrentCulture).ToUniversalTime();
            string json = DataStore.Instance.GetSystemUsage(start.Ticks, end.Ticks, false);
            return Json(new { Accepted = true, Usage = json });
        }

        [HttpGet]
        public IHttpActionResult GetAlarmDef(string deviceID, string source, string channel)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            // The device is looked up by indexer without a ContainsKey check, unlike the sensor
            // and config actions further down.
            IDevice dev = service.Devices[deviceID];

            JavaScriptSerializer ser = new JavaScriptSerializer();
            return Json(new { Accepted = true, Alarm = dev.GetAlarmDef(source, channel) });
        }

        [HttpPost]
        public IHttpActionResult SetAlarmDef()
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            // Blocks on the body read with .Result; the body is a single SetAlarmDef whose
            // DeviceID chooses the target device.
            string content = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            SetAlarmDef alarmDef = ser.Deserialize<SetAlarmDef>(content);
            IDevice dev = service.Devices[alarmDef.DeviceID];

            return Json(new { Accepted = dev.SetAlarmDef(alarmDef) });
        }        

        [HttpPost]
        public IHttpActionResult ClearAlarmDef()
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            string content = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // Same body shape as SetAlarmDef, but the device is asked to remove the definition
            // instead of storing it.
            SetAlarmDef alarmDef = ser.Deserialize<SetAlarmDef>(content);
            IDevice dev = service.Devices[alarmDef.DeviceID];

            return Json(new { Accepted = dev.ClearAlarmDef(alarmDef) });
        }        

        [HttpPost]
        public IHttpActionResult SetAlarmDefs(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            JavaScriptSerializer ser = new JavaScriptSerializer();
            string content = Request.Content.ReadAsStringAsync().Result;
            // The body is a JSON array of alarm definitions, and all of them are applied to the
            // one device named in the query string.
            List<SetAlarmDef> alarmDefs = ser.Deserialize<List<SetAlarmDef>>(content);
            IDevice dev = service.Devices[deviceID];

            return Json(new { Accepted = dev.SetAlarmDefs(alarmDefs) });
        }


        [HttpPost]
        public IHttpActionResult SetValueConversion(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            JavaScriptSerializer ser = new JavaScriptSerializer();
            string content = Request.Content.ReadAsStringAsync().Result;
            ValueConversion conversion = ser.Deserialize<ValueConversion>(content);
            IDevice dev = service.Devices[deviceID];
            // Measurement metadata is updated before the device accepts the conversion, and it is
            // updated even if the device then returns false.
            DeviceMeasurements.Instance.UpdateMeasurementMetaData(dev, conversion);
            return Json(new { Accepted = dev.SetValueConversion(conversion) });
        }

        [HttpGet]
        public IHttpActionResult GetValueConversions(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];
            return Json(new { VCs = dev.GetValueConversions() });
        }

        [HttpGet]
        public IHttpActionResult GetRuntimeParams(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];

            JavaScriptSerializer ser = new JavaScriptSerializer();
            return Json(new { Accepted = true, RuntimeParams = dev.GetRuntimeParams(deviceID) });
        }

        /// <summary>
        /// Applies runtime parameters sent in the body and keeps the measurement name and the
        /// stored alias in step with the new runtime name.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetRuntimeParams(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            string content = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            DeviceRuntimeParams param = ser.Deserialize<DeviceRuntimeParams>(content);
            // Measurement records are renamed only when a non-empty name is supplied.
            if (!string.IsNullOrEmpty(param.DeviceRuntimeName))
            {
                DeviceMeasurements.Instance.ChangeDeviceName(deviceID, param.DeviceRuntimeName);
            }

            //system alias update
            DeviceAlias alias = DeviceManagement.Instance.GetDeviceAlias(deviceID);
            // Creates an alias record with an empty channel list when none exists yet, so saving
            // works on the first rename.
            if (alias == null)
            {
                alias = new DeviceAlias();
                alias.AliasChannels = new List<DeviceAlias.ChannelAlias>();
                alias.DeviceID = deviceID;
            }
            // The alias name is overwritten even when the supplied runtime name is empty or null.
            alias.AliasName = param.DeviceRuntimeName;
            DeviceManagement.Instance.SaveDeviceAlias(alias);

            IDevice dev = service.Devices[deviceID];
            return Json(new { Accepted = dev.SetRuntimeParams(param) });
        }

        [HttpPost]
        public IHttpActionResult DeviceAuthentication(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            string content = Request.Content.ReadAsStringAsync().Result;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // Same body format as SetRuntimeParams, but the parameters go straight to the device
            // with no measurement rename and no alias update.
            DeviceRuntimeParams param = ser.Deserialize<DeviceRuntimeParams>(content);
            IDevice dev = service.Devices[deviceID];
            return Json(new { Accepted = dev.SetRuntimeParams(param) });
        }

        [HttpPost]
        public IHttpActionResult SetAdditionalSensorConfig(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];
            string content = Request.Content.ReadAsStringAsync().Result;
            return Json(new { Accepted = dev.SetAdditionalDeviceConfig(content) });
        }


        /// <summary>
        /// Passes a sensor's type, offset and gain to a PassiveDevice. Note that SetSensor takes
        /// sensorType before sensorID, the reverse of this action's parameter order.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SetSensorConfig(string deviceID, int sensorID, int sensorType, float offset, float gain)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(deviceID))
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];
            // Compares exact runtime types, so a class derived from PassiveDevice is rejected as
            // well.
            if (dev.GetType() != typeof(PassiveDevice))
            {
                return Json(new { Accepted = false });
            }

            PassiveDevice pdev = dev as PassiveDevice;            
            return Json(new { Accepted = pdev.SetSensor(sensorType, sensorID, offset, gain) });
        }

        [HttpGet]
        public IHttpActionResult GetSensorConfig(string deviceID, int sensorID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(deviceID))
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];
            if (dev.GetType() != typeof(PassiveDevice))
            {
                return Json(new { Accepted = false });
            }

            PassiveDevice pdev = dev as PassiveDevice;
            // The sensor data returned by the device is sent back in the Accepted field.
            return Json(new { Accepted = pdev.GetSensor(sensorID) });
        }


        /// <summary>
        /// Stores an uploaded firmware file and flags it on the device service. A zip upload is
        /// unpacked under the executable's firmware folder, and its version is taken from the file
        /// name.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UploadFirmware(int device, string fileName, string firmwareVer)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            byte[] byteArray = Request.Content.ReadAsByteArrayAsync().Result;
            try
            {
                // Only the file-name part of the supplied name is used, so the upload is written
                // into the process's working directory.
                fileName = Path.GetFileName(fileName);
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
                    {
                        // BinaryWriter writes a byte array as raw bytes, so the UTF8 encoding has
                        // no effect on the file's contents.
                        writer.Write(byteArray);
                    }
                }

                if (fileName.Contains(".zip"))
                {
                    // The text before the first ".zip" is split on underscores. For example,
                    // "sensorfw_1.4.2.zip" gives ["sensorfw", "1.4.2"]: the first part names the
                    // firmware folder and the second is the version.
                    string[] verFileName = fileName.Substring(0, fileName.IndexOf(".zip")).Split(new char[] {'_'});
                    // Rejects names whose first or second part is empty or made only of dots and
                    // spaces, such as "_1.0.zip" or "fw_..zip".
                    if (verFileName.Take(2).Any(o => o.Trim('.', ' ').Length == 0))
                    {
                        return Json(new { Accepted = false });
                    }

                    string destPath = Path.Combine(EnvUtil.GetCurrentExePath(), "firmware", verFileName[0]);
                    try
                    {
                        // Removes every previously extracted version for this firmware name,
                        // leaving only the new one. A failed delete is ignored, and extraction
                        // goes ahead regardless.
                        if (Directory.Exists(destPath))
                        {
                            Directory.Delete(destPath, true);
                        }
                    }
                    catch
                    {

                    }
                    PeldenorLogger.Instance.Info("unzip firmware to folder: " + destPath);
                    // Extracts to firmware/<name>/<version> under the executable's folder, which
                    // is separate from the working directory that holds the uploaded file.
                    ZipFile.ExtractToDirectory(fileName, Path.Combine(EnvUtil.GetCurrentExePath(), "firmware", verFileName[0], verFileName[1]));
                    try
                    {
                        // The uploaded zip is removed once extracted, and a failed delete is
                        // ignored; non-zip uploads stay on disk.
                        File.Delete(fileName);
                    }
                    catch
                    {

                    }

                    // For zip uploads, the version from the file name replaces the firmwareVer
                    // query parameter.
                    firmwareVer = verFileName[1];
                }

                service.FlagFirmUploaded(device, firmwareVer);
                return Json(new { Accepted = true });
            }
            catch (Exception ex)
            {
                // Any exception from writing, extracting or flagging ends up here and is reported
                // as Accepted = false.
                PeldenorLogger.Instance.Error("unable to upload firmware: " + ex.Message);
                return Json(new { Accepted = false });
            }
        }

        /// <summary>
        /// Summarises trouble across all devices: IDs of devices whose status string is Offline or
        /// Fault, and "deviceID.source" keys for every alarm source currently in the Alarm
        /// category.
        /// </summary>
        [HttpGet]
        public IHttpActionResult GetAlarmsEventState()
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            List<string> alarmList = new List<string>();
            List<string> deviceList = new List<string>();
            foreach (IDevice dev in service.Devices.Values)
            {
                Device d = dev as Device;
                DeviceStates st = d.GetDeviceState();
                List<DeviceEvent> devStates = new List<DeviceEvent>();
                
                // Status is compared as the enum's name string, because DeviceStates holds it as
                // text.
                if (st.Status == DeviceStatus.Offline.ToString() || st.Status == DeviceStatus.Fault.ToString())
                {
                    deviceList.Add(d.ID);
                }

                foreach (string src in d.Alarms.Keys)
                {
                    if (d.Alarms[src].AlarmCategory == AlarmCategory.Alarm)
                    {
                        alarmList.Add(string.Format("{0}.{1}", d.ID, src));
                    }
                }
            }

            return Json(new { Accepted = true, Device = deviceList.ToArray(), States = alarmList.ToArray() });
        }

        [HttpGet]
        public IHttpActionResult GetLastAlarms()
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }           

            return Json(new { Accepted = true, AlarmStates = service.GetLastAlarms() });
        }

        [HttpPost]
        public IHttpActionResult SetDeviceConfig(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(deviceID))
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[deviceID];            
            string content = Request.Content.ReadAsStringAsync().Result;
            return Json(new { Accepted = dev.SetAdditionalDeviceConfig(content) });
        }

        [HttpGet]
        public IHttpActionResult GetDeviceConfig(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(deviceID))
            {
                return Json(new { Accepted = false });
            }

            // Parses the device's config string with Newtonsoft so it is embedded as a nested JSON
            // object in the response rather than as a quoted string.
            string config = service.Devices[deviceID].GetAdditionalDeviceConfig();
            return Json(new { Config = Newtonsoft.Json.JsonConvert.DeserializeObject(config) });
        }
   
        [HttpGet]
        public IHttpActionResult GetDeviceDefaultComnunication(string family, string model)
        {
             SensorCommunication comm = DeviceRegistrationHelper.Instance.GetDefaultCommunication(family, model);
             return Json(new { DefaultComm = comm });
        }

        [HttpGet]
        public IHttpActionResult GetDeviceTwinData(string deviceID)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(deviceID))
            {
                return Json(new { Accepted = false });
            }

            // The twin data object is returned as the whole response body, without the Accepted
            // wrapper.
            object data = service.Devices[deviceID].GetDeviceTwinData();
            return Json(data);
        }
        
        /// <summary>
        /// Saves a device alias from the request body and, for devices that allow direct read and
        /// write, also passes the body to the device as additional config.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveDeviceAlias()
        {
            string content = Request.Content.ReadAsStringAsync().Result;
            DeviceAlias alias = JsonUtil.ParseJsonString<DeviceAlias>(content);
            // Channels with an empty alias are dropped before saving, so clearing a channel's
            // alias removes its entry.
            alias.AliasChannels.RemoveAll(o => { return string.IsNullOrEmpty(o.Alias); });
            DeviceManagement.Instance.SaveDeviceAlias(alias);
            
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            // An unknown device or a missing service still counts as success, because the alias
            // has already been stored.
            if (service == null || !service.Devices.ContainsKey(alias.DeviceID))
            {
                DeviceManagement.Instance.SaveDeviceAlias(alias);
                return Json(new { Accepted = true });
            }
            IDevice dev = service.Devices[alias.DeviceID];
            if (dev.Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite)
            {
                // The device receives the raw request body, which still includes the channels that
                // were removed from the saved alias above.
                dev.SetAdditionalDeviceConfig(content);
            }
            
            return Json(new
            {
                Accepted = true        
            });
        }        


        [HttpPost]
        public IHttpActionResult ChangeDeviceGeneralSettings(string id)
        {
            // The body is parsed into a dynamic object and passed through without any checks; the
            // response is always Accepted = true.
            dynamic body = JsonUtil.JSParseJsonString<dynamic>(Request.Content.ReadAsStringAsync().Result);
            DeviceManagement.Instance.UpdateDeviceGeneralSettings(id, body);                        
            return Json(new
            {
                Accepted = true
            });
        }

        [HttpGet]
        public IHttpActionResult GetDeviceAlias(string deviceID)
        {
            DeviceAlias alias = DeviceManagement.Instance.GetDeviceAlias(deviceID);
            return Json(new { Accepted = true, Alias = alias });
        }

        /// <summary>
        /// Register values are applied through the device named by parentID. The optional deviceID,
        /// null by default, is forwarded as is and left for that device to interpret.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UpdateRegisterValues(string parentID, string deviceID = null)
        {
            DeviceService service = PeldenorCoreService.Instance.GetDeviceService();
            if (service == null)
            {
                return Json(new { Accepted = false });
            }

            if (!service.Devices.ContainsKey(parentID))
            {
                return Json(new { Accepted = false });
            }

            IDevice dev = service.Devices[parentID];
            string content = Request.Content.ReadAsStringAsync().Result;
            // The body must be a JSON array of register descriptors.
            List<RegisterDescripter> regList = JsonUtil.ParseJsonString<List<RegisterDescripter>>(content);
            return Json(new { Accepted = dev.UpdateRegisterValues(regList, deviceID) });
        }
    }
}
