/*
 * Maps between device measurement keys and MQTT ids: device "dev1" with measurement "a.b.7.0"
 * gives "dev1.D.7", and ConvertMQTTIDToDeviceKey turns "dev1.D.7" into "dev1.7.0"; ids without
 * ".D." pass through unchanged.
 */
using System;
using System.Linq;

namespace Peldenor.Sensor.Utils
{
    public class KeysUtil
    {
        public static string ConvertDeviceKeyToMQTTID(string deviceID, string measurementID)
        {
            string id = measurementID.EndsWith(".0", StringComparison.Ordinal) ? measurementID.Substring(0, measurementID.Length - 2) : measurementID;
            int index = id.LastIndexOf(".");
             id = id.Substring(index+1, id.Length-index-1);

            return string.Format("{0}.D.{1}", deviceID, id);
        }

        public static string ConvertMQTTIDToDeviceKey(string mqttID)
        {
            if (mqttID.Contains(".D."))
                return mqttID.Replace(".D.", ".") + ".0";
            else
                return mqttID;
        }
    }
}
