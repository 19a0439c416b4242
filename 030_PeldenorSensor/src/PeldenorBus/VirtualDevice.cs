/*
 * Simulates a sensing device that never talks to hardware. Its constructors fill in settings,
 * descriptive metadata and a communication proxy whose channel is flagged connected. Each
 * GetMeasurements call produces one random temperature, humidity and pressure reading, passes each
 * through GetUniformedValue, and records the channel count and read time in the shared
 * _deviceStates. GetAvailableRegisters returns a fixed list of 16 generic channels, and
 * GetDeviceState always reports the status as Running.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor
{
    public class VirtualDevice : SensingDevice
    {
        static int _counter;
        /// <summary>
        /// Guards GetMeasurements against overlapping calls. A call made while a read is in
        /// progress gets an empty dictionary.
        /// </summary>
        private bool _isReading = false;
        /// <summary>
        /// The seed is fixed at 20, so every instance produces the same sequence of readings in the
        /// same order.
        /// </summary>
        private Random ram = new Random(20);

        /// <summary>
        /// Unlike the id overload, this constructor leaves the id, name, family and model in
        /// _deviceStates unset.
        /// </summary>
        public VirtualDevice():base()
        {
            Meta.DescriptiveAttr["Family"] = "iServer";
            Meta.DescriptiveAttr["Model"]  = "EIT";
            Settings = new DeviceSettings();
            Settings.CommParams = new TCPCommParams();
            Settings.CommParams.DeviceAddress = string.Format("203.0.113.1");
            Settings.AlarmSettings = new DeviceAlarmSetting();
            Settings.RuntimeParams = new DeviceRuntimeParams();
            Settings.RuntimeParams.PullInterval = 5;
            Settings.DisconnectAfterRead = false;
            Settings.DeviceName = Settings.GetDeviceID();
            Proxy = new CommunicationProxy();
            Proxy.CommChannel = new CommunicationChannel();
            // The channel is flagged connected without any connection being opened.
            Proxy.CommChannel.IsConnected = true;
        }

        public VirtualDevice(int id) : base()
        {
            Meta.DescriptiveAttr["Family"] = "iServer";
            Meta.DescriptiveAttr["Model"] = "EIT";
            Settings = new DeviceSettings();
            Settings.CommParams = new TCPCommParams();
            // The id becomes the last part of the device address, so different ids give different
            // addresses.
            Settings.CommParams.DeviceAddress = string.Format("203.0.113.{0}", id);
            Settings.AlarmSettings = new DeviceAlarmSetting();
            Settings.RuntimeParams = new DeviceRuntimeParams();
            Settings.RuntimeParams.PullInterval = 5;
            Settings.DisconnectAfterRead = false;
            Settings.DeviceName = Settings.GetDeviceID();

            // This overload also fills _deviceStates, so GetDeviceState reports an id, name,
            // family and model.
            _deviceStates.DeviceID = Settings.GetDeviceID();
            _deviceStates.DeviceName = Settings.GetDeviceID();
            _deviceStates.Family = "iServer";
            _deviceStates.Model = "EIT";
            Proxy = new CommunicationProxy();
            Proxy.CommChannel = new CommunicationChannel();
            Proxy.CommChannel.IsConnected = true;
        }

        public override void ReadDeviceMeta()
        {
            try
            {
                // There is no hardware to query, so the firmware field is set to the fixed text
                // "N/A".
                string hwVersion="N/A";
                _deviceStates.Firmware      = hwVersion;

            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
            }

        }

        public override bool Disconnect()
        {
            // There is nothing to close, so this always reports success.
            return true;
        }

        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            Dictionary<string, List<MeasuredValue>> res =
                new Dictionary<string, List<MeasuredValue>>();

            // The flag is set here and cleared after the try block.
            if (_isReading) return res;
            _isReading = true;

            try
            {
                {
                    var rList = new List<MeasuredValue>();

                    // Temperature and humidity are uniform in [0, 200) and pressure in [0, 100).
                    // Timestamp is UTC ticks.
                    MeasuredValue value = new MeasuredValue()
                    {
                        Value = (float)ram.NextDouble() * 200, //In the mapped range
                        Timestamp = DateTime.UtcNow.Ticks,
                        Meta = new MeasurementMeta() { Type = "Temperature", Units = "Celsius" }
                    };

                    // Passed by ref, so GetUniformedValue can change the reading before it is
                    // stored.
                    GetUniformedValue(ref value);

                    rList.Add(value);
                    // Each type is a key holding a one-element list. Add throws on a repeated key,
                    // so each type name must stay unique.
                    res.Add("Temperature", rList);
                }
                {

                    var rList = new List<MeasuredValue>();

                    MeasuredValue value = new MeasuredValue()
                    {
                        Value = (float)ram.NextDouble() * 200, //In the mapped range
                        Timestamp = DateTime.UtcNow.Ticks,
                        Meta = new MeasurementMeta() { Type = "Humidity", Units = "%RH" }
                    };

                    GetUniformedValue(ref value);
                    rList.Add(value);
                    res.Add("Humidity", rList);
                } {
                    var rList = new List<MeasuredValue>();

                    MeasuredValue value = new MeasuredValue()
                    {
                        Value = (float)ram.NextDouble() * 100, //In the mapped range
                        Timestamp = DateTime.UtcNow.Ticks,
                        Meta = new MeasurementMeta() { Type = "Pressure", Units = "hPa" }
                    };

                    GetUniformedValue(ref value);
                    rList.Add(value);
                    res.Add("Pressure", rList);
                }

                // ConnectedDeviceChannels is 3 after a full read. LastReadTime uses local time,
                // unlike the UTC Timestamp.
                _deviceStates.ConnectedDeviceChannels = res.Count;
                _deviceStates.LastReadTime = System.DateTime.Now.ToString();
            }
            catch (Exception) { }
            // Cleared outside the try, so a failed read does not block later ones. Any exception
            // is swallowed and the partly filled dictionary is returned.
            _isReading = false;
            return res;
        }


        protected override List<RegisterDescripter> GetAvailableRegisters()
        {
            List<RegisterDescripter> availableRegisters = new List<RegisterDescripter>();

            // Sixteen channels named Channel00 to Channel15 (format "00"), each of type Unknown
            // and allowing unit changes.
            for (int i = 0; i < 16; i++)
            {
                availableRegisters.Add(new RegisterDescripter
                {
                    Name = "Channel" + i.ToString("00"),
                    Type = "Unknown",
                    AllowUnitChange = true,
                });
            }

            return availableRegisters;
        }

        public override DeviceStates GetDeviceState()
        {
            // Status is always set to Running, whether or not any read has happened.
            _deviceStates.Status = DeviceStatus.Running.ToString();
            return _deviceStates;
        }
    }
}
