/*
 * Supplies the generic plugin's device descriptors, loaded from generic.json through JsonUtil,
 * behind a lazily created shared instance that the device and encoder classes use for register
 * lookups.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.GenericDevice
{
    public class GenericDeviceMetaProvider : DeviceMetaProvider
    {
        private static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if(_instance == null)
                {
                    _instance = new GenericDeviceMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            return JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>("generic.json");
        }
    }
}
