/*
 * Drives a USB data-acquisition unit through the Daq2401 object held by an OmDaq2401Proxy,
 * scanning the channels listed in the settings' register request list. GetAvailablePullTable
 * offers sixteen analog channels named Channel00 to Channel15. GetMeasurements parses the channel
 * number back out of those names, configures each channel, runs one EasyScan over all of them and
 * pairs the returned values with the request entries by index. The static Transtable supplies
 * command strings to OMDaqCommandEncoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Daq.Daq2401;
using Peldenor.Daq;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;


namespace Peldenor.Sensor
{
    public class OMDaqDevice : SensingDevice
    {

        private OmDaq2401Proxy _daqProxy;
        /// <summary>
        /// Guard flag that makes an overlapping GetMeasurements call return an empty result instead
        /// of starting a second scan.
        /// </summary>
        private bool _isReading = false;
        /// <summary>
        /// Maps register numbers to the command strings OMDaqCommandEncoder sends; numbers absent
        /// from this table, such as 1 or 8, throw when encoded.
        /// </summary>
        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>()
        {
            {0, new RegisterDescripter(){Register = 0, CmdString = "EST", Offset=0} },
            {2, new RegisterDescripter(){Register = 2, CmdString = "ESP", Offset=0} },
            {3, new RegisterDescripter(){Register = 3, CmdString = "ETD", Offset=0} },
            {4, new RegisterDescripter(){Register = 4, CmdString = "CCH", Offset=0} },
            {5, new RegisterDescripter(){Register = 5, CmdString = "CTY", Offset=0} },
            {6, new RegisterDescripter(){Register = 6, CmdString = "CSE", Offset=0} },
            {7, new RegisterDescripter(){Register = 7, CmdString = "CDI", Offset=0} },
            {9, new RegisterDescripter(){Register = 9, CmdString = "CRG", Offset=0} },
            {10, new RegisterDescripter(){Register = 10, CmdString = "CEU", Offset=0} },
            {11, new RegisterDescripter(){Register = 11, CmdString = "CSR", Offset=0} },
            {12, new RegisterDescripter(){Register = 12, CmdString = "COF", Offset=0} },
            {13, new RegisterDescripter(){Register = 13, CmdString = "CSC", Offset=0} },
            {14, new RegisterDescripter(){Register = 14, CmdString = "CTM", Offset=0} },
            {15, new RegisterDescripter(){Register = 15, CmdString = "CFQ", Offset=0} },
            {16, new RegisterDescripter(){Register = 16, CmdString = "CTR", Offset=0} },
            {17, new RegisterDescripter(){Register = 17, CmdString = "GSE", Offset=0} },
            {18, new RegisterDescripter(){Register = 18, CmdString = "GVR", Offset=0} },
            {19, new RegisterDescripter(){Register = 19, CmdString = "GMD", Offset=0} },
            {20, new RegisterDescripter(){Register = 20, CmdString = "GGT", Offset=0} },
            {21, new RegisterDescripter(){Register = 21, CmdString = "GCJ", Offset=0} },
            {22, new RegisterDescripter(){Register = 22, CmdString = "GCO", Offset=0} },
            {23, new RegisterDescripter(){Register = 23, CmdString = "GCS", Offset=0} },
            {29, new RegisterDescripter(){Register = 29, CmdString = "A", Offset=0} },
        };
        public OMDaqDevice()
            : base()
        {
            Meta.DescriptiveAttr["Family"] = "Daq";
            Meta.DescriptiveAttr["Model"] = "OM_DAQ_USB";
        }

        public OMDaqDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            Meta.DescriptiveAttr["Family"] = "Daq";
            Meta.DescriptiveAttr["Model"] = "OM_DAQ_USB";

            // Null when the supplied proxy is not an OmDaq2401Proxy; Disconnect and
            // GetMeasurements reach the hardware only through this field.
            _daqProxy = Proxy as OmDaq2401Proxy;
            // Lets GetMeasurements read Count on the request list even when the settings loaded
            // none.
            if (Settings.DevicePullDefs.RegisterRequestList == null)
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
        }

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

        public override bool Disconnect()
        {
            // Only a device object that exists and reports itself connected is disconnected; the
            // result is true either way.
            if (_daqProxy.Daq2401 != null && _daqProxy.Daq2401.IsConnected)
                _daqProxy.Daq2401.Disconnect();
            return true;
        }

        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> measurements = new Dictionary<string,List<MeasuredValue>>();

            // The flag is cleared after the try/catch, so one failed scan does not block later
            // calls.
            if (_isReading)
                return measurements;
            _isReading = true;

            try
            {
                // Sized to the request list; EasyScan replaces the array through its out
                // parameter.
                double[] values = new double[Settings.DevicePullDefs.RegisterRequestList.Count];
                List<Channel> channels_to_read = new List<Channel>();
                for (int i = 0; i < Settings.DevicePullDefs.RegisterRequestList.Count; i++)
                {
                    RegisterDescripter rd = Settings.DevicePullDefs.RegisterRequestList[i];
                    ChannelConfiguration config ;
                    config = new ChannelConfiguration();
                    // A unit whose lower-cased text contains the name of Celsius, Fahrenheit or
                    // Kelvin selects the thermocouple input range; other units keep the default
                    // range of ChannelConfiguration.
                    if (rd.Unit.ToLower().Contains(MeasurementUnits.Celsius.ToString().ToLower()) ||
                        rd.Unit.ToLower().Contains(MeasurementUnits.Fahrenheit.ToString().ToLower()) ||
                        rd.Unit.ToLower().Contains(MeasurementUnits.Kelvin.ToString().ToLower())
                        )
                    {
                        config.InputRange = InputRange.PN5V_TC;
                    }
                    config.ChannelMode = ChannelMode.CM_1X_CM;

                    // Removing the seven-character "Channel" prefix and adding one turns
                    // "Channel03" into hardware channel 4; a name with no number after the prefix
                    // throws and ends the whole scan.
                    Channel channel = new Channel(int.Parse(rd.Name.Remove(0, 7)) + 1, config);
                    channels_to_read.Add(channel);
                }

                // One scan covers all channels; values[i] belongs to request entry i because both
                // lists were built in the same order.
                _daqProxy.Daq2401.EasyScan(channels_to_read, 1, 100, out values);

                for (int i = 0; i < Settings.DevicePullDefs.RegisterRequestList.Count; i++)
                {
                    RegisterDescripter rd = Settings.DevicePullDefs.RegisterRequestList[i];
                    List<MeasuredValue> readings = new List<MeasuredValue>();
                    // Each reading gets its own UtcNow tick timestamp and copies type and units
                    // from the request entry's MMeta before GetUniformedValue normalises it.
                    MeasuredValue measuredValue = new MeasuredValue()
                    {
                        Value = (float)values[i],
                        Timestamp = DateTime.UtcNow.Ticks,
                        Meta = new MeasurementMeta() { Type = rd.MMeta.Type, Units = rd.MMeta.Units }
                    };

                    GetUniformedValue(ref measuredValue);
                    readings.Add(measuredValue);

                    // Add throws on a duplicate name; that exception, like any other, is swallowed
                    // below, and the entries added so far are returned.
                    measurements.Add(rd.Name, readings);
                }
                _deviceStates.ConnectedDeviceChannels = measurements.Count;

            }
            catch (Exception e)
            {
            }
            _isReading = false;
            return measurements;
        }


        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            List<RegisterDescripter> descs = new List<RegisterDescripter>();

            // Names are zero-based with two digits, Channel00 to Channel15, which is the format
            // the channel-number parsing in GetMeasurements relies on.
            for (int i = 0; i < 16; i++)
            {
                descs.Add(new RegisterDescripter()
                {
                    Name = "Channel" + i.ToString("00"),
                    Type = typeof(Single).ToString(),
                    AllowUnitChange = true
                });
            }

            return descs;
        }
    }
}
