/*
 * JSON helpers: reading parses the text straight into T, while writing wraps the object in
 * JsonWrapperItem<T> and writes it indented to a writer that the caller owns.
 */
using System.IO;
using Peldenor.Sensor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldenor.UISupport
{
    public class JsonWrappers
    {
        public static T JsonDeserialization<T>(string content)
        {
            return JsonConvert.DeserializeObject<T>(content);
        }

        public static void JsonSerialization<T>(StreamWriter writer, T configuration)
        {
            var serializer = new JsonSerializer { Formatting = Formatting.Indented };
            var item = new JsonWrapperItem<T>(configuration);
            serializer.Serialize(writer, item, typeof(T));
        }
    }
}
