/*
 * Drives a pressure or weight transducer that uses a line-based ASCII command protocol on a shared
 * bus. A bus address N is sent as a "#NNN" prefix on commands and comes back as "@NNN" on replies.
 * PressureDevice sends its commands through TransactASCIICmd: ENQ reads identity and units, P
 * takes a reading, and other commands read or write the filter, rate, averaging and addressing
 * settings. Those settings are cached in a PressureSensorConfiguration that callers exchange as
 * JSON. PressureDeviceProtocolEncoder builds the same commands from the static Transtable and
 * remembers the last register it encoded, so Decode can parse the matching reply.
 * PressureMetaProvider advertises the single generic descriptor used to locate this class.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.Utils;
using System.Runtime.Serialization;

namespace Peldenor.Pressure
{
    /// <summary>
    /// Register numbers used as keys in Transtable and in RegisterDescripter.Register. Values run 0
    /// through 6 in declaration order, but only READ_INPUT and FW_VERSION have Transtable entries,
    /// so encoding any other value fails on the dictionary lookup.
    /// </summary>
    public enum PressureDeviceRegisters
    {
        READ_INPUT = 0,
        FW_VERSION,
        IIR_FILTER,
        MVG_FILTER,
        AVG,
        RATE,
        SHUNT,
    }

    /// <summary>
    /// Every command needs both a proxy and a live connection; methods return early with null,
    /// false or nothing when either is missing. Readings always use the first entry of
    /// Settings.DevicePullDefs.RegisterRequestList, which the constructor makes sure exists.
    /// </summary>
    public class PressureDevice : SensingDevice
    {
        /// <summary>
        /// Identity parsed from the ENQ reply in ReadDeviceMeta; its Firmware is copied into the
        /// device states and the descriptor.
        /// </summary>
        private PressureMeta _pressureDeviceMeta = new PressureMeta();
        /// <summary>
        /// Cached device settings. RetriveDeviceConfig fills them at construction,
        /// SetAdditionalDeviceConfig replaces them with a copy of each accepted configuration, and
        /// GetAdditionalDeviceConfig returns them as JSON.
        /// </summary>
        private PressureSensorConfiguration _pressureDeviceConfig = new PressureSensorConfiguration();

        public PressureDevice() : base()
        {
        }

        public PressureDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null) : base(settings,proxy,meta)
        {
            // Guarantee a list with at least one entry, because ReadDeviceMeta and GetMeasurements
            // index element 0 directly. A list that already holds entries is left alone, so saved
            // settings keep their unit.
            if (Settings.DevicePullDefs.RegisterRequestList == null) Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
            if (Settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                // The unit starts as UNKNOWN and is replaced once ReadDeviceMeta learns the real
                // unit from the device.
                Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter
                {
                    Register = (int)PressureDeviceRegisters.READ_INPUT,
                    Unit = "UNKNOWN",
                    Name = "Reading",
                    Type = "System.Single",
                    AllowUnitChange = true
                });
            }
            Settings.RuntimeParams.IsPressureDevice = true;

            // The proxy's bus address must be set before RetriveDeviceConfig, because every
            // command prefix is built from it.
            if(_commProxy != null)_commProxy.BusAddress = settings.CommParams.EndPointAddress;

            // Failures while reading configuration, such as a reply without the expected text, are
            // logged by message only. Construction still succeeds, keeping whatever fields were
            // parsed before the failure.
            try
            {
                RetriveDeviceConfig();
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
            }
        }

        /// <summary>
        /// Sends one ASCII command and decodes the reply into rsp. Returns 1 when a non-empty reply
        /// came back and -1 when there is no channel or the reply is null or empty; in both failure
        /// cases rsp stays string.Empty rather than null.
        /// </summary>
        private int TransactASCIICmd(string cmd, out string rsp, int timeout = 100)
        {
            rsp = string.Empty;
            if (_commProxy == null || _commProxy.CommChannel == null) return -1;
            var bytes = ASCIIEncoder.Encode(cmd);
            // The buffer is passed by reference to Transact, which can hand back a different array
            // through that reference; a null or empty array afterwards counts as no reply.
            var rawrsp = new byte[1024];
            _commProxy.CommChannel.Transact(bytes, bytes.Length, ref rawrsp);
            if (rawrsp != null && rawrsp.Length != 0)
                rsp = ASCIIEncoder.Decode(rawrsp);
            else return -1;
            return 1;
        }

        /// <summary>
        /// Device meta data can be retrived via this method.
        /// Here the method "ENQ" will be called to retrive the information.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            string busaddress_write = "";
            string busaddress_read = "";
            if (_commProxy == null || !_commProxy.IsConnected)
                return;

            // Addresses of 1 or more get a three-digit prefix. Address 5 sends "#005ENQ" and
            // expects replies starting with "@005", while lower addresses send bare commands.
            if (_commProxy.BusAddress >= 1)
            {
                busaddress_write = string.Format("#{0:D3}", _commProxy.BusAddress);
                busaddress_read = string.Format("@{0:D3}", _commProxy.BusAddress);
            }


            var cmd = busaddress_write + "ENQ\r\n";
            string rsp;
            int state = TransactASCIICmd(cmd, out rsp);
            // Only a reply with visible text is parsed; otherwise the metadata update, the
            // settings save and the base call are all skipped.
            if (state == 1 && rsp != null && rsp.Trim('\r', '\n').Length > 0)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The reply address marker is removed wherever it appears in the line, not only at
                // its start.
                if (!string.IsNullOrEmpty(busaddress_read)) _pressureDeviceMeta.SerialID = lines[0].Replace(busaddress_read, "");
                else _pressureDeviceMeta.SerialID = lines[0];
                if (lines.Length > 1)
                    _pressureDeviceMeta.Firmware = lines[1];
                if (lines.Length > 2)
                {
                    var args = lines[2].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string _type = MeasurementTypes.Unknown.ToString();
                    // The fourth token of the third line carries the unit. Known device spellings
                    // map to a display unit and a measurement type; for example "PSI" gives unit
                    // "psi" and type Pressure. An unrecognised token is kept as sent, with type
                    // Unknown.
                    if (args.Length > 3)
                    {
                        string _unit = args[3];
                        switch (_unit)
                        {
                            case "PA":
                                _unit = "Pa";
                                _type = MeasurementTypes.Pressure.ToString();
                                break;
                            case "PSI":
                                _unit = "psi";
                                _type = MeasurementTypes.Pressure.ToString();
                                break;
                            case "TORR":
                                _unit = "torr";
                                _type = MeasurementTypes.Pressure.ToString();
                                break;
                            case "INHG":
                                _unit = "inHg";
                                _type = MeasurementTypes.Pressure.ToString();
                                break;
                            case "LB":
                                _unit = "Pound";
                                _type = MeasurementTypes.Weight.ToString();
                                break;
                            case "KG":
                                _unit = "Kg";
                                _type = MeasurementTypes.Weight.ToString();
                                break;
                            case "TON":
                                _unit = "Ton";
                                _type = MeasurementTypes.Weight.ToString();
                                break;
                        }
                        // The learned unit and measurement metadata overwrite the first register
                        // request and the settings are saved, so later readings carry this unit.
                        // When the third line has fewer than four tokens, the register keeps its
                        // earlier unit.
                        Settings.DevicePullDefs.RegisterRequestList[0].Unit = _unit;
                        var _meas_unit = MeasurementUtil.GetUnit(_unit);
                        Settings.DevicePullDefs.RegisterRequestList[0].MMeta = new MeasurementMeta
                        {
                            Units = _meas_unit,
                            Type = _type,
                        };
                        Settings.Save();
                    }                   
                }
                // Firmware is published even when the reply had only one line; it then holds
                // whatever was cached before, which is null on the first read.
                _deviceStates.Firmware = _pressureDeviceMeta.Firmware;
                Meta.UpdateDescAttr("Firmware", _deviceStates.Firmware);
                // The base implementation runs only after a usable ENQ reply.
                base.ReadDeviceMeta();
            }
        }

        /// <summary>
        /// Offers every Transtable entry, the reading and the firmware query, as pullable
        /// registers.
        /// </summary>
        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            return Transtable.Values.ToList();
        }

        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> mvals = new Dictionary<string, List<MeasuredValue>>();
            string busaddress_write = "";
            string busaddress_read = "";
            if (_commProxy == null || !_commProxy.IsConnected)
                return null;

            if (_commProxy.BusAddress >= 1)
            {
                busaddress_write = string.Format("#{0:D3}", _commProxy.BusAddress);
                busaddress_read = string.Format("@{0:D3}", _commProxy.BusAddress);
            }

            // P requests a single reading.
            var cmd = busaddress_write + "P\r\n";
            string rsp;
            // A missing channel or an empty reply yields null rather than an empty dictionary.
            if (TransactASCIICmd(cmd, out rsp) != 1 || rsp == null)
                return null;
            float value;
            // The reply marker is removed only for addresses of 1 or more, matching how the
            // command prefix was added above.
            if (_commProxy.BusAddress >= 1)
            {
                var busaddress = string.Format("@{0:D3}", _commProxy.BusAddress);
                // The whole reply is split on spaces, not on lines, and the first token is the
                // value. At address 5 the reply "@005 14.70 PSI\r\n" gives tokens "14.70" and
                // "PSI\r\n", so the value is 14.70. A reply holding only the number keeps its CR
                // LF on that token, which NumberStyles.Any accepts as trailing white space.
                var args = rsp.Replace(busaddress, "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0) return null;
                // The invariant culture keeps "." as the decimal point whatever the host locale. A
                // token that is not a number makes float.Parse throw, and this method does not
                // catch it.
                float val = float.Parse(args[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                value = ConvertUtil.ConvertType<float>(val);
            }
            else
            {
                var args = rsp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0) return null;
                float val = float.Parse(args[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                value = ConvertUtil.ConvertType<float>(val);
            }
            
            //For pressure device, we only have one request.
            var vals = new List<MeasuredValue>();
            // The value goes through GetUniformedValue with the first register's definition and is
            // stamped with the current UTC time in ticks. The result is keyed by that register's
            // name, "Reading" by default.
            vals.Add(GetUniformedValue(Settings.DevicePullDefs.RegisterRequestList[0], value, DateTime.UtcNow.Ticks));
            mvals.Add(Settings.DevicePullDefs.RegisterRequestList[0].Name, vals);

            return mvals;
        }

        public override bool SetAdditionalDeviceConfig(string config)
        {
            if (_commProxy == null || !_commProxy.IsConnected)
                return false;
            // The JSON must describe a PressureSensorConfiguration; every field is sent to the
            // device, including fields left at their default values.
            var conf = JsonUtil.ParseJsonString<PressureSensorConfiguration>(config);

            string busaddress_write = "";
            string busaddress_read = "";
            // Here the prefix is added only for addresses above 1, so address 1 sends bare
            // commands, unlike ReadDeviceMeta and GetMeasurements.
            if (_commProxy.BusAddress > 1)
            {
                busaddress_write = string.Format("#{0:D3}", _commProxy.BusAddress);
                busaddress_read = string.Format("@{0:D3}", _commProxy.BusAddress);
            }

            // Each setting is written as its command name followed by the value; IIRFilter 4 at
            // address 5 sends "#005IFILTER 4\r\n". The method does not check what the device
            // answers, so the return value does not depend on the replies.
            string cmd = busaddress_write + string.Format("IFILTER {0}\r\n", conf.IIRFilter);
            string rsp;
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(busaddress_read) && lines.Length > 0) rsp = lines[0].Replace(busaddress_read, "");
            }

            cmd = busaddress_write + string.Format("MFILTER {0}\r\n", conf.MVGFilter);
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(busaddress_read) && lines.Length > 0) rsp = lines[0].Replace(busaddress_read, "");
            }

            cmd = busaddress_write + string.Format("RATE {0}\r\n", conf.TransducerUpdateRate);
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(busaddress_read) && lines.Length > 0) rsp = lines[0].Replace(busaddress_read, "");
            }

            cmd = busaddress_write + string.Format("AVG {0}\r\n", conf.AVGPoints);
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(busaddress_read) && lines.Length > 0) rsp = lines[0].Replace(busaddress_read, "");
            }

            // Exceptions from the analog, terminator and address commands are caught and dropped.
            // The first four settings stay sent and the method still returns true.
            try
            {
                cmd = busaddress_write + string.Format("ANAEN {0}\r\n", conf.EnableAnalog ? 1 : 0);
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(busaddress_read)) rsp = lines[0].Replace(busaddress_read, "");
                }

                cmd = busaddress_write + string.Format("TERM {0}\r\n", conf.EnableTerminator ? 1 : 0);
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(busaddress_read)) rsp = lines[0].Replace(busaddress_read, "");
                }

                // UADR is sent last, after every other setting has been written at the current
                // address.
                cmd = busaddress_write + string.Format("UADR {0}\r\n", conf.DeviceID);
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(busaddress_read)) rsp = lines[0].Replace(busaddress_read, "");
                }
            }
            catch { }

            // The cached copy holds the requested values, not values read back from the device.
            _pressureDeviceConfig = ObjectUtil.Clone<PressureSensorConfiguration>(conf);
            return true;
        }

        /// <summary>
        /// Reports the cached settings without querying the device.
        /// </summary>
        public override string GetAdditionalDeviceConfig()
        {
            return JsonUtil.ToJsonString(_pressureDeviceConfig);
        }

        private void RetriveDeviceConfig()
        {
            if (_commProxy == null || !_commProxy.IsConnected)
                return;
            string busaddress_write = "";
            string busaddress_read = "";
            if (_commProxy.BusAddress > 1)
            {
                busaddress_write = string.Format("#{0:D3}", _commProxy.BusAddress);
                busaddress_read = string.Format("@{0:D3}", _commProxy.BusAddress);
            }

            // Each setting is read by sending its command name alone. The echo text is stripped
            // from the reply's first line and the rest is parsed as an integer; at address 5 the
            // reply "@005I = 3" leaves "3", so IIRFilter becomes 3.
            string cmd = busaddress_write + "IFILTER\r\n";
            string rsp;
            TransactASCIICmd(cmd, out rsp);
            // An empty reply still passes this check, because TransactASCIICmd leaves rsp as
            // string.Empty; the line array is then empty and lines[0] throws. The first four
            // queries sit outside the try block, so that exception ends the method and reaches the
            // constructor's handler.
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                rsp = lines[0].Replace(busaddress_read + "I = ", "");
                _pressureDeviceConfig.IIRFilter = int.Parse(rsp);
            }

            cmd = busaddress_write + "MFILTER\r\n";
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                rsp = lines[0].Replace(busaddress_read + "M = ", "");
                _pressureDeviceConfig.MVGFilter = int.Parse(rsp);
            }

            cmd = busaddress_write + "RATE\r\n";
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // This pattern has no space after "=", so the remaining text starts with a space.
                // int.Parse accepts leading white space, so " 10" still reads as 10.
                rsp = lines[0].Replace(busaddress_read + "RATE =", "");
                _pressureDeviceConfig.TransducerUpdateRate = int.Parse(rsp);
            }

            cmd = busaddress_write + "AVG\r\n";
            TransactASCIICmd(cmd, out rsp);
            if (rsp != null)
            {
                var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                rsp = lines[0].Replace(busaddress_read + "AVG = ", "");
                _pressureDeviceConfig.AVGPoints = int.Parse(rsp);
            }

            // Failures in the last three queries are ignored, leaving those fields at their
            // previous values.
            try
            {
                cmd = busaddress_write + "UADR\r\n";
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    rsp = lines[0].Replace(busaddress_read + "UADR = ", "");
                    _pressureDeviceConfig.DeviceID = int.Parse(rsp);
                }

                cmd = busaddress_write + "TERM\r\n";
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    rsp = lines[0].Replace(busaddress_read + "TERM = ", "");
                    // Only a reported 1 turns the terminator on; any other integer turns it off,
                    // and the same rule applies to the analog flag.
                    _pressureDeviceConfig.EnableTerminator = int.Parse(rsp) == 1 ? true : false;
                }

                cmd = busaddress_write + "ANAEN\r\n";
                TransactASCIICmd(cmd, out rsp);
                if (rsp != null)
                {
                    var lines = rsp.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    rsp = lines[0].Replace(busaddress_read + "ANAEN = ", "");
                    _pressureDeviceConfig.EnableAnalog = int.Parse(rsp) == 1 ? true : false;
                }
            }
            catch { }            
        }

        /// <summary>
        /// Installs the protocol encoder and passes it the model from settings; without a proxy
        /// nothing happens.
        /// </summary>
        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetEncoder(new PressureDeviceProtocolEncoder());
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        /// <summary>
        /// Installs a frame assembler tagged with the same model.
        /// </summary>
        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetAssembler(new FrameAssembler { Model = Settings.Model });
        }

        /// <summary>
        /// Static map from register number to the command sent for it: P for a reading and ENQ for
        /// identity. The encoder looks up commands here, so a register missing from this table
        /// cannot be encoded.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>
                                                                        {
                                                                            {
                                                                                (int)PressureDeviceRegisters.READ_INPUT,
                                                                                new RegisterDescripter
                                                                                {
                                                                                    Register = (int)PressureDeviceRegisters.READ_INPUT,
                                                                                    CmdString = "P",
                                                                                    Offset = 0,
                                                                                    Name = "Reading",
                                                                                    AllowUnitChange = true
                                                                                }
                                                                            },
                                                                            {
                                                                                (int)PressureDeviceRegisters.FW_VERSION,
                                                                                new RegisterDescripter
                                                                                {
                                                                                    Register = (int)PressureDeviceRegisters.FW_VERSION,
                                                                                    CmdString = "ENQ",
                                                                                    Name = "Firmware",
                                                                                    Offset = 0,
                                                                                }
                                                                            },
                                                                        };
    }
    
    /// <summary>
    /// Identity fields parsed from an ENQ reply, marked for data-contract serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PressureMeta
    {
        [DataMember]
        public string SerialID { get; set; }
        [DataMember]
        public string Firmware { get; set; }

        [DataMember]
        public MeasurementUnits Units { get; set; }
    }
    
    /// <summary>
    /// Settings exchanged as JSON by SetAdditionalDeviceConfig and GetAdditionalDeviceConfig and
    /// read from the device by RetriveDeviceConfig. EnableAnalog and EnableTerminator travel to the
    /// device as 1 or 0.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PressureSensorConfiguration
    {
        [DataMember]
        public int TransducerUpdateRate { get; set; }
        [DataMember]
        public int AVGPoints { get; set; }
        [DataMember]
        public int IIRFilter { get; set; }
        [DataMember]
        public int MVGFilter { get; set; }
        [DataMember]
        public bool EnableAnalog { get; set; }
        [DataMember]
        public int DeviceID { get; set; }
        [DataMember]
        public bool EnableTerminator { get; set; }
    }

    public class PressureMetaProvider : DeviceMetaProvider
    {
        private static DeviceMetaProvider _instance;

        /// <summary>
        /// The provider is created on first access, and the same instance is returned afterwards.
        /// </summary>
        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null) _instance = new PressureMetaProvider();
                return _instance;
            }
        }

        /// <summary>
        /// It should return the model of the device
        /// </summary>
        /// <returns>Model of the device</returns>
        public override string GetDeviceModel()
        {
            return "General";
        }

        /// <summary>
        /// It should return the supported list of devices.
        /// </summary>
        /// <returns></returns>
        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            // The single descriptor lists one register that matches the default the PressureDevice
            // constructor inserts: READ_INPUT read with P as a float, enabled, with unit UNKNOWN
            // until the device reports one.
            var confdesc = new DeviceDescripter
            {
                Family = "pressure",
                Model = "generic",
                // Make sure the following Type String is same as which is defined in PressureDevice class.
                Type = "Peldenor.Pressure.PressureDevice",
                AssemblyName = "Peldenor.Pressure",
                OPCNodeType = "Peldenor.Infrastructure.Core.PeldenorOPC.SensingEndDeviceState",
                OPCAssemblyName = "Peldenor.Infrastructure.Core",
                CommType = "RS485",
                RegisterDescripters = new List<RegisterDescripter> { new RegisterDescripter { Register = (int)PressureDeviceRegisters.READ_INPUT, CmdString = "P", Name = "Reading", Unit = "UNKNOWN", Type = "System.Single", ValueType = "float", Enabled = true, AllowUnitChange = true } }
            };

            return new List<DeviceDescripter> { confdesc };
        }
    }

    public class PressureDeviceProtocolEncoder : ProtocolEncoder
    {
        /// <summary>
        /// Register of the last command encoded. Decode relies on it to choose the parse rule, so
        /// each Encode must come before the Decode of its reply.
        /// </summary>
        private PressureDeviceRegisters _register;
        public PressureDeviceProtocolEncoder()
        {
            _protocol = ProtocolType.Pressure;
        }

        /// <summary>
        /// Builds the ASCII command from the Transtable entry, with a "#NNN" prefix only above
        /// address 1; register 0 at address 12 gives "#012P\r\n".
        /// </summary>
        private byte[] Encode(int register)
        {
            string cmd = string.Empty;
            if (BusAddress > 1)
                cmd = string.Format("#{0:D3}{1}\r\n", BusAddress,(PressureDevice.Transtable[register].CmdString));
            else
                cmd = string.Format("{0}\r\n", (PressureDevice.Transtable[register].CmdString));

            _register = (PressureDeviceRegisters)register;
            return Encoding.ASCII.GetBytes(cmd);
        }

        /// <summary>
        /// Only the register decides the command bytes.
        /// </summary>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            return Encode(register);
        }

        /// <summary>
        /// Returns -2 when the reply has no non-empty line and 0 otherwise. A register with no case
        /// below also returns 0 and leaves output untouched.
        /// </summary>
        public override int Decode<T>(byte[] data, ref T output)
        {
            string[] lines = Encoding.ASCII.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return -2;

            switch (_register)
            {
                case PressureDeviceRegisters.READ_INPUT:
                    {
                        // Reading replies are parsed as in GetMeasurements, but from the first
                        // line only and with the marker removed only above address 1. An empty
                        // token list makes args[0] throw.
                        if (BusAddress > 1)
                        {
                            var busaddress = string.Format("@{0:D3}", BusAddress);
                            var args = lines[0].Replace(busaddress, "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            float val = float.Parse(args[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                            output = ConvertUtil.ConvertType<T>(val);
                        }
                        else
                        {
                            var args = lines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            float val = float.Parse(args[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                            output = ConvertUtil.ConvertType<T>(val);
                        }
                        break;
                    }
                // The first line of the firmware reply is returned as-is; the split above has
                // already dropped the CR and LF characters.
                case PressureDeviceRegisters.FW_VERSION:
                    //Remove the Line feed character
                    output = ConvertUtil.ConvertType<T>((object)lines[0]);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Accepts every packet; no framing or content check is made here.
        /// </summary>
        public override bool IsValidPacket(byte[] data)
        {
            return true;
        }
    }
}
