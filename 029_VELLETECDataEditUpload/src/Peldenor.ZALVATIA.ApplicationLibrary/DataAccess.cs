using System;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Peldenor.Sensor;

namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    public static class DataAccess
    {
        /// <summary>
        /// The alias of a device's source from the "DeviceAlias" collection ({DeviceID, Value: DeviceAlias as JSON}):
        /// the channel alias, else "&lt;device alias&gt;.&lt;source&gt;"; null when the device has none.
        /// </summary>
        public static string FindDeviceAlias(string deviceID, string source, IMongoDatabase db)
        {
            if (db == null || string.IsNullOrEmpty(deviceID))
                return null;
            var doc = db.GetCollection<BsonDocument>("DeviceAlias").Find(new BsonDocument("DeviceID", deviceID)).FirstOrDefault();
            if (doc == null || !doc.Contains("Value"))
                return null;
            var alias = JsonConvert.DeserializeObject<DeviceAlias>(doc["Value"].AsString);
            if (alias == null)
                return null;
            var channel = alias.AliasChannels == null ? null : alias.AliasChannels.FirstOrDefault(o => o.Channel == source);
            return channel != null ? channel.Alias : alias.AliasName + "." + source;
        }

        /// <summary>
        /// The e-mail addresses in the text (separated by ',', ';' or spaces), joined by ';'.
        /// </summary>
        public static string GetFormattedEmails(string emails)
        {
            if (string.IsNullOrEmpty(emails))
                return string.Empty;
            var list = emails.Split(new[] { ',', ';', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Where(e => e.Contains("@"));
            return string.Join(";", list);
        }
    }
}
