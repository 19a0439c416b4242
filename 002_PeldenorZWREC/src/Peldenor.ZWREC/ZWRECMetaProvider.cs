/*
 * Supplies the ZWREC device descriptors to the sensor framework through one shared instance. Each
 * call loads the descriptor list from ZWREC.json and marks every entry as a coordinator. The file
 * also defines the reply result codes.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.ZWRec
{
    public class ZWRECMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ZWRECMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            // The file name is stored on the provider on every call, just before the load that
            // reads it.
            RegisterFileName = "ZWREC.json";
            var list = JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
            // When the file yields no list, null is returned as is rather than an empty list.
            list?.ForEach(o => o.IsCoordinator = true);
            return list;
        }

        public override string GetDeviceModel()
        {
            return "ZWREC";
        }
    }

    /// <summary>Result codes of the ZW-REC ASCII replies.</summary>
    public enum ClientErrorCodes
    {
        NO_ERROR = 0,
        INVALID_PARAM = -2,
        DEVICE_ERROR = -3
    }
}
