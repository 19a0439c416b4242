/*
 * Lazily creates one shared meta provider for the Platinum model, which loads its supported device
 * descriptions from the JSON file Platinum.json.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.Platinum
{
    public class PlatinumMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlatinumMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            // Sets the file name on the base before loading.
            RegisterFileName = "Platinum.json";
            return JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
        }

        public override string GetDeviceModel()
        {
            return "Platinum";
        }
    }
}
