using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Peldenor.Sensor;

namespace Peldenor.ZALVATIA.Datatool
{
    public static class Helpers
    {
        /// <summary>
        /// The device aliases of the "DeviceAlias" collection ({DeviceID, Value: DeviceAlias as JSON}); empty when not connected.
        /// </summary>
        public static List<DeviceAlias> RetriveAlias(IMongoDatabase db)
        {
            var list = new List<DeviceAlias>();
            if (db == null)
                return list;
            foreach (var doc in db.GetCollection<BsonDocument>("DeviceAlias").Find(new BsonDocument()).ToList())
            {
                if (!doc.Contains("Value") || !doc["Value"].IsString)
                    continue;
                var alias = JsonConvert.DeserializeObject<DeviceAlias>(doc["Value"].AsString);
                if (alias != null)
                    list.Add(alias);
            }
            return list;
        }

        /// <summary>
        /// The alias of a device's source: the channel alias, else "&lt;device alias&gt;.&lt;source&gt;"; null when the device has none.
        /// </summary>
        public static string FindAlias(string device, string source, List<DeviceAlias> aliases)
        {
            var alias = aliases?.FirstOrDefault(o => o.DeviceID == device);
            if (alias == null)
                return null;
            var channel = alias.AliasChannels?.FirstOrDefault(o => o.Channel == source);
            return channel != null ? channel.Alias : alias.AliasName + "." + source;
        }
    }
}
