/*
 * Keeps device data in MongoDB through the shared DataStore connection and pushes general-setting
 * edits to live devices held by the DeviceService. Aliases sit in "DeviceAlias", one document per
 * DeviceID. Locations are added to "Locations" as timestamped documents. Both store their payload
 * as a JSON string in "Value". The readers find that field by its position, so the field order
 * used by the writers must stay as it is. Each store method returns null, or does nothing, when
 * the store is not connected.
 */
namespace Peldenor.Infrastructure.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MongoDB.Bson;
    using MongoDB.Driver;
    using Peldenor.Sensor;
    using Peldenor.Sensor.Utils;

    public class DeviceManagement
    {
        /// <summary>
        /// The single shared instance is built during type initialisation, and the private
        /// constructor below stops any other instance from being made.
        /// </summary>
        private static readonly DeviceManagement _instance = new DeviceManagement();

        public static DeviceManagement Instance
        {
            get { return _instance; }
        }

        private DeviceManagement()
        {
        }

        /// <summary>
        /// This is an upsert keyed by DeviceID. If FindOneAndReplace matches no document it returns
        /// null, so the document is inserted as a new one.
        /// </summary>
        public void SaveDeviceAlias(DeviceAlias da)
        {
            if (!DataStore.Instance.IsConnected || da == null) return;

            string j = JsonUtil.ToJsonString(da);
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceAlias");
            BsonDocument doc = new BsonDocument();
            // DeviceID is added before Value so that Value is element 1 once "_id" is projected
            // away, which is what GetDeviceAlias reads.
            doc.Add("DeviceID", da.DeviceID);
            doc.Add("Value", j);

            var filter = Builders<BsonDocument>.Filter.Eq("DeviceID", da.DeviceID);
            var result = collection.FindOneAndReplace(filter, doc);
            if (result == null)
            {
                collection.InsertOne(doc);
            }
        }

        public DeviceAlias GetDeviceAlias(string deviceID)
        {
            if (!DataStore.Instance.IsConnected || string.IsNullOrEmpty(deviceID)) return null;

            var filter = Builders<BsonDocument>.Filter.Eq("DeviceID", deviceID);
            var result = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceAlias")
                .Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id")).ToEnumerable();
            // Returns null both when the store is disconnected and when no alias exists for the
            // device.
            if (result == null || result.Count() == 0) return null;
            var value = result.First().GetElement(1).Value.ToString();
            // Strips every character except printable ASCII (space through tilde) and °, ², ³
            // before the JSON is parsed.
            value = Regex.Replace(value, "[^°²³\u0020-\u007E]", string.Empty);
            return JsonUtil.ParseJsonString<DeviceAlias>(value);
        }

        /// <summary>
        /// Returns locations with start &lt; Timestamp &lt;= end, newest first. For example,
        /// start=100 and end=200 includes 200 but not 100. When nothing matches it returns null,
        /// not an empty list.
        /// </summary>
        public List<GeoLocation> GetDeviceLocation(string deviceID, long start, long end)
        {
            if (!DataStore.Instance.IsConnected || string.IsNullOrEmpty(deviceID)) return null;
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Eq("DeviceID", deviceID);
            filter = filter & builder.Gt("Timestamp", start);
            filter = filter & builder.Lte("Timestamp", end);
            var sort = Builders<BsonDocument>.Sort.Descending("Timestamp");
            var result = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Locations")
                .Find(filter).Sort(sort).Project(Builders<BsonDocument>.Projection.Exclude("_id")).ToEnumerable();
            if (result == null || result.Count() == 0) return null;
            List<GeoLocation> l = new List<GeoLocation>();
            foreach (BsonDocument i in result)
            {
                // With "_id" excluded, the fields are in the order Timestamp, DeviceID, Value, so
                // index 2 is the JSON payload.
                var value = i.GetElement(2).Value.ToString();
                GeoLocation g = JsonUtil.ParseJsonString<GeoLocation>(value);
                l.Add(g);
            }
            return l;
        }

        /// <summary>
        /// Sorts by Timestamp descending and keeps one document, which gives the most recent
        /// location.
        /// </summary>
        public GeoLocation GetDeviceLastLocation(string deviceID)
        {
            if (!DataStore.Instance.IsConnected || string.IsNullOrEmpty(deviceID)) return null;

            var filter = Builders<BsonDocument>.Filter.Eq("DeviceID", deviceID);
            var sort = Builders<BsonDocument>.Sort.Descending("Timestamp");
            var result = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Locations")
                .Find(filter).Sort(sort).Limit(1).Project(Builders<BsonDocument>.Projection.Exclude("_id")).ToEnumerable();
            if (result == null || result.Count() == 0) return null;
            var value = result.First().GetElement(2).Value.ToString();
            return JsonUtil.ParseJsonString<GeoLocation>(value);
        }

        /// <summary>
        /// Always inserts a new document, so the collection builds up a history. The field order
        /// here sets the index 2 that both location readers use.
        /// </summary>
        public void SetDeviceLocation(string deviceID, GeoLocation geoLocation, long timestamp)
        {
            if (!DataStore.Instance.IsConnected || geoLocation == null) return;
            string j = JsonUtil.ToJsonString(geoLocation);
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Locations");
            BsonDocument doc = new BsonDocument();
            doc.Add("Timestamp", timestamp);
            doc.Add("DeviceID", deviceID);
            doc.Add("Value", j);
            collection.InsertOne(doc);
        }

        public void UpdateRegister(string deviceID, RegisterDescripter reg)
        {
        }

        /// <summary>
        /// Returns false for an unknown id or when no DeviceService is available. Otherwise it
        /// applies the name, intervals and alarm flag, then persists them.
        /// </summary>
        public bool UpdateDeviceGeneralSettings(string id, dynamic general)
        {
            DeviceService ds = PeldenorCoreService.Instance.GetDeviceService(null);
            if (ds == null) return false;
            if (!ds.Devices.ContainsKey(id)) return false;

            IDevice device = ds.Devices[id];

            try
            {
                // A missing key or a value of the wrong type throws here and leads to false. All
                // four reads happen before any assignment, so a failed read leaves the device
                // unchanged.
                string deviceRuntimeName = general["name"];
                int interval = general["interval"];
                bool enableAlarm = general["enableAlarm"];
                int metaInterval = general["metaInterval"];

                device.Name = deviceRuntimeName;
                device.Settings.RuntimeParams.DeviceRuntimeName = deviceRuntimeName;
                device.Settings.RuntimeParams.EnableAlarm = enableAlarm;
                device.Settings.RuntimeParams.PullInterval = interval;
                device.Settings.RuntimeParams.MetaInterval = metaInterval;
                // Saves only after every runtime parameter is set, so all four values are
                // persisted together.
                device.Settings.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
