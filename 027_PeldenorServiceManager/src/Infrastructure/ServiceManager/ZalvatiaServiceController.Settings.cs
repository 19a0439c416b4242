/*
 * Exposes HTTP endpoints that manage device registers, device templates, device locations,
 * notification and push settings, display units and the license file. Each handler reads the
 * request body synchronously by blocking on `.Result`, parses it, and hands it to a singleton: the
 * device service from `PeldenorCoreService`, `DeviceRegistrationHelper`, `DeviceManagement` or
 * `PeldenorSFGlobalSettings`. Most replies wrap the outcome as `{ Data = ... }`. Handlers that
 * need the device service answer `Data = false` when it is null instead of throwing. The license
 * upload is the exception: it writes a file, reloads the license and returns a different reply
 * shape.
 */
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Http;
using Peldenor.Logger;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System.Collections.Generic;


namespace Peldenor.Infrastructure.ServiceManager
{
    public partial class ZalvatiaServiceController : ApiController
    {

        /// <summary>
        /// Answers `Data = false` in two cases: no device service exists, or `deviceID` is not a
        /// key of `Devices`. Otherwise the body is parsed as a `RegisterDescripter` and the
        /// device's own update result is returned.
        /// </summary>
        [HttpPost]
        public IHttpActionResult UpdateRegister(string deviceID)
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                if (!_deviceService.Devices.ContainsKey(deviceID))
                {
                    return Json(new { Data = false });
                }
                else
                {
                    var _device = _deviceService.Devices[deviceID];
                    // The literal string in `Replace` is removed from the raw body before parsing,
                    // as `UpdateRegisterToDeviceTemplate` also does.
                    var registerdescripter = JsonUtil.ParseJsonString<RegisterDescripter>(Request.Content.ReadAsStringAsync().Result.Replace("°", ""));
                    // A register with a command string but no value type is given "float". A
                    // register without a command string keeps whatever `ValueType` it arrived
                    // with, including null.
                    if (!string.IsNullOrEmpty(registerdescripter.CmdString) && registerdescripter.ValueType == null)
                    {
                        registerdescripter.ValueType = "float"; //set float for ipso object
                    }
                    var result = _device.UpdateRegisterDescripter(registerdescripter);
                    return Json(new { Data = result});
                }
            }
        }

        /// <summary>
        /// Uses the same two guards as `UpdateRegister`, but the body is parsed without stripping
        /// any text. The whole descriptor goes to the device, which decides what to match on.
        /// </summary>
        [HttpPost]
        public IHttpActionResult RemoveRegister(string deviceID)
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                if (!_deviceService.Devices.ContainsKey(deviceID))
                {
                    return Json(new { Data = false });
                }
                else
                {
                    var _device = _deviceService.Devices[deviceID];
                    var registerdescripter = JsonUtil.ParseJsonString<RegisterDescripter>((Request.Content.ReadAsStringAsync().Result));
                    var result = _device.RemoveRegisterDescripter(registerdescripter);
                    return Json(new { Data = result });
                }
            }
        }

        /// <summary>
        /// `modbus` comes from the query string and defaults to true, so a request that omits it
        /// registers as modbus.
        /// </summary>
        [HttpPost]
        public IHttpActionResult RegisterNewDevice(bool modbus = true)
        {
            var value = Request.Content.ReadAsStringAsync().Result;
            var device = JsonUtil.ParseJsonString<DeviceDescripter>(value);
            var result = DeviceRegistrationHelper.Instance.RegisterNewDevice(modbus, device);
            return Json(new { Data = result });
        }

        [HttpPost]
        public IHttpActionResult UnRegisterNewDevice()
        {
            var value = Request.Content.ReadAsStringAsync().Result;
            var device = JsonUtil.ParseJsonString<DeviceDescripter>(value);
            var result = DeviceRegistrationHelper.Instance.UnRegisterNewDevice(device);
            return Json(new { Data = result});
        }

        [HttpPost]
        public IHttpActionResult UpdateRegisterToDeviceTemplate(string family, string model)
        {
            var value = Request.Content.ReadAsStringAsync().Result.Replace("°", ""); //fix %C3%82%C2%B0; °
            var register = JsonUtil.ParseJsonString<RegisterDescripter>(value);
            var result = DeviceRegistrationHelper.Instance.AddRegisterToDevice(family, model, register);
            return Json(new { Data = result });
        }

        /// <summary>
        /// Only the `Name` of the parsed register is passed on, so a body that carries just a name
        /// is enough to identify the register in the family/model template.
        /// </summary>
        [HttpPost]
        public IHttpActionResult RemoveRegisterFromDeviceTemplate(string family, string model)
        {
            var value = Request.Content.ReadAsStringAsync().Result;
            var r = JsonUtil.ParseJsonString<RegisterDescripter>(value);
            var result = DeviceRegistrationHelper.Instance.RemoveRegisterFromDevice(family, model, r.Name);
            return Json(new { Data = result });
        }

        [HttpGet]
        public IHttpActionResult GetCustomDevices()
        {
            var output = DeviceRegistrationHelper.Instance.GetCustomDevices();
            return Json(new { Data = output });
        }

        [HttpGet]
        public IHttpActionResult GetDeviceLocation(string id)
        {
            // The id is passed through unchecked, and whatever `GetDeviceLastLocation` returns
            // becomes `Data`.
            var output = DeviceManagement.Instance.GetDeviceLastLocation(id);
            return Json(new { Data = output });
        }

        [HttpPost]
        public IHttpActionResult SetDeviceLocation(string id, string time)
        {
            // Parsing uses the server's current culture, so the accepted date layout depends on
            // the host settings. A string that does not parse throws here, before the location is
            // read or stored.
            var dateTime = DateTime.Parse(time, CultureInfo.CurrentCulture);
            var location = JsonUtil.ParseJsonString<GeoLocation>(Request.Content.ReadAsStringAsync().Result);
            // The time is stored as `Ticks`, the count of 100-nanosecond intervals since
            // 0001-01-01. The reply is `Data = true` whenever this call returns.
            DeviceManagement.Instance.SetDeviceLocation(id, location, dateTime.Ticks);
            return Json(new { Data = true });
        }
        
        [HttpPost]
        public IHttpActionResult SetNtfServerSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                var str = Request.Content.ReadAsStringAsync().Result;
                // The notification, notification-server and push settings handlers all deserialize
                // with `JavaScriptSerializer` rather than `JsonUtil`. The reply carries the device
                // service's own result of applying the settings.
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var settings = serializer.Deserialize<NotificationServerSettings>(str);
                return Json(new { Data = _deviceService.SetNtfServerSetttings(settings) });
            }
        }
        
        [HttpGet]
        public IHttpActionResult GetNtfServerSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                // `Data` holds either `false` or a settings object, so clients must tell the two
                // apart by type. The same holds for `GetNtfSettings` and `GetPushSettings`.
                return Json(new { Data = _deviceService.Settings.NtfServerSettings });
            }
        }

        [HttpPost]
        public IHttpActionResult SetNtfSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                var str = Request.Content.ReadAsStringAsync().Result;
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var settings = serializer.Deserialize<NotificationSettings>(str);
                return Json(new { Data = _deviceService.SetNtfSetttings(settings) });
            }
        }
        
        [HttpGet]
        public IHttpActionResult GetNtfSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                return Json(new { Data = _deviceService.Settings.NtfSettings });
            }
        }

        [HttpPost]
        public IHttpActionResult SetPushSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                var str = Request.Content.ReadAsStringAsync().Result;
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var settings = serializer.Deserialize<PassiveDataReceiverSettings>(str);
                return Json(new { Data = _deviceService.SetDataReceiverSetttings(settings)});
            }
        }

        [HttpPost]
        public IHttpActionResult SetDisplayUnits()
        {
            var str = Request.Content.ReadAsStringAsync().Result;
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The body is expected to be an array of objects, each with `Name` and `Selected`
            // keys. `Deserialize<dynamic>` turns each object into a dictionary indexed by those
            // keys.
            var obj = serializer.Deserialize<dynamic>(str);
            foreach (var region in obj)
            {
                // The selections dictionary is created lazily inside the loop. An empty array
                // therefore leaves it null, while `Save` below still runs.
                if (PeldenorSFGlobalSettings.Instance.UnitSelections == null)
                {
                    PeldenorSFGlobalSettings.Instance.UnitSelections = new Dictionary<string, string>();
                }
                var unit = region["Selected"] as string;
                unit = unit.Replace("°", "");
                // Acts as an upsert: an existing name has its unit overwritten and a new name is
                // added. For example, `[{"Name":"Pressure","Selected":"bar"}]` sets
                // `UnitSelections["Pressure"] = "bar"`.
                if (PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(region["Name"]))
                {
                    PeldenorSFGlobalSettings.Instance.UnitSelections[region["Name"]] = unit;
                }
                else
                {
                    PeldenorSFGlobalSettings.Instance.UnitSelections.Add(region["Name"], unit);
                }
            }
            // Persists once, after every region is applied. The reply is `Data = true` whenever
            // the loop completes.
            PeldenorSFGlobalSettings.Instance.Save();
            return Json(new { Data = true });
        }

        [HttpGet]
        public IHttpActionResult GetDisplayUnits()
        {
            // If no units have been set, the reply is `Data = false`. Otherwise it is `Data =
            // true` plus `Arr`, a list of name/value pairs. For example, `{"Pressure":"bar"}`
            // becomes `Arr = [{Name:"Pressure", Value:"bar"}]`.
            if (PeldenorSFGlobalSettings.Instance.UnitSelections == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                var arr = new List<object>();
                foreach(string key in PeldenorSFGlobalSettings.Instance.UnitSelections.Keys)
                {
                    arr.Add(new { Name = key, Value = PeldenorSFGlobalSettings.Instance.UnitSelections[key] });
                }
                return Json(new { Data = true, Arr = arr });
            }
        }

        [HttpGet]
        public IHttpActionResult GetPushSettings()
        {
            var _deviceService = PeldenorCoreService.Instance.GetDeviceService();
            if (_deviceService == null)
            {
                return Json(new { Data = false });
            }
            else
            {
                return Json(new { Data = _deviceService.Settings.DataReceiverSettings });
            }
        }

        [HttpPost]
        public IHttpActionResult UploadLicense()
        {
            // The raw bytes are decoded as ASCII, so any byte above 127 becomes `'?'` in the text
            // that is written.
            var buffer = Request.Content.ReadAsByteArrayAsync().Result;
            var str = Encoding.ASCII.GetString(buffer);
            try
            {
                // `license.lic` in the executable's directory is created or overwritten. The
                // `using` block closes and flushes the file before `LoadLicense` reads it.
                using (var sw = new StreamWriter(Path.Combine(EnvUtil.GetCurrentExePath(), "license.lic")))
                {
                    sw.Write(str);
                }
                // The order matters: the license must be loaded before
                // `TryCreateLicensedServices`, so that services are created against the newly
                // written license.
                PeldenorCoreService.Instance.LoadLicense();
                PeldenorCoreService.Instance.TryCreateLicensedServices();
                // On success the reply has no `Data` field. It reports the edition, the host id as
                // `LicenceToken`, the trial state and the license message.
                return Json(new { LicenceEdition = PeldenorCoreService.Instance.LicenceEdition, LicenceToken = PeldenorCoreService.Instance.HostID, IsTrialExpired = PeldenorCoreService.Instance.IsTrialExpired, TrialRemains = PeldenorCoreService.Instance.TrialRemains, Reason = PeldenorCoreService.Instance.LicenseMessage });
            }
            catch(Exception ex)
            {
                // Failures from writing the file, loading the license or creating services all end
                // here. Only the exception message is logged, and the reply becomes `Data =
                // false`.
                PeldenorLogger.Instance.Error("unable to write license: " + ex.Message);
                return Json(new { Data = false });
            }
        }
    }
}
