/*
 * Supplies the UWTC-REC12 device descriptors from UWTCRec12.json, marking each one as a
 * coordinator, through one lazily created instance.
 */
using System.Collections.Generic;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class UWTCRec12MetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UWTCRec12MetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            RegisterFileName = "UWTCRec12.json";
            var list = JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
            // When the load gives null, null is returned unchanged.
            list?.ForEach(o => o.IsCoordinator = true);
            return list;
        }

        public override string GetDeviceModel()
        {
            return "UWTC_REC12";
        }
    }
}
