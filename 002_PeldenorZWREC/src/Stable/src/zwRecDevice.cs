/*
 * Reads a wireless coordinator device and the end devices reporting through it, and turns their
 * readings into measure points, end-device states and device-twin data. InitMeta must run first
 * because it creates the two dictionaries that every later step reads and writes. GetMeasurements
 * reads the measurement register, converts each value and passes the result to HandleReadingLocal,
 * which rebuilds the point table keyed as "ID.source.channel". QueryConnectedDevicesMeta refills
 * the per-end-device metadata that HandleReadingLocal and GetEndDeviceState consult for status,
 * battery and signal values. GetMeasurePoints and GetDeviceTwinData then overlay alarm settings,
 * alarm status and value conversions on that table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.ZWRec
{
    public class zwRecDevice : SensingDevice
    {
        /// <summary>
        /// Latest measure point per "ID.source.channel" key; entries are replaced on each reading,
        /// never removed.
        /// </summary>
        private Dictionary<string, MeasurePointExt> _measurementPoints;
        /// <summary>
        /// Per end device (keyed by source id) merged firmware and state entries, such as Name,
        /// Status, BatteryLevel and the added Model.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _internalEndDeviceMeta;
        /// <summary>
        /// Both constructors mark the device state as coordinator so that reported states
        /// distinguish it from the end devices it serves.
        /// </summary>
        public zwRecDevice()
        {
            MetaProvider = ZWRECMetaProvider.Instance;
            _deviceStates.IsCoordinator = true;
        }
        public zwRecDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            MetaProvider = ZWRECMetaProvider.Instance;
            _deviceStates.IsCoordinator = true;
        }
        /// <summary>
        /// Creates both dictionaries, so no reading or point method works before this call, and
        /// marks the descriptor and runtime parameters as coordinator.
        /// </summary>
        public override void InitMeta()
        {
            base.InitMeta();
            _measurementPoints = new Dictionary<string, MeasurePointExt>();
            _internalEndDeviceMeta = new Dictionary<string, Dictionary<string, string>>();
            if (Meta == null)
                Meta = new DeviceDescripter();
            Meta.IsCoordinator = true;
            Settings.RuntimeParams.IsCoordinator = true;
        }

        /// <summary>
        /// Register 200 is the Transtable entry for ERDG; a null read result is passed straight
        /// back without conversion or point updates.
        /// </summary>
        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> readings;
            Read(200, out readings, 0);
            if (readings == null)
                return readings;

            // The keys are copied first because the loop below removes and re-adds entries, which
            // would invalidate an enumerator over readings.Keys.
            var keys = new List<string>();

            foreach (var key in readings.Keys)
            {
                keys.Add(key);
            }

            foreach (var key in keys)
            {
                List<MeasuredValue> ms = readings[key];
                string name = string.Empty;
                string tk = key;
                // name is set to empty just above, so the else branch runs and tk equals key; the
                // entry is then removed and re-added under that same key.
                if (!string.IsNullOrEmpty(name))
                {
                    tk = string.Format("{0}-{1}", key, name);
                }
                else
                {
                    tk = key;
                }
                for (var idx = 0; idx < ms.Count; idx++)
                {
                    // Conversion keys use "-" separators, e.g. ID "R1", source "0012", index 2
                    // gives "R1-0012-2", unlike the "." keys used for measure points.
                    var ak = $"{ID}-{tk}-{idx}";
                    var m = ms[idx];
                    ConvertValue(ak, ref m);
                    // The converted value is written back by index, so later steps see the
                    // converted list.
                    ms[idx] = m;
                }
                readings.Remove(key);
                readings.Add(tk, ms);
            }

            HandleReadingLocal(readings);

            return readings;
        }

        /// <summary>
        /// Firmware details are only fetched when the model matches "zwrec" regardless of case; the
        /// fixed vendor, family and model attributes are set in every case.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            base.ReadDeviceMeta();

            if (Settings.Model.ToLower() == "zwrec")
            {
                var ret = WebContentRequest();
                // A null or empty response, including the null returned when both requests fail,
                // leaves the firmware attributes unchanged.
                if (!string.IsNullOrEmpty(ret))
                {
                    var info = JsonUtil.ParseJsonString<ZWRecDeviceInfo>(ret);
                    Meta.UpdateDescAttr("Firmware", info.Firmware);
                    Meta.UpdateDescAttr("Hardware", info.RadioFirmware);
                    _deviceStates.Firmware = info.Firmware;
                }
            }
            Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Family", "Wireless");
            Meta.UpdateDescAttr("Model", Settings.Model);
        }

        /// <summary>
        /// Builds the metadata from two reads and returns null if either comes back null or empty;
        /// the previous contents are discarded at the start even when null is returned.
        /// </summary>
        protected override Dictionary<string, Dictionary<string, string>> QueryConnectedDevicesMeta()
        {
            _internalEndDeviceMeta = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, Dictionary<string, string>> allFWVersions;
            Read(zwSeriesRegisters.ALL_FW_VERSION, out allFWVersions, 0);
            if (allFWVersions != null && allFWVersions.Count > 0)
            {
                var allStates = new Dictionary<string, Dictionary<string, string>>();
                Read(zwSeriesRegisters.ALL_STATE, out allStates, 0);
                if (allStates != null && allStates.Count > 0)
                {
                    foreach (var key in allFWVersions.Keys)
                    {
                        // Every firmware entry must carry a "Name" key, otherwise the indexer
                        // throws KeyNotFoundException.
                        var name = allFWVersions[key]["Name"];
                        var ak = key;

                        _internalEndDeviceMeta.Add(ak, new Dictionary<string, string>()); ;
                        foreach (var k in allFWVersions[key].Keys)
                        {
                            // Firmware and state entries for one device must use distinct key
                            // names, because Add throws ArgumentException on a repeated key; the
                            // same applies to the "Model" key added below.
                            _internalEndDeviceMeta[ak].Add(k, allFWVersions[key][k]);
                        }
                        if (allStates != null && allStates.ContainsKey(key))
                        {
                            foreach (var k in allStates[key].Keys)
                            {
                                _internalEndDeviceMeta[ak].Add(k, allStates[key][k]);
                            }
                        }
                        // Each end device is reported with the fixed model "ZW-ED", which
                        // GetEndDeviceState copies into its Model field.
                        _internalEndDeviceMeta[ak].Add("Model", "ZW-ED");
                    }
                    return _internalEndDeviceMeta;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Requests the device information page over HTTP and, if that attempt throws for any
        /// reason, retries the same request over HTTPS; both errors are logged and null means both
        /// attempts failed.
        /// </summary>
        public string WebContentRequest()
        {
            var ip = Settings.CommParams.DeviceAddress;
            HttpWebRequest request;
            try
            {
                string url = $"http://{ip}/zwrec_req_ad.cgi?target=0&Firmware=&PID=&RadioFirmware=";
                request = (HttpWebRequest)WebRequest.Create(url);
                return GetFirmware(request);
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error(ex.Message);
                string url = $"https://{ip}/zwrec_req_ad.cgi?target=0&Firmware=&PID=&RadioFirmware=";
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(url);
                    return GetFirmware(request);
                }
                catch (Exception ex2)
                {
                    SDKLogger.Instance.Error(ex2.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// When the stored credential is missing or has an empty user or password, it is replaced
        /// in Settings by a built-in default, so later requests reuse that default. GZip responses
        /// are decompressed, and the response, stream and reader are disposed before the body text
        /// is returned.
        /// </summary>
        protected string GetFirmware(HttpWebRequest request)
        {

            if (Settings.Credential == null || string.IsNullOrEmpty(Settings.Credential.Password) || string.IsNullOrEmpty(Settings.Credential.User))
            {
                Settings.Credential = new DeviceCredential { User = "admin", Password = "00000000" };
            }
            request.Credentials = new NetworkCredential(Settings.Credential.User, Settings.Credential.Password);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (var resp = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = resp.GetResponseStream())
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Counts one connected channel per source key, not per value; for each value it looks up
        /// the end device's status and builds a fresh measure point.
        /// </summary>
        protected void HandleReadingLocal(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (readings == null)
                return;
            _deviceStates.ConnectedDeviceChannels = readings.Count;
            foreach (var k in readings.Keys)
            {
                for (var idx = 0; idx < readings[k].Count; idx++)
                {
                    var m = readings[k][idx];
                    GetUniformedValue(ref m);
                    // Sources without metadata count as active; with metadata, a missing "Status"
                    // entry gives a null Value from FirstOrDefault and is treated like "0".
                    var activeState = "1";
                    if (_internalEndDeviceMeta.ContainsKey(k))
                    {
                        activeState = _internalEndDeviceMeta[k].FirstOrDefault(o => o.Key == "Status").Value;
                    }
                    if (activeState == "0" || activeState == null)
                    {
                        m.Value = float.NaN;
                    }
                    // Point key example: ID "R1", source "0012", index 2 gives "R1.0012.2", the
                    // same form used for alarm definition lookups.
                    var key = $"{ID}.{k}.{idx}";
                    var source = k;
                    var alias = string.Empty;
                    alias = $"Channel{idx}";
                    var mp = new MeasurePointExt()
                    {
                        Device = ID,
                        Alias = alias,
                        Source = source,
                        Channel = idx.ToString(),
                        Enabled = true,
                        AllowTypeUpdate = false,
                        Unit = readings[k][idx].Meta.Units,
                        Type = readings[k][idx].Meta.Type,
                        Alarmed = false,
                        AllowSelect = false
                    };
                    var pt = mp;

                    // Alarmed is true only when an alarm definition exists for the exact point
                    // key.
                    if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                    {
                        pt.Alarmed = true;
                    }
                    if (!_measurementPoints.ContainsKey(key))
                    {
                        _measurementPoints.Add(key, pt);
                    }
                    else
                        _measurementPoints[key] = pt;
                }
            }
        }

        /// <summary>
        /// Refreshes every stored point in place: Alarmed is recomputed from the alarm definitions,
        /// AlarmStatus is taken from the first matching entry in Alarms, and an enabled value
        /// conversion overrides type and unit.
        /// </summary>
        public override List<MeasurePointExt> GetMeasurePoints()
        {
            foreach (var key in _measurementPoints.Keys)
            {
                _measurementPoints[key].Alarmed = false;
                if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                {
                    _measurementPoints[key].Alarmed = true;
                    var akey = _measurementPoints[key].ToSensorAlarmKeyString();
                    // With Alarms null or no matching key, AlarmStatus becomes null.
                    _measurementPoints[key].AlarmStatus = Alarms?.Where(qq => qq.Key.Equals(akey)).Select(ss => ss.Value).FirstOrDefault();
                }
                var vc = GetValueConversion(_measurementPoints[key].Device, _measurementPoints[key].Source, _measurementPoints[key].Channel);
                if (vc != null && vc.Enabled)
                {
                    _measurementPoints[key].Type = vc.Type;
                    _measurementPoints[key].Unit = vc.Unit;
                }
            }
            return _measurementPoints.Values.ToList();
        }

        /// <summary>
        /// Does nothing without a communication proxy; the model is set on the encoder only after
        /// it is installed, since it is read through _commProxy.Encoder.
        /// </summary>
        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetEncoder(new zwSeriesCommandEncoder(this));
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        /// <summary>
        /// Does nothing without a communication proxy; the assembler is given the configured model
        /// when it is created.
        /// </summary>
        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetAssembler(new ZWFrameAssembler() { Model = Settings.Model });
        }

        /// <summary>
        /// GetMeasurePoints runs first so alarm flags, status and conversions are current. The
        /// result lists the coordinator entry first, then one entry per source, with points grouped
        /// by Source.
        /// </summary>
        public override object GetDeviceTwinData()
        {
            GetMeasurePoints();

            List<object> result = new List<object>();

            var gm = (from rr in _measurementPoints.Values
                      group rr by rr.Source into g
                      select new { g.Key, Channels = g.ToList() }).ToDictionary(gg => gg.Key, gg => gg.Channels);

            var rlb = new
            {
                Name = Name,
                DState = _deviceStates,
                Plan = Settings.RuntimeParams
            };
            result.Add(rlb);
            // Each source entry gets one alarm definition per channel, configured or empty, plus
            // one for a "Battery" channel; e.g. source "A" with channels 0 and 1 yields three
            // definitions.
            foreach (var k in gm.Keys)
            {
                var cc = new
                {
                    Name = k,
                    Channels = gm[k],
                    DState = GetEndDeviceState(k),
                    Plan = new DeviceRuntimeParams() { DeviceRuntimeName = k },
                    AlarmDefs = new List<SetAlarmDef>()
                };

                foreach (var r in cc.Channels)
                {
                    var currKey = $"{r.Device}.{r.Source}.{r.Channel}";
                    if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(currKey))
                    {
                        cc.AlarmDefs.Add(new SetAlarmDef()
                        {
                            DeviceID = r.Device,
                            Source = r.Source,
                            Channel = r.Channel,
                            AlarmDef = Settings.AlarmSettings.AlarmDefs[currKey]
                        });
                    }
                    else
                    {
                        cc.AlarmDefs.Add(new SetAlarmDef()
                        {
                            DeviceID = r.Device,
                            Source = r.Source,
                            Channel = r.Channel,
                            AlarmDef = new AlarmDef()
                        });
                    }
                }

                var cKey = $"{ID}.{cc.Name}.Battery";
                if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(cKey))
                {
                    cc.AlarmDefs.Add(new SetAlarmDef()
                    {
                        DeviceID = ID,
                        Source = cc.Name,
                        Channel = "Battery",
                        AlarmDef = Settings.AlarmSettings.AlarmDefs[cKey]
                    });
                }
                else
                {
                    cc.AlarmDefs.Add(new SetAlarmDef()
                    {
                        DeviceID = ID,
                        Source = cc.Name,
                        Channel = "Battery",
                        AlarmDef = new AlarmDef()
                    });
                }
                result.Add(cc);
            }

            return result;
        }

        /// <summary>
        /// The key is split on '-' and its trimmed first part selects the metadata, e.g.
        /// "0012-Pump" uses "0012"; unknown devices get a state holding only family, coordinator
        /// flag and connection time.
        /// </summary>
        private DeviceStates GetEndDeviceState(string key)
        {
            var keys = key.Split('-');
            var meta_key = keys[0].Trim();
            DeviceStates endpointState = new DeviceStates()
            {
                Family = "Wireless",
                IsCoordinator = false,
                ConnectedTime = _deviceStates.ConnectedTime
            };
            if (!_internalEndDeviceMeta.ContainsKey(meta_key))
                return endpointState;

            // AlarmCleared is true when no alarm key contains the full key with category Alarm,
            // and also when Alarms is null, because the count then falls back to 0.
            endpointState.AlarmCleared = (Alarms?
                .Where(qq => qq.Key.Contains(key) && qq.Value.AlarmCategory == AlarmCategory.Alarm)?
                .Select(ss => ss.Key)
                .Count() ?? 0)==0;

            foreach (var k in _internalEndDeviceMeta[meta_key].Keys)
            {
                switch (k)
                {
                    case "BatteryLevel":
                        endpointState.Battery = true;
                        // Single.Parse throws when the stored battery level is not a number in the
                        // current culture's format.
                        endpointState.BatteryLevel = Single.Parse(_internalEndDeviceMeta[meta_key][k]);
                        break;
                    case "SignalStrength":
                        endpointState.Rssi = _internalEndDeviceMeta[meta_key][k];
                        break;
                    case "SuccessRate":
                        endpointState.SuccessRate = _internalEndDeviceMeta[meta_key][k];
                        break;
                    case "Name":
                        endpointState.DeviceName = _internalEndDeviceMeta[meta_key][k];
                        break;
                    case "Firmware":
                        endpointState.Firmware = _internalEndDeviceMeta[meta_key][k];
                        break;
                    case "Status":
                        // With DisconnectAfterRead set, a stored "1" alone means Online; otherwise
                        // the proxy must also be connected, so any other status value reports
                        // Offline.
                        if(Settings.DisconnectAfterRead)
                        endpointState.Status = _internalEndDeviceMeta[meta_key][k] == "1"? "Online": "Offline";
                        else
                        endpointState.Status = _internalEndDeviceMeta[meta_key][k] == "1" && Proxy.IsConnected ? "Online" : "Offline";
                        break;
                    case "Model":
                        endpointState.Model = _internalEndDeviceMeta[meta_key][k];
                        break;
                }
            }
            return endpointState;
        }


        /// <summary>
        /// Maps each register number to a command string and an offset; several registers share one
        /// command and differ only by offset, e.g. 105 to 109 use EQPE with offsets 1 to 5. Lookups
        /// are by dictionary key, so the Register field inside an entry is not what selects it.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>
        {
            {
                100,
                new RegisterDescripter { Register=100,CmdString = "ERDB", Offset = 1 }
            },
            {
                0,
                new RegisterDescripter { Register=0,CmdString = "EQNF", Offset = 1 }
            },
            {
                103,
                new RegisterDescripter {Register=103, CmdString="EQPE",Offset=1 }
            },
            {
                104,
                new RegisterDescripter {Register=104, CmdString="ESPD",Offset=0 }
            },
            {
                105,
                new RegisterDescripter {Register=105, CmdString="EQPE",Offset=1 }
            },
            {
                106,
                new RegisterDescripter {Register=106, CmdString="EQPE",Offset=2 }
            },
            {
                107,
                new RegisterDescripter {Register=107, CmdString="EQPE",Offset=3 }
            },
            {
                110,
                new RegisterDescripter {Register=110, CmdString="ERST",Offset=0 }
            },
            {
                111,
                new RegisterDescripter {Register=111, CmdString="ESTR",Offset=0 }
            },
            {
                112,
                new RegisterDescripter {Register=112, CmdString="ESTP",Offset=0 }
            },
            {
                113,
                new RegisterDescripter {Register=113, CmdString="ESNM",Offset=0 }
            },
            {
                114,
                new RegisterDescripter {Register=114, CmdString="EQPE",Offset=0 }
            },
            {
                213,
                new RegisterDescripter {Register=114, CmdString="EQPG",Offset=0 }
            },
            {
                108,
                new RegisterDescripter {Register=108, CmdString="EQPE",Offset=4 }
            },
            {
                109,
                new RegisterDescripter {Register=109, CmdString="EQPE",Offset=5 }
            },
            {
               200,
                new RegisterDescripter { Register=200,CmdString = "ERDG", Offset = 0 }
            },
            {
                201,
                new RegisterDescripter {Register=201, CmdString="EQNG",Offset=3 }
            },
            {
                202,
                new RegisterDescripter {Register=202, CmdString="EQNG",Offset=2 }
            },
            {
                102,
                new RegisterDescripter {Register=102, CmdString="EQNF",Offset=2 }
            },
            {
                203,
                new RegisterDescripter {Register=203, CmdString="EQPG",Offset=0 }
            },
            {
                204,
                new RegisterDescripter {Register=204, CmdString="ESPD",Offset=0 }
            },
            {
                205,
                new RegisterDescripter {Register=205, CmdString="EQPG",Offset=1 }
            },
            {
                206,
                new RegisterDescripter {Register=206, CmdString="EQPG",Offset=2 }
            },
            {
                207,
                new RegisterDescripter {Register=207, CmdString="EQPG",Offset=3 }
            },
            {
                208,
                new RegisterDescripter {Register=208, CmdString="EQPG",Offset=4 }
            },
            {
                209,
                new RegisterDescripter {Register=209, CmdString="EQPG",Offset=5 }
            },
            {
                210,
                new RegisterDescripter {Register=210, CmdString="ERST",Offset=0 }
            },
            {
                211,
                new RegisterDescripter {Register=211, CmdString="ESTR",Offset=0 }
            },
            {
                212,
                new RegisterDescripter {Register=212, CmdString="ESTP",Offset=0 }
            }
        };

    }


    /// <summary>
    /// Holds the fields parsed from the device information response by JsonUtil.ParseJsonString in
    /// ReadDeviceMeta, which stores Firmware and RadioFirmware as descriptor attributes.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ZWRecDeviceInfo
    {
        [DataMember]
        public string Firmware { get; set; }
        [DataMember]
        public string PID { get; set; }
        [DataMember]
        public string RadioFirmware { get; set; }
    }
}
