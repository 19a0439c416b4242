/*
 * Reads and writes objects as XML with XmlSerializer. LoadFromFile and SaveToXmlFile take the path
 * as given and let errors propagate, while LoadTranslationEntries resolves the name beside the
 * running assembly and returns null when the file is missing or fails to deserialize, logging the
 * error message.
 */
using Peldenor.Sensor;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Peldenor.Sensor.Utils
{
    public class XmlUtil
    {
        public static T LoadFromFile<T>(string path)
        {
            XmlSerializer dse = new XmlSerializer(typeof(T));
            using (StreamReader sr = new StreamReader(path))
            {
                return (T)dse.Deserialize(sr);
            }
        }

        public static void SaveToXmlFile<T>(T obj, string path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            // StreamWriter overwrites any existing file at path.
            using (StreamWriter fs = new StreamWriter(path))
            {
                ser.Serialize(fs, obj);
            }
        }

        public static T[] LoadTranslationEntries<T>(String fileName)
        {
            String strAppPath = EnvUtil.GetCurrentExePath();

            strAppPath = Path.Combine(strAppPath, fileName);

            if (!File.Exists(strAppPath))
                return null;

            try
            {
                // Create an XmlSerializer 
                XmlSerializer serializer = new XmlSerializer(typeof(T[]));

                // Reconstruct the data object from the file. 
                using (StreamReader reader = new StreamReader(strAppPath))
                {
                    // The as cast gives null instead of throwing when the result is not a T[].
                    return serializer.Deserialize(reader) as T[];
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error(ex.Message);
                return null;
            }
        }
    }
}
