/*
 * Stores device events, alarms and exceptions as BSON documents in separate MongoDB collections of
 * the shared DataStore, and reads them back by time range, device and source. Writes go through
 * the single DeviceEvents instance and are skipped while DataStore reports no connection. Reads
 * share one filter shape: a half-open Timestamp range, optionally narrowed by DeviceID and Source,
 * sorted ascending with _id removed. GetDeviceDownTime replays status update events in time order
 * to build downtime intervals as DowntimeDef records, and GetEventsCounts groups any named
 * collection with an aggregation pipeline.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Peldenor.Sensor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldenor.Infrastructure.Core
{
    #region DowntimeDef

    /// <summary>
    /// Helper class to do calculate availability
    /// </summary>
    [Serializable]
    public class DowntimeDef
    {

        /// <summary>
        /// Timestamp downtime starts
        /// </summary>
        public Int64 Timestamp { get; set; }

        /// <summary>
        /// Length of the downtime interval in hours, computed from a tick difference by
        /// GetDeviceDownTime.
        /// </summary>
        public double TotalHours { get; set; }
    }

    #endregion

    public class DeviceEvents
    {
        /// <summary>
        /// Created eagerly once; with the private constructor, this is the only instance, reached
        /// through Instance.
        /// </summary>
        private static readonly DeviceEvents _instance = new DeviceEvents();
        public static DeviceEvents Instance
        {
            get { return _instance; }
        }

        private DeviceEvents()
        {
        }

        public void SaveDeviceEvents(IDevice device, PeldenorDeviceEvent evt)
        {
            // When not connected, the event is dropped without an error and is not queued for
            // later.
            if(!DataStore.Instance.IsConnected)
            {
                return;
            }

            var deviceevents = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceEvents");
            deviceevents.InsertOne(evt.ToBsonDocument());
        }

        public string GetDeviceEvents(string deviceID, string source, long startTime, long endTime, bool smartDownSampling = false)
        {
            var data = RetrieveDeviceEventData("DeviceEvents", deviceID, source, startTime, endTime, false);
            // Serialized with the driver's JSON writer; when nothing matches, the result is an
            // empty JSON array.
            return data.ToJson();
        }


        public void SaveDeviceAlarm(IDevice device, MeasurementAlarmEvent alarm)
        {
            if (!DataStore.Instance.IsConnected)
            {
                return;
            }

            var deviceevents = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceAlarms");
            deviceevents.InsertOne(alarm.ToBsonDocument());
        }

        public string GetDeviceAlarms(string deviceID, string source, long startTime, long endTime, bool smartDownSampling = false)
        {
            var data = RetrieveDeviceEventData("DeviceAlarms", deviceID, source, startTime, endTime);
            return data.ToJson();
        }

        public void SaveDeviceExceptions(IDevice device, PeldenorDeviceExceptionEvent e)
        {
            if (!DataStore.Instance.IsConnected)
            {
                return;
            }

            // GetDeviceExceptions reads from this same collection name string, so both strings
            // must change together.
            var exceptions = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceExcpetions");
            exceptions.InsertOne(e.ToBsonDocument());
        }

        public string GetDeviceExceptions(string deviceID, string source, long startTime, long endTime, bool smartDownSampling = false)
        {
            var data = RetrieveDeviceEventData("DeviceExcpetions", deviceID, source, startTime, endTime);
            return data.ToJson();
        }



        /// <summary>
        /// Builds the common filter: Timestamp in [startTime, endTime), plus equality on DeviceID
        /// and Source only when those arguments are non-empty, so null or empty means all devices
        /// or sources.
        /// </summary>
        public List<BsonDocument> RetrieveDeviceEventData(string collectionName, string deviceID, string source, Int64 startTime, Int64 endTime, bool smartDownSampling = false)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            //filter
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Gte("Timestamp", startTime) & builder.Lt("Timestamp", endTime);
            if (!string.IsNullOrEmpty(deviceID))
                filter = filter & builder.Eq("DeviceID", deviceID);
            if (!string.IsNullOrEmpty(source))
                filter = filter & builder.Eq("Source", source);

            //sort by time ascending
            var sort = Builders<BsonDocument>.Sort.Ascending("Timestamp");
            // _id is excluded so the ObjectId does not appear in the JSON returned by the Get
            // methods.
            var list = collection.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id")).Sort(sort).ToList();
            return list;
        }


        public string GetEventsCounts(string eventName, long start, long end)
        {

            var coll = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(eventName);

            // The words start and end in this template are replaced as text with the numeric
            // bounds; for example, start=100 and end=200 give {Timestamp:{$gte: 100, $lt:200}}.
            string matchTmp = @"{$match:{$and:[{Timestamp:{$gte: start, $lt:end}}]}}";
            var match = matchTmp.Replace("start", start.ToString()).Replace("end", end.ToString());

            // Counts documents per distinct pair of DeviceID and Source.
            string group = @"{$group:{_id: {did:""$DeviceID"", source:""$Source""}, count:{$sum:1}}}";
            string project = @"{$project:{_id:{did:""$DeviceID"",source:""$Source""}, count:1}}";

            string sort = @"{$sort:{DeviceID: 1}}";

            var result = coll.Aggregate<BsonDocument>(new[] { BsonDocument.Parse(match), BsonDocument.Parse(group), BsonDocument.Parse(project), BsonDocument.Parse(sort) }).ToList();
            return result.ToJson();
        }


        public List<DowntimeDef> GetDeviceDownTime(string deviceID, string source, Int64 start, Int64 end)
        {
            var dt = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceEvents");

            //filter
            var builder = Builders<BsonDocument>.Filter;
            // Only documents whose _t discriminator is DeviceStatusUpdateEvent are read; other
            // events in the collection are ignored.
            var filter = builder.Gte("Timestamp", start) & builder.Lt("Timestamp", end) & builder.Eq("_t", "DeviceStatusUpdateEvent");
            if (!string.IsNullOrEmpty(deviceID))
                filter = filter & builder.Eq("DeviceID", deviceID);
            if (!string.IsNullOrEmpty(source))
                filter = filter & builder.Eq("Source", source);

            //sort by time ascending
            var sort = Builders<BsonDocument>.Sort.Ascending("Timestamp");
            var evts = dt.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id")).Sort(sort).ToList();


            // isTimerRunning and startTime track one open downtime interval while the events are
            // replayed in ascending time order.
            bool isTimerRunning = false;
            long startTime = 0;
            List<DowntimeDef> result = new List<DowntimeDef>();
            for (int i = 0; i < evts.Count; i++)
            {
                var msg = evts[i].GetValue("Event").AsString;
                switch (msg)
                {
                    case "Stopped":
                    case "Offline":
                        {
                            // Repeated Stopped or Offline events keep the first start time, so
                            // Stopped at 10 followed by Offline at 20 still opens the interval at
                            // 10.
                            if (!isTimerRunning)
                                startTime = (long)evts[i].GetValue("Timestamp").AsDouble;
                            isTimerRunning = true;
                            break;
                        }
                    case "Running":
                    case "Active":
                        {
                            // A Running or Active event with no open interval adds nothing.
                            if (isTimerRunning)
                            {
                                isTimerRunning = false;
                                // Timestamps are treated as .NET ticks: Stopped at 0 and Running
                                // at 36,000,000,000 give TotalHours of 1.
                                TimeSpan t = TimeSpan.FromTicks((long)evts[i].GetValue("Timestamp").AsDouble - startTime);
                                var o = new DowntimeDef() {Timestamp = startTime, TotalHours = t.TotalHours};
                                result.Add(o);
                            }
                            break;
                        }
                }
            }

            //over the time range
            if(isTimerRunning)
            {
                // An interval still open after the last event is closed at end, the exclusive
                // upper bound of the query, so downtime is clipped to the requested range.
                TimeSpan t = TimeSpan.FromTicks(end - startTime);
                var o = new DowntimeDef() { Timestamp = startTime, TotalHours = t.TotalHours };
                result.Add(o);
            }

            return result;
        }


        public List<BsonDocument> GetDeviceStatus(string deviceID, string source, Int64 start, Int64 end)
        {
            var dt = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("DeviceEvents");

            //filter
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Gte("Timestamp", start) & builder.Lt("Timestamp", end) & builder.Eq("_t", "DeviceStatusUpdateEvent");
            if (!string.IsNullOrEmpty(deviceID))
                filter = filter & builder.Eq("DeviceID", deviceID);
            if (!string.IsNullOrEmpty(source))
                filter = filter & builder.Eq("Source", source);

            //sort by time ascending
            var sort = Builders<BsonDocument>.Sort.Ascending("Timestamp");
            // Message, _t and HumanMessage are removed as well, so callers get the status
            // documents without those fields.
            var evts = dt.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id").Exclude("Message").Exclude("_t").Exclude("HumanMessage")).Sort(sort).ToList();

            return evts;
        }

    }
}
