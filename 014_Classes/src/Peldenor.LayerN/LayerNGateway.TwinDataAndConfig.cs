/*
 * Reports the gateway and its end devices as twin data, and pushes property changes to the gateway
 * over HTTP. GetDeviceTwinData returns a list whose first entry describes the gateway itself.
 * Unless the gateway state is locked, one entry per measurement source follows, built from
 * _measurementPoints, GetEndDeviceState and the configured alarm definitions.
 * SetAdditionalDeviceConfig parses a JSON config into register descriptors and hands them to
 * ApplyConfig. ApplyConfig posts a setproperty command with auth and session headers and reports
 * whether the reply carried result R0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Newtonsoft.Json;
using System.Timers;

namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        /// <summary>
        /// Any exception while building the list is swallowed, so callers get whatever entries were
        /// added before the failure. The gateway entry is added first, so it survives errors in the
        /// per-source loop.
        /// </summary>
        public override object GetDeviceTwinData()
        {
            List<object> ret = new List<object>();
            try
            {
                var temp = new
                {
                    id = Name,
                    state = _deviceStates,
                    runtimeParams = this.Settings.RuntimeParams
                };
                ret.Add(temp);

                // A locked gateway reports only its own entry, and measurement points are neither
                // refreshed nor listed.
                if (temp.state.Locked)
                {
                    return ret;
                }

                // Refreshes _measurementPoints before grouping, because the grouping below reads
                // that collection as it stands after this call.
                GetMeasurePoints();

                // Groups channels by Source, so points with sources A, A and B give two entries: A
                // with two channels and B with one.
                var temp2 = _measurementPoints.Values.GroupBy(o => o.Source).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var k in temp2.Keys)
                {
                    // runtimeParams carries only the source name, alarmDefs starts empty and is
                    // filled below, and properties is null when nothing is stored for the source.
                    var temp3 = new
                    {
                        id = k,
                        channels = temp2[k],
                        state = GetEndDeviceState(k),
                        runtimeParams = new DeviceRuntimeParams { DeviceRuntimeName = k },
                        alarmDefs = new List<SetAlarmDef>(),
                        properties = _endDeviceProperties.ContainsKey(k) ? _endDeviceProperties[k] : null
                    };

                    foreach (MeasurePointExt o in temp3.channels)
                    {
                        // Alarm definitions are keyed as Device.Source.Channel, so device G1,
                        // source S2 and channel Temp give G1.S2.Temp.
                        string key = string.Format("{0}.{1}.{2}", o.Device, o.Source, o.Channel);
                        if (Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                        {
                            temp3.alarmDefs.Add(new SetAlarmDef()
                            {
                                DeviceID = o.Device,
                                Source = o.Source,
                                Channel = o.Channel,
                                AlarmDef = Settings.AlarmSettings.AlarmDefs[key]
                            });
                        }
                        else
                        {
                            // A channel without a configured alarm still gets an entry with a
                            // default AlarmDef, so every channel appears in alarmDefs.
                            temp3.alarmDefs.Add(new SetAlarmDef()
                            {
                                DeviceID = o.Device,
                                Source = o.Source,
                                Channel = o.Channel,
                                AlarmDef = new AlarmDef()
                            });
                        }
                    }

                    // Each source also gets a Battery alarm entry keyed by the gateway ID rather
                    // than a channel's device, e.g. ID.S2.Battery. A default AlarmDef is used when
                    // none is configured.
                    string tempB = string.Format("{0}.{1}.{2}", ID, temp3.id, "Battery");
                    if (Settings.AlarmSettings.AlarmDefs.ContainsKey(tempB))
                    {
                        temp3.alarmDefs.Add(new SetAlarmDef()
                        {
                            DeviceID = ID,
                            Source = temp3.id,
                            Channel = "Battery",
                            AlarmDef = Settings.AlarmSettings.AlarmDefs[tempB]
                        });
                    }
                    else
                    {
                        temp3.alarmDefs.Add(new SetAlarmDef()
                        {
                            DeviceID = ID,
                            Source = temp3.id,
                            Channel = "Battery",
                            AlarmDef = new AlarmDef()
                        });
                    }

                    ret.Add(temp3);
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Builds one end device's state from _internalEndDeviceMeta, looked up first by the text
        /// before the first dash (12-Room gives 12) and then by the whole key. When neither key is
        /// present, only the family, the coordinator flag and the gateway's connected time are set.
        /// </summary>
        private DeviceStates GetEndDeviceState(string key)
        {
            string eid = key.Split('-')[0].Trim();
            DeviceStates ret = new DeviceStates { Family = "Layer N", IsCoordinator = false, ConnectedTime = _deviceStates.ConnectedTime };

            if (!_internalEndDeviceMeta.ContainsKey(eid))
            {
                if (!_internalEndDeviceMeta.ContainsKey(key))
                {
                    return ret;
                }
                else
                {
                    eid = key;
                }
            }

            // Locked mirrors the gateway's online authentication. AlarmCleared is true when no
            // alarm-category entry has a key containing the source key as a substring.
            ret.Locked = !_authenticatedOnline;
            ret.AlarmCleared = Alarms.Where(qq => qq.Key.Contains(key) && qq.Value.AlarmCategory == AlarmCategory.Alarm).Select(ss => ss.Key).Count() == 0;
            foreach (string qq in _internalEndDeviceMeta[eid].Keys)
            {
                switch (qq)
                {
                    case "PowerSource":
                        // A PowerSource value of 1 means battery power. short.Parse throws on
                        // non-numeric text, and the catch in GetDeviceTwinData absorbs that
                        // exception.
                        ret.Battery = short.Parse(_internalEndDeviceMeta[eid][qq]) == 1;
                        break;
                    case "Battery":
                        float level = float.Parse(_internalEndDeviceMeta[eid][qq]);
                        ret.BatteryLevel = float.Parse(_internalEndDeviceMeta[eid][qq]);
                        // The raw percentage maps to a 0–5 scale: 100 gives 5, 87 up to below 100
                        // gives 4, 63 up to below 87 gives 3, 37 up to below 63 gives 2, and 10 up
                        // to below 37 gives 1. Anything else, including values above 100, gives 0;
                        // for example, 70 gives 3.
                        if (level == 100)
                        {
                            ret.BatteryLevel = 5;
                            break;
                        }
                        if (level < 100 && level >= 87)
                        {
                            ret.BatteryLevel = 4;
                            break;
                        }
                        if (level < 87 && level >= 63)
                        {
                            ret.BatteryLevel = 3;
                            break;
                        }
                        if (level < 63 && level >= 37)
                        {
                            ret.BatteryLevel = 2;
                            break;
                        }
                        if (level < 37 && level >= 10)
                        {
                            ret.BatteryLevel = 1;
                            break;
                        }
                        ret.BatteryLevel = 0;
                        break;
                    case "DeviceVoltage":
                        ret.DeviceVoltage = float.Parse(_internalEndDeviceMeta[eid][qq]);
                        break;
                    case "RSSI":
                        ret.Rssi = null;
                        break;
                    case "SuccessRate":
                        ret.SuccessRate = _internalEndDeviceMeta[eid][qq];
                        break;
                    case "Name":
                        ret.DeviceName = _internalEndDeviceMeta[eid][qq];
                        break;
                    case "Firmware":
                        ret.Firmware = _internalEndDeviceMeta[eid][qq];
                        break;
                    case "RFFirmware":
                        ret.RFFirmware = _internalEndDeviceMeta[eid][qq];
                        break;
                    case "Status":
                        // When the gateway disconnects after each read, the stored status alone
                        // decides Online. Otherwise the proxy must also be connected.
                        if (this.Settings.DisconnectAfterRead)
                        {
                            ret.Status = _internalEndDeviceMeta[eid][qq] == "1" ? "Online" : "Offline";
                        }
                        else
                        {
                            ret.Status = _internalEndDeviceMeta[eid][qq] == "1" && Proxy.IsConnected ? "Online" : "Offline";
                        }
                        break;
                    case "Model":
                        ret.Model = _internalEndDeviceMeta[eid][qq];
                        break;
                    // These keys are recognised but leave the state unchanged.
                    case "NetworkAddress":
                        break;
                    case "ParentAddress":
                        break;
                    case "SleepTime":
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Expects JSON with an id and a property array whose items have Name and InitValue. Each
        /// item becomes a register descriptor, and the list is passed to ApplyConfig with the id.
        /// </summary>
        public override bool SetAdditionalDeviceConfig(string config)
        {
            dynamic cfg = JsonConvert.DeserializeObject(config);
            List<RegisterDescripter> regs = new List<RegisterDescripter>();
            foreach (var property in cfg.property)
            {
                regs.Add(
                  new RegisterDescripter
                  {
                      Name = property.Name.ToString(),
                      InitValue = property.InitValue.ToString()
                  }
                  );
            }

            return ApplyConfig(regs, cfg.id.ToString());
        }

        private bool ApplyConfig(List<RegisterDescripter> properties, string id)
        {
            // Nothing is sent until the gateway has been authenticated; false is returned instead.
            if (_isAuthenticated == false)
            {
                return false;
            }

            List<object> changes = new List<object>();

            foreach (RegisterDescripter r in properties)
            {
                string name = r.Name.ToString();
                // Interval(s) is renamed to EventInterval, and any EventInterval value below 120
                // is raised to 120, so 60 becomes 120 while 300 stays 300. int.Parse throws on a
                // non-numeric interval.
                if (name == "Interval(s)")
                {
                    name = "EventInterval";
                }
                changes.Add(new
                {
                    N = name,
                    V = name == "EventInterval" && int.Parse(r.InitValue) < 120 ? "120" : r.InitValue.ToString(),
                });
            }

            HttpClient client = new HttpClient();
            // ServicePointManager.SecurityProtocol is static, so this sets the allowed protocols
            // for every connection in the process, not just this client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;//讓Http Client能走TLS1.2
            // CommParams must be a TCPCommParams here, because the URL is built from the scheme in
            // _urlheader, the device address and this TCP port.
            var port = (Settings.CommParams as TCPCommParams).Port.ToString();
            var target = _urlheader + "://" + Settings.CommParams.DeviceAddress + ":" + port + "/omegawebapi";
            var content = new
            {
                api_ver = "1.0.0",
                evt_cmd = "setproperty",
                evt_data = "",
                bundle_data = new
                {
                    id = id,
                    changes = changes
                }
            };

            // Expect: 100-continue is disabled so the body goes out with the request. FAPI names
            // the command, FAUTH carries a value derived from the command and _privateKey, and
            // SessionIdentity carries the stored session cookie.
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.Add("FAPI", "setproperty");
            client.DefaultRequestHeaders.Add("FAUTH", Utils.GetFitiAuth("setproperty", _privateKey));
            client.DefaultRequestHeaders.Add("SessionIdentity", _cookie);

            // Blocks on both the POST and the reply body. Network failures reach the caller, since
            // these calls sit outside the try.
            HttpResponseMessage response = client.PostAsJsonAsync(target, content).Result;
            string ret = response.Content.ReadAsStringAsync().Result;
            try
            {
                dynamic receipt = JsonConvert.DeserializeObject(ret);
                // Only a reply whose result field equals R0 counts as success. Unparsable replies
                // and missing fields fall through to false.
                if (receipt.result.ToString() == "R0")
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
