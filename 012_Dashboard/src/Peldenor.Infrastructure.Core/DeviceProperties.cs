/*
 * Records device properties in the MongoDB "DeviceProperties" collection and reads them back by
 * device, source and time range. Each record holds DeviceID, Source, Property, Value as a string,
 * Timestamp and two flags: static records keep one current value per device, source and property
 * and are replaced in place, while dynamic ones are appended to form a time series. The dictionary
 * overload of SaveDeviceAttributes decides which kind each property is and passes each one to the
 * single-record overload. Readers filter on the half-open range start ≤ Timestamp < end, and the
 * dynamic reader can thin large results.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Linq;

namespace Peldenor.Infrastructure.Core
{
    public class DeviceProperties
    {
        /// <summary>
        /// Built once on first use; the private constructor keeps it the only instance.
        /// </summary>
        private static readonly DeviceProperties _instance = new DeviceProperties();

        private const string collectionName = "DeviceProperties";

        public static DeviceProperties Instance
        {
            get
            {
                return _instance;
            }
        }

        private DeviceProperties()
        {
        }

        public List<string> GetDistinctDevices(long start, long end)
        {
            var builder = Builders<BsonDocument>.Filter;
            // The range covers static and dynamic records alike, so a device whose only records
            // are static ones written inside the range is still listed.
            FilterDefinition<BsonDocument> filter = builder.Gte("Timestamp", start) & builder.Lt("Timestamp", end);
            return DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName).Distinct<string>("DeviceID", filter).ToList();
        }

        public List<string> GetDistinctDynamicProperties(string deviceID, string source, long start, long end)
        {
           
            var builder = Builders<BsonDocument>.Filter;
            FilterDefinition<BsonDocument> filter = builder.Gte("Timestamp", start) & builder.Lt("Timestamp", end) & builder.Eq("Static", false);
            // A null or empty deviceID or source means "any", so passing both empty lists dynamic
            // property names across all devices.
            if (!string.IsNullOrEmpty(deviceID))
            {
                filter &= builder.Eq("DeviceID", deviceID);
            }
            if (!string.IsNullOrEmpty(source))
            {
                filter &= builder.Eq("Source", source);
            }
            return DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName).Distinct<string>("Property", filter).ToList();
        }

        public List<BsonDocument> GetStaticProperties(string deviceID, string source)
        {
            var builder = Builders<BsonDocument>.Filter;

            FilterDefinition<BsonDocument> filter = builder.Eq("Static", true);
            if (!string.IsNullOrEmpty(deviceID))
            {
                filter &= builder.Eq("DeviceID", deviceID);
            }
            if (!string.IsNullOrEmpty(source))
            {
                filter &= builder.Eq("Source", source);
            }
            // Static records are returned whatever their timestamp, without _id and Static but
            // still with Number and Timestamp.
            return DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName).Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id").Exclude("Static")).ToList();
        }

        public List<BsonDocument> GetDynamicProperties(string deviceID, string source, string property, long startTime, long endTime, bool downsample = false)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

            var builder = Builders<BsonDocument>.Filter;

            // Static is not filtered here, so a static record of this property also matches if its
            // timestamp falls in range; the projections below leave each result with only
            // DeviceID, Source, Value and Timestamp.
            FilterDefinition<BsonDocument> filter = builder.Gte("Timestamp", startTime) & builder.Lt("Timestamp", endTime) & builder.Eq("Property", property);
            if (!string.IsNullOrEmpty(deviceID))
            {
                filter &= builder.Eq("DeviceID", deviceID);
            }
            if (!string.IsNullOrEmpty(source))
            {
                filter &= builder.Eq("Source", source);
            }

            SortDefinition<BsonDocument> sortDefinition = Builders<BsonDocument>.Sort.Ascending("Timestamp");
            

            if (downsample) {
                // downsampling functionality
                List<BsonDocument> totalResults = collection.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id")
                    .Exclude("Property").Exclude("Number").Exclude("Static")).Sort(sortDefinition).ToList();
               
                int resultCount = totalResults.Count;
                // Keeps every n-th record, where n is the count divided by 1000: 2500 records give
                // n = 2 and 1250 results at indices 0, 2, 4 and so on, while 999 give n = 0,
                // raised to 1 so all are kept. Because of integer division the result can reach
                // nearly 2000 records, as 1999 records give n = 1.
                int sampleNumber = resultCount / 1000;
                sampleNumber = sampleNumber == 0 ? 1 : sampleNumber;

                List<BsonDocument> sampleResults = new List<BsonDocument>(); 

                
                for(int i = 0; i < resultCount; i++) {
                    if (i % sampleNumber == 0) {
                        sampleResults.Add(totalResults[i]);
                    }
                }
                return sampleResults;
               
            } else {
                // Without downsampling, every matching record is returned in ascending timestamp
                // order.
                return collection.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id")
                    .Exclude("Property").Exclude("Number").Exclude("Static")).Sort(sortDefinition).ToList();
            }

        }

        public void SaveDeviceAttributes(string deviceID, Dictionary<string, Dictionary<string, string>> deviceMetas)
        {
            // One timestamp is taken for the whole call, so all properties saved together share
            // it; DateTime ticks are 100-nanosecond units, and range queries over these records
            // must use the same unit.
            long timestamp = DateTime.UtcNow.Ticks;
            foreach (string key in deviceMetas.Keys)
            {
                foreach (string k in deviceMetas[key].Keys)
                {
                    bool isNumber = false;

                    bool isStatic = false;
                    // The outer key is the source; when its inner dictionary has a "Name" entry
                    // the source becomes key, "-" and that name, so "Sensor" with Name "A1" gives
                    // "Sensor-A1", and the Name entry is itself saved as a static property.
                    string source = key;
                    
                    if (deviceMetas[key].ContainsKey("Name")) {
                        source += "-" + deviceMetas[key]["Name"];
                    }

                    // Only these four property names are saved as numeric, dynamic time-series
                    // records; every other key is static and overwrites its earlier value.
                    if (k == "BatteryLevel" || k == "CalibrationTime" || k == "SignalStrength" || k == "SuccessRate")
                    {
                        isNumber = true;
                        isStatic = false;
                        SaveDeviceAttributes(deviceID, source, timestamp, k, deviceMetas[key][k], isNumber, isStatic);
                    }
                    else
                    {
                        isNumber = false;
                        isStatic = true;
                        SaveDeviceAttributes(deviceID, source, timestamp, k, deviceMetas[key][k], isNumber, isStatic);
                    }
                }
            }

        }


        public void SaveDeviceAttributes(string deviceID, string source, long timestamp, string property, string value, bool isNumber = false, bool isStatic = false)
        {
            // When the store is not connected the record is dropped without error, so callers
            // cannot tell a skipped write from a saved one.
            if (!DataStore.Instance.IsConnected)
            {
                return;
            }

            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            var document = new BsonDocument { { "DeviceID", deviceID }, { "Source", source }, { "Property", property }, { "Value", value }, { "Timestamp", timestamp }, { "Static", isStatic }, { "Number", isNumber } };


            // Dynamic records are always appended, so saving the same value twice yields two
            // records.
            if (!isStatic)
            {
                collection.InsertOne(document);
            } else
            {
                var builder = Builders<BsonDocument>.Filter;
                var checkfilter = builder.Eq("DeviceID", deviceID) & builder.Eq("Source", source) & builder.Eq("Property", property);

                // The match ignores Timestamp, so a replace also moves the record to the new
                // timestamp; when no record matches, a new one is inserted.
                if (collection.Find(checkfilter).CountDocuments() > 0)
                {
                    collection.ReplaceOne(checkfilter, document);
                    return;
                } else
                {
                    collection.InsertOne(document);
                }
            }
            
        }
    }
}
