/*
 * Provides a sensing device for a DAQ unit reached through an OmDaq2401Proxy, along with the
 * register enum and the command table that the text command encoder uses. The constructor captures
 * the proxy and makes sure a request list exists. Connect opens the proxy's Daq2401 object and
 * then runs InitDevice. Each poll goes through GetMeasurements, which turns the configured
 * register requests into scan channels, scans them in one EasyScan call and maps the results back
 * to the requests by index. GetAvailablePullTable supplies the sixteen channel names that
 * GetMeasurements later parses into channel numbers.
 */
using System;
using System.Collections.Generic;
using Peldenor.Daq;
using Peldenor.Sensor;

namespace Peldenor.OMDaq2401
{
    /// <summary>
    /// Members take ints from 0 in declaration order, and Transtable keys and encoder lookups use
    /// those ints. Members without a Transtable entry, such as STOP_DATA_LOGGING, SET_CHENNEL_MODE,
    /// ENABLE_CALIBRATION and CJ_DEFAULT, make a Transtable lookup in Encode throw
    /// KeyNotFoundException.
    /// </summary>
    public enum OMDaqRegisters : int { 
        START_DATA_LOGGING,
        STOP_DATA_LOGGING,
        HALT_DATA_LOGGING,
        TEST_DEVICE,
        SET_CHANNEL_ONOFF,
	    SET_CHENNEL_TYPE,
        SET_CHENNEL_SINGLE_END,
        SET_CHENNEL_DIFFERENTIAL,
        SET_CHENNEL_MODE,
        SET_CHANNEL_RANGE,
        SET_CHANNEL_UNIT,
        SET_CHANNEL_RATE,
        SET_CHANNEL_OFFSET,
        SET_CHANNEL_SCALE,
        SET_CHANNEL_LOGGING_TIME,
        SET_CHANNEL_LOGGING_FREQ,
        SET_CHANNEL_TRIGGER,
        GET_SERIEAL_NUMBER,
        GET_FIRMWARE_VERSION,
        GET_DEVICE_MODEL_NUM,
        GET_CHANNEL_SETTINGS,
        GET_CJ_COMPENSATION,
        GET_CJ_OFFSET,
        GET_CURRENT_SENSE,
        ENABLE_CALIBRATION,
        SET_CHANNEL_LOW_CAL_POINT,
        SET_CHANNEL_HIGH_CAL_POINT,
        SET_CJ_N_OFFSET,
        CJ_DEFAULT,
        READ_CHANNEL};

    public class OMDaqDevice : SensingDevice
    {
        /// <summary>
        /// Holds the base Proxy cast once in the constructor. It is null when that proxy is not an
        /// OmDaq2401Proxy, and Connect and Disconnect require it to be set.
        /// </summary>
        private OmDaq2401Proxy _daqProxy;
        /// <summary>
        /// Is true for the duration of GetMeasurements, so an overlapping call returns an empty
        /// dictionary instead of starting a second scan.
        /// </summary>
        private bool _isReading;

        #region constructors

        public OMDaqDevice()
            : base()
        {
        }

        public OMDaqDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            // The as-cast yields null for any other proxy type rather than throwing.
            _daqProxy = Proxy as OmDaq2401Proxy;

            // GetMeasurements iterates this list, so it must not be null; settings that carry none
            // get an empty list here.
            if (Settings.DevicePullDefs.RegisterRequestList == null)
            {
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
            }
        }

        #endregion

        #region API override
        /// <summary>
        /// An injected proxy takes precedence. Otherwise a new OmDaq2401Proxy is built from
        /// settings.CommParams, and its constructor already calls Daq2401.Connect.
        /// </summary>
        public override void InitProxy(DeviceSettings settings, CommunicationProxy proxy = null)
        {
            if (proxy != null)
            {
                _commProxy = proxy;
            }
            else
            {
                _commProxy = new OmDaq2401Proxy(settings.CommParams);
            }

            //command and response encoder decoder should be initialized together because the comm protocol are always bound together.
            _commProxy?.Encoder?.SetModel(settings.Model);  //use overload model protocol
        }

        /// <summary>
        /// Firmware is always reported as "N/A"; nothing is queried from the unit.
        /// </summary>
        public override void ReadDeviceMeta()
        {  
            try
            {
                string firmware = "N/A";
                _deviceStates.Firmware = firmware;
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
            }
        }

        /// <summary>
        /// Returns false without running InitDevice when the DAQ layer reports an error, so
        /// InitDevice runs only after a successful connect.
        /// </summary>
        public override bool Connect()
        {
            // The unit is reached through the DAQ layer, not a serial port.
            if (_daqProxy.Daq2401.Connect().IsError)
                return false;
            InitDevice();
            return true;
        }

        /// <summary>
        /// Disconnects only a Daq2401 that exists and reports being connected, and returns true in
        /// every case.
        /// </summary>
        public override bool Disconnect()
        {
            if (_daqProxy.Daq2401 != null && _daqProxy.Daq2401.IsConnected)
            {
                _daqProxy.Daq2401.Disconnect();
            }
            return true;
        }
        #endregion


        #region implmentation
        /// <summary>
        /// Builds one Channel per request in list order, scans them together, then pairs values[i]
        /// with requests[i], so the result relies on EasyScan returning values in channel order.
        /// Each request name maps to a one-element list.
        /// </summary>
        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> baseSensorValues = new Dictionary<string, List<MeasuredValue>>();

            if (_isReading)
            {
                return baseSensorValues;
            }

            _isReading = true;

            try
            {
                List<RegisterDescripter> requests = Settings.DevicePullDefs.RegisterRequestList;
                // Is only a placeholder; EasyScan replaces it through its out parameter.
                double[] values = new double[requests.Count];
                List<Channel> channels = new List<Channel>();

                for (int i = 0; i < requests.Count; i++)
                {
                    RegisterDescripter request = requests[i];
                    // Starts from default values; only the mode and, for temperature units, the
                    // input range are overridden.
                    ChannelConfiguration config = default(ChannelConfiguration);

                    string unit = request.Unit.ToLower();
                    // Matching is by substring on the lower-cased unit, so "Degrees Celsius" also
                    // selects the thermocouple range, while any other unit keeps the default
                    // range. A null Unit throws here and ends the poll through the catch below.
                    if (unit.Contains("celsius") || unit.Contains("fahrenheit") || unit.Contains("kelvin"))
                    {
                        config.InputRange = InputRange.ThermocoupleK;
                    }

                    config.ChannelMode = ChannelMode.Differential;

                    // Strips the seven-character "Channel" prefix and adds one, so "Channel03"
                    // becomes 3 + 1 = 4. A name without a numeric suffix makes int.Parse throw,
                    // which ends the whole poll early.
                    Channel channel = new Channel(int.Parse(request.Name.Remove(0, 7)) + 1, config);
                    channels.Add(channel);
                }

                // A single scan call covers all channels of this poll.
                _daqProxy.Daq2401.EasyScan(channels, 1, 100d, out values);

                for (int i = 0; i < requests.Count; i++)
                {
                    RegisterDescripter request = requests[i];
                    List<MeasuredValue> measuredValues = new List<MeasuredValue>();

                    // Each value gets its own UTC tick timestamp and copies type and units from
                    // the request's MMeta.
                    MeasuredValue measuredValue = new MeasuredValue {
                        Value = (float)values[i],
                        Timestamp = DateTime.UtcNow.Ticks,
                        Meta = new MeasurementMeta {
                            Type = request.MMeta.Type,
                            Units = request.MMeta.Units
                        }
                    };

                    // Receives the value by ref, so any adjustment it makes is what gets stored.
                    GetUniformedValue(ref measuredValue);
                    measuredValues.Add(measuredValue);
                    // A duplicate request name makes Add throw, and the catch then returns only
                    // the entries added before it.
                    baseSensorValues.Add(request.Name, measuredValues);
                }

                // Is updated only when both loops finish without an exception.
                _deviceStates.ConnectedDeviceChannels = baseSensorValues.Count;
            }
            catch (Exception)
            {
            }

            // Is reached after success or after any caught exception, so the guard is cleared for
            // the next poll.
            _isReading = false;

            return baseSensorValues;
        }

        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            List<RegisterDescripter> _defaultLogList = new List<RegisterDescripter>();

            // Creates sixteen entries named Channel00 to Channel15. GetMeasurements parses the
            // two-digit suffix, so these names map to scan channels 1 to 16.
            for (int i = 0; i < 16; i++)
            {
                _defaultLogList.Add(new RegisterDescripter {
                    Name = "Channel" + i.ToString("00"),
                    Type = "System.Single",
                    ValueType = "float",
                    Enabled = true,
                    AllowUnitChange = true
                });
            }

            return _defaultLogList;
        }

        /// <summary>
        /// No encoder is assigned here; InitProxy only configures whatever Encoder the proxy
        /// already has.
        /// </summary>
        public override void SetCommandEncoder()
        {
        }

        public override void SetFrameAssembler()
        {
        }

        #endregion 

        #region static members
        private static int _counter = 0;

        /// <summary>
        /// Maps an OMDaqRegisters value to the command string that OMDaqCommandEncoder.Encode
        /// sends. Every entry has Offset 0, and the offset written on the wire comes from Encode's
        /// own argument.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>() {
            {(int)OMDaqRegisters.START_DATA_LOGGING, new RegisterDescripter(){Register=(int)OMDaqRegisters.START_DATA_LOGGING,CmdString="EST",Offset=0}},
            {(int)OMDaqRegisters.HALT_DATA_LOGGING, new RegisterDescripter(){Register=(int)OMDaqRegisters.HALT_DATA_LOGGING,CmdString="ESP",Offset=0}},
            {(int)OMDaqRegisters.TEST_DEVICE, new RegisterDescripter(){Register=(int)OMDaqRegisters.TEST_DEVICE,CmdString="ETD",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_ONOFF, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_ONOFF,CmdString="CCH",Offset=0}},
            {(int)OMDaqRegisters.SET_CHENNEL_TYPE, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHENNEL_TYPE,CmdString="CTY",Offset=0}},
            {(int)OMDaqRegisters.SET_CHENNEL_SINGLE_END, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHENNEL_SINGLE_END,CmdString="CSE",Offset=0}},
            {(int)OMDaqRegisters.SET_CHENNEL_DIFFERENTIAL, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHENNEL_DIFFERENTIAL,CmdString="CDI",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_RANGE, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_RANGE,CmdString="CRG",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_UNIT, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_UNIT,CmdString="CEU",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_RATE, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_RATE,CmdString="CSR",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_OFFSET, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_OFFSET,CmdString="COF",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_SCALE, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_SCALE,CmdString="CSC",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_LOGGING_TIME, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_LOGGING_TIME,CmdString="CTM",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_LOGGING_FREQ, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_LOGGING_FREQ,CmdString="CFQ",Offset=0}},
            {(int)OMDaqRegisters.SET_CHANNEL_TRIGGER, new RegisterDescripter(){Register=(int)OMDaqRegisters.SET_CHANNEL_TRIGGER,CmdString="CTR",Offset=0}},
            {(int)OMDaqRegisters.GET_SERIEAL_NUMBER, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_SERIEAL_NUMBER,CmdString="GSE",Offset=0}},
            {(int)OMDaqRegisters.GET_FIRMWARE_VERSION, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_FIRMWARE_VERSION,CmdString="GVR",Offset=0}},
            {(int)OMDaqRegisters.GET_DEVICE_MODEL_NUM, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_DEVICE_MODEL_NUM,CmdString="GMD",Offset=0}},
            {(int)OMDaqRegisters.GET_CHANNEL_SETTINGS, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_CHANNEL_SETTINGS,CmdString="GGT",Offset=0}},
            {(int)OMDaqRegisters.GET_CJ_COMPENSATION, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_CJ_COMPENSATION,CmdString="GCJ",Offset=0}},
            {(int)OMDaqRegisters.GET_CJ_OFFSET, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_CJ_OFFSET,CmdString="GCO",Offset=0}},
            {(int)OMDaqRegisters.GET_CURRENT_SENSE, new RegisterDescripter(){Register=(int)OMDaqRegisters.GET_CURRENT_SENSE,CmdString="GCS",Offset=0}},
            {(int)OMDaqRegisters.READ_CHANNEL, new RegisterDescripter(){Register=(int)OMDaqRegisters.READ_CHANNEL,CmdString="A",Offset=0}},
        };

        #endregion
    }
}
