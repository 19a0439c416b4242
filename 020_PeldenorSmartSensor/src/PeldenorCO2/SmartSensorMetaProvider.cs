/*
 * Supplies the SmartSensor model name and its supported device descriptors, which JsonUtil loads
 * from SmartSensor.json on every request. A single lazily created instance is shared.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.SmartSensor
{
    public class SmartSensorMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SmartSensorMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            // RegisterFileName is assigned on each call, just before the load that reads that
            // file.
            RegisterFileName = "SmartSensor.json";
            return JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
        }

        public override string GetDeviceModel()
        {
            return "SmartSensor";
        }
    }

    /// <summary>Result of a register read (the proxy returns 0 on success).</summary>
    internal enum CommunicationError
    {
        NoErrors = 0
    }
}
