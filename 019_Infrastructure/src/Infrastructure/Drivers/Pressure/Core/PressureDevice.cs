/*
 * Drives a pressure or force transducer through the communication proxy, using a line-based ASCII
 * command protocol. The constructor makes sure a default reading register exists, then queries the
 * device's filter, rate, averaging, address, terminator and analog settings into a cached
 * configuration object. ReadDeviceMeta sends ENQ and uses the reply to fill in the serial ID, the
 * firmware and the unit and measurement type of the first pull register, then saves the settings.
 * SetAdditionalDeviceConfig writes a JSON configuration to the device one command at a time and
 * replaces the cache, which GetAdditionalDeviceConfig returns as JSON. When the bus address is
 * above 1, the commands built here start with '#' and the three-digit address, and replies start
 * with '@' and the same digits.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Json;

namespace Peldenor.Pressue
{
    public class PressureDevice : SensingDevice
    {
        /// <summary>
        /// Filled by ReadDeviceMeta from the ENQ reply; only its Firmware is passed on to the
        /// device state and the descriptor.
        /// </summary>
        private PressureMeta _pressureDeviceMeta = new PressureMeta();

        /// <summary>
        /// Cached device settings: loaded from the device by RetriveDeviceConfig during
        /// construction, replaced by SetAdditionalDeviceConfig after a write, and serialized to
        /// JSON by GetAdditionalDeviceConfig.
        /// </summary>
        private PressureSensorConfiguration _pressureDeviceConfig = new PressureSensorConfiguration();


        /// <summary>
        /// Initializes a new instance of the <see cref="PressureDevice"/> class.
        /// </summary>
        public PressureDevice()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureDevice"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="proxy">The proxy.</param>
        /// <param name="meta">The meta.</param>
        public PressureDevice(DeviceSettings settings, CommunicationProxy proxy = null,
            DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            // Makes the request list non-null and non-empty, so ReadDeviceMeta can write to index
            // 0 without checking.
            if (Settings.DevicePullDefs.RegisterRequestList == null)
            {
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
            }

            if (Settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                // Default pull entry for register 0, which Transtable maps to the P command; its
                // unit starts as UNKNOWN and is replaced when ReadDeviceMeta reads the unit from
                // the device.
                Settings.DevicePullDefs.RegisterRequestList.Add(
                    new RegisterDescripter
                    {
                        Register = 0,
                        Unit = "UNKNOWN",
                        Name = "Reading",
                        Type = "System.Single",
                        AllowUnitChange = true
                    });
            }
            Settings.RuntimeParams.IsPressureDevice = true;
            // Reading the configuration can throw, for example when a reply does not parse as an
            // integer; the message is logged, so construction still completes with whatever fields
            // were filled before the failure.
            try
            {
                RetriveDeviceConfig();
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error(ex.Message);
            }

        }

        /// <summary>
        /// Transacts the ASCII command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="rsp">The rsp.</param>
        /// <returns></returns>
        private int TransactASCIICmd(string cmd, out string rsp)
        {
            // Returns -1 when there is no channel or the device sends nothing, and 1 with the
            // decoded reply otherwise; rsp stays empty on failure.
            rsp = string.Empty;
            if (_commProxy == null || _commProxy.CommChannel == null)
            {
                return -1;
            }

            byte[] buffer = ASCIIEncoder.Encode(cmd);
            _commProxy.CommChannel.Send(buffer);
            // Gives the device 20 ms to answer before the single Receive call.
            Thread.Sleep(20);
            byte[] payload = _commProxy.CommChannel.Receive();
            if ((payload != null) && (payload.Length > 0))
            {
                rsp = ASCIIEncoder.Decode(payload);
            }
            else
            {
                return -1;
            }

            return 1;
        }


        /// <summary>
        /// Reads the device meta.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            string addrPrefix = "";
            string addrRspPrefix = "";
            // Nothing is queried while disconnected, so the meta and the register unit keep their
            // previous values.
            if (_commProxy == null || !_commProxy.IsConnected)
            {
                return;
            }

            // Addresses 0 and 1 use no prefix; for address 7 the command becomes "#007ENQ" and
            // each reply line that carries the address starts with "@007".
            if (_commProxy.BusAddress > 1)
            {
                addrPrefix = string.Format("#{0:D3}", _commProxy.BusAddress);
                addrRspPrefix = string.Format("@{0:D3}", _commProxy.BusAddress);
            }


            var cmdStr = addrPrefix+"ENQ\r\n";
            string resp;
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    return;
                }
                // Only the first line has the address prefix removed.
                if (!string.IsNullOrEmpty(addrRspPrefix))
                {
                    _pressureDeviceMeta.SerialID = parts[0].Replace(addrRspPrefix, "");
                }
                else
                {
                    _pressureDeviceMeta.SerialID = parts[0];
                }
                if (parts.Length > 1)
                {
                    _pressureDeviceMeta.Firmware = parts[1];
                }
                if (parts.Length > 2)
                {
                    var advStatusString = parts[2];
                    string[] advStatus = advStatusString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    MeasurementTypes type = MeasurementTypes.UNKNOWN;
                    // The unit is the fourth space-separated token of the status line; with three
                    // or fewer tokens the register unit is left unchanged and nothing is saved.
                    if(advStatus.Length > 3)
                    {
                        string unit = advStatus[3];
                        // Device spellings are mapped to unit names, for example "PSI" becomes
                        // "psi" with type PRESSURE and "KG" becomes "Kg" with type MASS; an
                        // unlisted token is stored as sent, with type UNKNOWN.
                        switch (unit)
                        {
                            case "PA":
                                unit = "Pa";
                                type = MeasurementTypes.PRESSURE;
                                break;
                            case "PSI":
                                unit = "psi";
                                type = MeasurementTypes.PRESSURE;
                                break;
                            case "TORR":
                                unit = "torr";
                                type = MeasurementTypes.PRESSURE;
                                break;
                            case "INHG":
                                unit = "inHg";
                                type = MeasurementTypes.PRESSURE;
                                break;
                            case "LB":
                                unit = "Pound";
                                type = MeasurementTypes.MASS;
                                break;
                            case "KG":
                                unit = "Kg";
                                type = MeasurementTypes.MASS;
                                break;
                            case "TON":
                                unit = "Ton";
                                type = MeasurementTypes.MASS;
                                break;
                        }
                        // Index 0 exists because the constructor adds an entry when the list is
                        // empty; the settings are saved so the unit persists.
                        Settings.DevicePullDefs.RegisterRequestList[0].Unit = unit;
                        var units = MeasurementUtil.GetUnit(unit);
                        Settings.DevicePullDefs.RegisterRequestList[0].MMeta = new MeasurementMeta()
                        {
                            Units = units,
                            Type = type,
                        };
                        Settings.Save();
                    }
                }
                // Firmware is published even when the reply had fewer than two lines, in which
                // case it keeps its previous value.
                _deviceStates.Firmware = _pressureDeviceMeta.Firmware;
                Meta.UpdateDescAttr("Firmware", _deviceStates.Firmware);
                base.ReadDeviceMeta();
            }
        }


        /// <summary>
        /// Gets the available pull table.
        /// </summary>
        /// <returns></returns>
        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            // Offers both protocol entries, register 0 (P) and register 1 (ENQ), as the registers
            // available for polling.
            return Transtable.Values.ToList();
        }
      


        /// <summary>
        /// Maps register numbers to their ASCII command strings; PressureDeviceProtocolEncoder
        /// looks up CmdString here by register number when it builds a request.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>
        {
            {(int)PressureDeviceRegisters.READ_INPUT, new RegisterDescripter
                {
                    Register = (int)PressureDeviceRegisters.READ_INPUT,
                    CmdString = "P",
                    Offset = 0,
                    Name = "Reading",
                    AllowUnitChange = true
                }
            },
            {
                (int)PressureDeviceRegisters.FW_VERSION, new RegisterDescripter
                {
                    Register = (int) PressureDeviceRegisters.FW_VERSION,
                    CmdString = "ENQ",
                    Offset = 0
                }
            }
        };


        /// <summary>
        /// Returns false without sending anything while disconnected; otherwise it returns true
        /// once the commands have been sent, whatever the device replies.
        /// </summary>
        public override bool SetAdditionalDeviceConfig(string config) {
            if (_commProxy == null || !_commProxy.IsConnected)
            {
                return false;
            }

            // Each field of the parsed configuration goes out in its own set command; for example,
            // IIRFilter 4 at address 12 gives "#012IFILTER 4" followed by CR LF.
            PressureSensorConfiguration configInst = JsonUtil.ParseJsonString<PressureSensorConfiguration>(config);
            string addrPrefix = "";
            string addrRspPrefix = "";
            if (_commProxy.BusAddress > 1)
            {
                addrPrefix = string.Format("#{0:D3}", _commProxy.BusAddress);
                addrRspPrefix = string.Format("@{0:D3}", _commProxy.BusAddress);
            }


            var cmdStr = addrPrefix + string.Format("IFILTER {0}\r\n",configInst.IIRFilter);
            string resp;
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(addrRspPrefix))
                {
                    resp = parts[0].Replace(addrRspPrefix, "");
                }

            }


            cmdStr = addrPrefix + string.Format("MFILTER {0}\r\n", configInst.MVGFilter);
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(addrRspPrefix))
                {
                    resp = parts[0].Replace(addrRspPrefix, "");
                }

            }

            cmdStr = addrPrefix + string.Format("RATE {0}\r\n", configInst.TransducerUpdateRate);
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(addrRspPrefix))
                {
                    resp = parts[0].Replace(addrRspPrefix, "");
                }

            }

            cmdStr = addrPrefix + string.Format("AVG {0}\r\n", configInst.AVGPoints);
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(addrRspPrefix))
                {
                    resp = parts[0].Replace(addrRspPrefix, "");
                }

            }

            // An exception from the analog, terminator or address command is discarded, and the
            // cache is still replaced; an exception from the four commands above is not caught
            // here and leaves the cache unchanged.
            try
            {
                // Booleans are sent as 1 or 0.
                cmdStr = addrPrefix + string.Format("ANAEN {0}\r\n", configInst.EnableAnalog ? 1:0);
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(addrRspPrefix))
                    {
                        resp = parts[0].Replace(addrRspPrefix, "");
                    }

                }

                cmdStr = addrPrefix + string.Format("TERM {0}\r\n", configInst.EnableTerminator ? 1 : 0);
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(addrRspPrefix))
                    {
                        resp = parts[0].Replace(addrRspPrefix, "");
                    }

                }

                cmdStr = addrPrefix + string.Format("UADR {0}\r\n", configInst.DeviceID);
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(addrRspPrefix))
                    {
                        resp = parts[0].Replace(addrRspPrefix, "");
                    }

                }
            }catch(Exception) { }
            // The cache is replaced with a copy of the requested values, not with values read back
            // from the device.
            _pressureDeviceConfig = ObjectUtil.Clone<PressureSensorConfiguration>(configInst);
            return true;
        }

        /// <summary>
        /// Gets the additional device configuration.
        /// </summary>
        /// <returns></returns>
        public override string GetAdditionalDeviceConfig()
        {
            // Returns the cached configuration, which stays the one read at construction until
            // SetAdditionalDeviceConfig replaces it.
            return JsonUtil.ToJsonString<PressureSensorConfiguration>(_pressureDeviceConfig);
        }

        private void RetriveDeviceConfig()
        {
            if (_commProxy != null && !_commProxy.IsConnected)
            {
                return;
            }

            string addrPrefix = "";
            string addrRspPrefix = "";
            if (_commProxy.BusAddress > 1)
            {
                addrPrefix = string.Format("#{0:D3}", _commProxy.BusAddress);
                addrRspPrefix = string.Format("@{0:D3}", _commProxy.BusAddress);
            }


            var cmdStr = addrPrefix + "IFILTER\r\n";
            string resp;
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                resp = parts[0].Replace(addrRspPrefix + "I = ", "");
                _pressureDeviceConfig.IIRFilter = int.Parse(resp);
            }


            cmdStr = addrPrefix + "MFILTER\r\n";
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                resp = parts[0].Replace(addrRspPrefix + "M = ", "");
                _pressureDeviceConfig.MVGFilter = int.Parse(resp);
            }

            cmdStr = addrPrefix + "RATE\r\n";
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // This pattern has no trailing space, so "RATE = 10" leaves " 10", which int.Parse
                // accepts because its default style allows surrounding whitespace.
                resp = parts[0].Replace(addrRspPrefix + "RATE =", "");
                _pressureDeviceConfig.TransducerUpdateRate = int.Parse(resp);
            }

            cmdStr = addrPrefix + "AVG\r\n";
            _commProxy.TransactASCIICommand(cmdStr, out resp);

            if (resp != null)
            {
                var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                resp = parts[0].Replace(addrRspPrefix + "AVG = ", "");
                _pressureDeviceConfig.AVGPoints = int.Parse(resp);
            }

            // A failure in the last three queries is swallowed, so the earlier fields keep their
            // parsed values; a failure in the first four reaches the constructor's catch.
            try
            {
                cmdStr = addrPrefix + "UADR\r\n";
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    resp = parts[0].Replace(addrRspPrefix + "UADR = ", "");
                    _pressureDeviceConfig.DeviceID = int.Parse(resp);
                }

                cmdStr = addrPrefix + "TERM\r\n";
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    resp = parts[0].Replace(addrRspPrefix + "TERM = ", "");
                    // Only a reply of 1 enables the terminator; any other integer disables it.
                    _pressureDeviceConfig.EnableTerminator = int.Parse(resp) == 1;
                }

                cmdStr = addrPrefix + "ANAEN\r\n";
                _commProxy.TransactASCIICommand(cmdStr, out resp);

                if (resp != null)
                {
                    var parts = resp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    resp = parts[0].Replace(addrRspPrefix + "ANAEN = ", "");
                    _pressureDeviceConfig.EnableAnalog = int.Parse(resp) == 1;
                }
            }catch(Exception) { }
        }

        /// <summary>
        /// Sets the command encoder.
        /// </summary>
        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
            {
                return;
            }
            // Installs the encoder that turns register numbers into P or ENQ commands and parses
            // their replies, then passes it the configured model.
            _commProxy.SetEncoder(new PressureDeviceProtocolEncoder());
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        /// <summary>
        /// Sets the frame assembler.
        /// </summary>
        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
            {
                return;
            }
            // The assembler receives the same model as the encoder.
            _commProxy.SetAssembler(new FrameAssembler
            {
                Model = Settings.Model,
            });
        }

    }
}
