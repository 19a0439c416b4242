/*
 * Saves and loads objects as JSON with DataContractJsonSerializer, placing files beside the
 * running assembly, and converts JSON strings in memory. The two-type overloads register S as a
 * known type so members declared as a base type can hold S instances. Conversion and UnitType are
 * data contracts for a gain/offset table keyed by unit name. Missing files load as default(T)
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace Peldenor.Sensor.Utils
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class Conversion
    {
        /// <summary>
        /// Gain
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public float gain { get; set; }

        /// <summary>
        /// Offset
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public float offset { get; set; }

        /// <summary>
        /// Objects built in code start as an identity conversion, gain 1 and offset 0.
        /// </summary>
        public Conversion()
        {
            this.gain = 1;
            this.offset = 0f;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    public class UnitType
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Standard { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public Dictionary<string, Conversion> Conversions{get;set;}

        public UnitType()
        {
            // Starts empty so callers can add entries without a null check.
            Conversions = new Dictionary<string, Conversion>();
        }
    }

    public class JsonUtil
    {
        public static void SaveToJsonFile<T>(T obj, string fileName)
        {
            string path = Path.Combine(EnvUtil.GetCurrentExePath(), fileName);
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            // FileMode.Create truncates any existing file, so each save replaces the whole file.
            using (var ms = new FileStream(path, FileMode.Create))
            {
                deseralizer.WriteObject(ms, obj);
                ms.Close();
            }
            deseralizer = null;
        }

        public static void SaveToJsonFile<T, S>(T obj, string fileName)
        {
            String strAppPath = EnvUtil.GetCurrentExePath();

            strAppPath = Path.Combine(strAppPath, fileName);

            // Registering S lets the serializer write objects whose runtime type is S where T
            // declares a base type or object; the matching load overload must pass the same S to
            // read them back.
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T), new Type[] { typeof(S) });
            using (var ms = new FileStream(strAppPath, FileMode.Create))
            {
                deseralizer.WriteObject(ms, obj);
            }
        }

        public static T LoadFromJsonFile<T>(string fileName)
        {
            string strAppPath = EnvUtil.GetCurrentExePath();

            strAppPath = Path.Combine(strAppPath, fileName);

            // A missing file gives default(T), null for reference types, without throwing; an
            // existing but malformed file still throws from ReadObject.
            if (!File.Exists(strAppPath))
                return default(T);

            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            using (var ms = new FileStream(strAppPath, FileMode.Open, FileAccess.Read))
            {
                return (T)deseralizer.ReadObject(ms);
            }
        }

        public static T LoadFromJsonFile<T, S>(string fileName)
        {
            String strAppPath = EnvUtil.GetCurrentExePath();

            strAppPath = Path.Combine(strAppPath, fileName);

            if (!File.Exists(strAppPath))
                return default(T);

            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T), new Type[] {typeof(S)});
            using (var ms = new FileStream(strAppPath, FileMode.Open))
            {
                return (T)deseralizer.ReadObject(ms);
            }
        }

        public static T ParseJsonString<T>(string str)
        {
            // The text is encoded as UTF-8 and must hold one complete JSON value of type T.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
                return (T)deseralizer.ReadObject(ms);
            }
        }

        public static string ToJsonString<T>(T obj)
        {
            // Uses JavaScriptSerializer instead of the DataContract serializer above, so a
            // Dictionary such as UnitType.Conversions is written as a JSON object here but as
            // Key/Value pairs by SaveToJsonFile; read this output with JSParseJsonString.
            JavaScriptSerializer js = new JavaScriptSerializer();
            return js.Serialize(obj);
        }

        public static T JSParseJsonString<T>(string str)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            return (T)js.Deserialize(str, typeof(T));
        }
    }
}
