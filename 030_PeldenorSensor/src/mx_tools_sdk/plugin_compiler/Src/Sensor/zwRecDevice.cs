/*
 * Models a wireless receiver that acts as a coordinator for end devices. Both constructors install
 * a ZWFrameAssembler on the communication channel, flag the device as coordinator and set its
 * descriptive attributes. Polling reads register 200 through the base Read; zwSeriesCommandEncoder
 * decodes the reply into per-source value lists, and HandleReadingLocal turns those lists into
 * lasting measurement points. Connected-device metadata merges a firmware/status read with a state
 * read, and for the zwrec model firmware details come from a web request whose JSON body fills
 * ZWRecDeviceInfo. The static Transtable gives the encoder its command strings and reply token
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Peldenor.Sensor.Utils;
using Peldenor.Daq;
using Peldenor.Sensor.CommLib;
using System.Net;
using System.IO;

namespace Peldenor.Sensor
{
    public class zwRecDevice : SensingDevice
    {
        /// <summary>
        /// Measurement points keyed "device.source.index". HandleReadingLocal adds entries the
        /// first time it sees them and nothing removes them, so the set grows to every value
        /// position ever reported.
        /// </summary>
        private Dictionary<string, MeasurePointExt> _measurementPoints;

        /// <summary>
        /// Unlike the other constructor, this one creates no descriptor when Meta is null and gives
        /// the assembler no model.
        /// </summary>
        public zwRecDevice()
        {
            _measurementPoints = new Dictionary<string, MeasurePointExt>();
            if (Proxy != null && Proxy.CommChannel != null)
            {
                Proxy.CommChannel.FrameAssembler = new ZWFrameAssembler();
            }
            if (Meta != null)
            {
                Meta.IsCoordinator = true;
            }

            if (Settings != null)
            {
                Settings.RuntimeParams.IsCoordinator = true;
            }
            Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Family", "Wireless");
            Meta.UpdateDescAttr("Model", this.Settings.Model);
        }

        /// <summary>
        /// A descriptor is created when none is passed, so the coordinator flag and the attributes
        /// below have somewhere to go. The assembler receives settings.Model because its
        /// end-of-frame rule depends on the model.
        /// </summary>
        public zwRecDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null):
            base(settings, proxy, meta)
        {

            _measurementPoints = new Dictionary<string, MeasurePointExt>();
            if (Proxy != null && Proxy.CommChannel != null)
            {
                Proxy.CommChannel.FrameAssembler = new ZWFrameAssembler() { Model  = settings.Model};
            }
            if (Meta == null)
            {
                Meta = new DeviceDescripter();
            }
            Meta.IsCoordinator = true;
            Settings.RuntimeParams.IsCoordinator = true;
            Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Family", "Wireless");
            Meta.UpdateDescAttr("Model", this.Settings.Model);

        }

        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> readings;
            // Register 200 reaches zwSeriesContants.ALL_START_ADDRESS, so the encoder sends ERDG
            // with the ALL suffix and the trailing 0 end-point offset goes unused. The readings
            // are returned unchanged after new points are recorded, and HandleReadingLocal
            // tolerates a null result.
            Read(200, out readings, 0);
            HandleReadingLocal(readings);
            return readings;
            
        }

        /// <summary>
        /// Replaces the channel's assembler with a new ZWFrameAssembler that carries the current
        /// model. Does nothing when there is no proxy or channel.
        /// </summary>
        public override void SetFrameAssembler()
        {
            if (Proxy != null && Proxy.CommChannel != null)
            {
                Proxy.CommChannel.FrameAssembler = new ZWFrameAssembler() { Model = this.Settings.Model };
            }
        }

        /// <summary>
        /// After the base read, a model named zwrec (any case) is asked over the web for its
        /// firmware. An empty or failed request leaves the firmware attributes untouched.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            base.ReadDeviceMeta();
            if (this.Settings.Model.ToLower() == "zwrec")
            {
                string responseString = WebContentRequest();
                if (!string.IsNullOrEmpty(responseString))
                {
                    ZWRecDeviceInfo devInfo = Peldenor.Sensor.Utils.JsonUtil.
                       ParseJsonString<ZWRecDeviceInfo>(responseString);
                            // The JSON RadioFirmware field is stored as the Hardware attribute,
                            // and the main Firmware value also goes into the device state.
                            Meta.UpdateDescAttr("Firmware", devInfo.Firmware);
                            Meta.UpdateDescAttr("Hardware", devInfo.RadioFirmware);
                            _deviceStates.Firmware = devInfo.Firmware;
                }
            }
            // These three attributes are written after the base read and the web lookup, so they
            // are the last values set.
            Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Family", "Wireless");
            Meta.UpdateDescAttr("Model", this.Settings.Model);

        }

        /// <summary>
        /// Merges two all-device reads. ALL_FW_VERSION is decoded by the encoder into Name,
        /// Firmware and Status per device. ALL_STATE yields SleepTime, BatteryLevel,
        /// SignalStrength, SuccessRate, NetworkAddress and ParentAddress. Because the key sets do
        /// not overlap, each copied entry is added once, and each device is also tagged with a
        /// fixed Model of ZW-ED. Returns null, without issuing the state read, when the firmware
        /// read produced nothing.
        /// </summary>
        protected override Dictionary<string, Dictionary<string, string>> QueryConnectedDevicesMeta()
        {
            Dictionary<string, Dictionary<string, string>> meta;
            Read(zwSeriesRegisters.ALL_FW_VERSION, out meta);
            if (meta != null && meta.Count > 0)
            {
                Dictionary<string, Dictionary<string, string>> states;
                Read(zwSeriesRegisters.ALL_STATE, out states);
                foreach(string item in meta.Keys)
                {
                    foreach (string key in meta[item].Keys)
                    {
                        states[item].Add(key, meta[item][key]);
                    }
                    states[item].Add("Model", "ZW-ED");
                }

                return states;
            }
            return null;
        }

        /// <summary>
        /// Builds the firmware query from the configured device address and tries plain HTTP first.
        /// Any exception, including an HTTP error status raised by GetResponse, is logged, and the
        /// same query is retried over HTTPS. Returns the response body, or null when both attempts
        /// fail.
        /// </summary>
        public string WebContentRequest()
        {
            string ipAddress = this.Settings.CommParams.DeviceAddress;
            string requestString;

            HttpWebRequest request;
            try
            {
                // The query names the Firmware, PID and RadioFirmware fields that ZWRecDeviceInfo
                // deserializes.
                requestString = string.Format(@"http://{0}/zwrec_req_ad.cgi?target=0&Firmware=&PID=&RadioFirmware=", ipAddress);
                request = WebRequest.Create(requestString) as HttpWebRequest;
                return GetFirmware(request);
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
                requestString = string.Format(@"https://{0}/zwrec_req_ad.cgi?target=0&Firmware=&PID=&RadioFirmware=", ipAddress);
                try
                {
                    request = WebRequest.Create(requestString) as HttpWebRequest;
                    return GetFirmware(request);
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error(ex.Message);
                    return null;
                }
            }
          
        }

        /// <summary>
        /// Sends the request with network credentials and returns the whole gzip-decompressed body
        /// as text. Exceptions are left for WebContentRequest to catch.
        /// </summary>
        protected string GetFirmware(HttpWebRequest request)
        {
            // When the user or the password is missing, a fixed default credential is written back
            // into Settings. Later requests, and anything else reading Settings.Credential, then
            // see it too.
            if (this.Settings.Credential == null || string.IsNullOrEmpty(this.Settings.Credential.Password)
                || string.IsNullOrEmpty(this.Settings.Credential.User))
            {
                Settings.Credential = new DeviceCredential { User = "admin", Password = "00000000" };
            }
            request.Credentials = new NetworkCredential(Settings.Credential.User, Settings.Credential.Password);
            request.AutomaticDecompression = DecompressionMethods.GZip;

            // The response, stream and reader are disposed in reverse order, even when reading
            // throws.
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Records a measurement point for each value position not seen before; existing points
        /// keep their first unit and flags. ConnectedDeviceChannels becomes the number of sources
        /// in this poll, not the number of values.
        /// </summary>
        protected void HandleReadingLocal(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (readings == null)
            {
                return;
            }
            _deviceStates.ConnectedDeviceChannels = readings.Count;
            string deviceID = GetDeviceID();
            
            foreach (string key in readings.Keys)
            {
                for(int j = 0; j < readings[key].Count; j ++)
                {
                    
                    MeasuredValue value = readings[key][j];
                    GetUniformedValue(ref value);
                    // For example, device ID D1, source 32 and the first value give D1.32.0. The
                    // index is positional, so if a source reorders its values, they map to
                    // different points.
                    string measureId = string.Format(@"{0}.{1}.{2}", deviceID, key, j);
                    if (!_measurementPoints.ContainsKey(measureId))
                    {
                        MeasurePointExt newpoint = new MeasurePointExt
                        {
                            Device = deviceID,
                            Source = key,
                            Channel = (j).ToString(),
                            Enabled = true ,
                            AllowTypeUpdate = false ,
                            Unit = readings[key][j].Meta.Units.ToString(),
                            Alarmed = false,
                            AllowSelect = false
                        };
                        // A point starts alarmed only if an alarm definition exists under its
                        // exact measure ID; GetMeasurePoints refreshes this flag later.
                        if (this.Settings.AlarmSettings.AlarmDefs != null &&
                            this.Settings.AlarmSettings.AlarmDefs.ContainsKey(measureId))
                        {
                            newpoint.Alarmed = true;
                        }
                        _measurementPoints.Add(measureId, newpoint);
                    }

                }

            }
        }

        /// <summary>
        /// Recomputes Alarmed for every stored point from the current alarm definitions before
        /// returning, so definitions added or removed since a point was created take effect. The
        /// list is new but holds the same point objects.
        /// </summary>
        public override List<MeasurePointExt> GetMeasurePoints()
        {
            foreach(string key in  _measurementPoints.Keys)
            {
                _measurementPoints[key].Alarmed = false;
                if (this.Settings.AlarmSettings.AlarmDefs != null &&
                    this.Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                {
                    _measurementPoints[key].Alarmed = true;
                }
            }
            return _measurementPoints.Values.ToList();
        }

        /// <summary>
        /// Maps each register number to the command string to send and the reply token index the
        /// encoder's decoders read. Keys at or above zwSeriesContants.ALL_START_ADDRESS are sent
        /// with the ALL suffix. Lower keys target one end point, whose number the encoder formats
        /// as three digits. For example, entry 205 sends EQPGALL, and a decoder using it reads
        /// index 1, the second token of each line.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>
            {
                {100, new RegisterDescripter {Register =100, CmdString = "ERDB",  Offset =  1} }, // remote.transmitter.value.read ZW-Devices
                {0,  new RegisterDescripter {Register = 0, CmdString = "EQNF",  Offset =  1} },// remote.transmitter.value.read  ZW-End-Point
                {103, new RegisterDescripter {Register =103, CmdString = "EQPE",  Offset =  1} }, // remote.transmitter.name.write ZW-End-Point

                {104, new RegisterDescripter {Register = 104, CmdString = "ESPD",  Offset =  0} }, // network.panid.write ZW-Devices

                {105, new RegisterDescripter {Register =105, CmdString = "EQPE",  Offset =  1} }, // remote.transmitter.update_interval.write ZW-End-Point
                {106, new RegisterDescripter {Register =106, CmdString = "EQPE",  Offset =  2} }, // remote.transmitter.battery.read ZW-End-Point
                {107, new RegisterDescripter {Register =107, CmdString = "EQPE",  Offset =  3} }, // remote.transmitter.rssi.read ZW-End-Point
                {110, new RegisterDescripter {Register =110, CmdString = "ERST",  Offset =  0} }, // remote.transmitter.restart ZW-End-Point
                {111, new RegisterDescripter {Register =111, CmdString = "ESTR",  Offset =  0} }, // remote.transmitter.stay_on ZW-Devices
                {112, new RegisterDescripter {Register =112, CmdString = "ESTP",  Offset =  0} }, // remote.transmitter.normal_operation ZW-Devices
                {113, new RegisterDescripter {Register =113, CmdString = "ESNM",  Offset =  0} }, // remote.transmitter.normal_mode ZW-End-Point
                {114, new RegisterDescripter {Register =114, CmdString = "EQPE",  Offset =  0} }, // remote.transmitter.read_all ZW-End-Point

                {213, new RegisterDescripter {Register =114, CmdString = "EQPG",  Offset =  0} }, // remote.transmitter.read_all_generic
           

                {108, new RegisterDescripter {Register =108, CmdString = "EQPE",  Offset =  4} }, // remote.transmitter.sleep_time.read ZW-End-Point
                {109, new RegisterDescripter {Register =109, CmdString = "EQPE",  Offset =  5} }, // remote.transmitter.success_rate ZW-End-Point



                {200, new RegisterDescripter {Register =200, CmdString = "ERDG",  Offset =  0} }, // remote.transmitter.value.read_all  ZW-Devices
                {201, new RegisterDescripter {Register =201, CmdString = "EQNG",  Offset =  3} }, // remote.transmitter.update_interval.read_all ZW-Devices
                {202, new RegisterDescripter {Register =202, CmdString = "EQNG",  Offset =  2} },  // remote.transmitter.battery.read_all ZW-Devices
                {102, new RegisterDescripter {Register = 102, CmdString = "EQNF",  Offset =  2} }, // remote.transmitter.update_interval.read ZW-End-Point
                {203, new RegisterDescripter {Register= 203, CmdString = "EQPG", Offset = 0} }, // remote.transmitter.status.read_all ZW-Devices
                {204, new RegisterDescripter {Register = 204, CmdString = "ESPD", Offset = 0} }, //network.panid.read_all ZW-Devices
                {205, new RegisterDescripter {Register =205, CmdString = "EQPG",  Offset =  1} }, // remote.transmitter.rssi.read_all ZW-Devices
                {206, new RegisterDescripter {Register =206, CmdString = "EQPG",  Offset =  2} }, // remote.transmitter.name.read_all  ZW-Devices
                {207, new RegisterDescripter {Register =207, CmdString = "EQPG",  Offset =  3} }, // remote.transmitter.FwVersion.read_all   ZW-Devices
                {208,  new RegisterDescripter {Register =208, CmdString = "EQPG",  Offset =  4} },// remote.transmitter.device_class.read_all   ZW-Devices
                {209,  new RegisterDescripter {Register =209, CmdString = "EQPG",  Offset =  5} },// remote.transmitter.device_type.read_all   ZW-Devices

                {210, new RegisterDescripter {Register = 210, CmdString = "ERST", Offset = 0} }, // remote.transmitter.restart ZW-device
                {211, new RegisterDescripter {Register  = 211, CmdString = "ESTR",  Offset = 0 } },  // remote.transmitter.stay_on ZW-device
                {212, new RegisterDescripter {Register = 212, CmdString = "ESTP",  Offset = 0} }, // remote.transmitter.normal_operation ZW-device

                
            };

    }



    /// <summary>
    /// JSON shape of the receiver's firmware reply; WebContentRequest asks for exactly these three
    /// fields.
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
        
        public ZWRecDeviceInfo()
        {
        }
    }

}
