/*
 * Supplies the device descriptors for this device family from iSeries.json, through one shared
 * provider that both device classes and the protocol encoder use to look up register descriptors
 * per model.
 */
using System.Collections.Generic;
using Peldenor.Sensor.Utils;
using Peldenor.Sensor.CommLib;
using System.IO.Ports;
using Peldenor.Sensor;
using System.Xml.Serialization;

namespace Peldenor.iSeries
{
    public class iSeriesDeviceMetaProvider : DeviceMetaProvider
    {
        private static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                // Created on first access and then reused for every later call.
                if (_instance == null)
                {
                    _instance = new iSeriesDeviceMetaProvider();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Load Device meta descriptors defined in the supported json file
        /// </summary>
        /// <returns></returns>
        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            return JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>("iSeries.json");
        }
    }
}
