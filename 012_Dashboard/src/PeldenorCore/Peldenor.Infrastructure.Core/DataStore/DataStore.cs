using System;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using Peldenor.Logger;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// The MongoDB database of the gateway (connection string and database name from GlobalParameters).
    /// </summary>
    public class DataStore
    {
        private static DataStore _instance;
        private static readonly object _lock = new object();

        public static DataStore Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new DataStore());
                }
            }
        }

        public bool IsConnected { get; private set; }

        public IMongoDatabase MongoDBInstance { get; private set; }

        /// <summary>
        /// Connects to the database; IsConnected tells whether the server answered.
        /// </summary>
        public void Init()
        {
            try
            {
                var settings = MongoClientSettings.FromConnectionString(GlobalParameters.Instance.DBConnectionString);
                settings.ServerSelectionTimeout = TimeSpan.FromSeconds(3);
                settings.ConnectTimeout = TimeSpan.FromSeconds(3);
                MongoDBInstance = new MongoClient(settings).GetDatabase(GlobalParameters.Instance.DBName);
                MongoDBInstance.RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                IsConnected = true;
                PeldenorLogger.Instance.Info("Connected to the database " + GlobalParameters.Instance.DBName);
            }
            catch (Exception ex)
            {
                IsConnected = false;
                PeldenorLogger.Instance.Error("Database not connected: " + ex.Message);
            }
        }

        public string GetCollectionName(string deviceID, string source, string channel)
        {
            return string.Format("{0}_{1}_{2}_Measurements", deviceID, source, channel);
        }

        /// <summary>
        /// The $match stage of measurements {V, T} whose time lies in [start, end] (ticks).
        /// </summary>
        public BsonDocument GetTimeFilter(long start, long end)
        {
            return new BsonDocument("$match", new BsonDocument("T", new BsonDocument { { "$gte", start }, { "$lte", end } }));
        }

        /// <summary>
        /// Records a usage sample {T (ticks), connectedDevices, disconnectedDevices} in "SystemUsage".
        /// </summary>
        public void SaveSystemUsage(int connectedDevices, int disconnectedDevices)
        {
            if (!IsConnected)
            {
                return;
            }
            try
            {
                MongoDBInstance.GetCollection<BsonDocument>("SystemUsage").InsertOne(new BsonDocument { { "T", (double)DateTime.UtcNow.Ticks }, { "connectedDevices", connectedDevices }, { "disconnectedDevices", disconnectedDevices } });
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error("System usage not recorded: " + ex.Message);
            }
        }

        /// <summary>
        /// The usage samples (connected and failed device counts) recorded between start and end (ticks), as JSON.
        /// </summary>
        public string GetSystemUsage(long start, long end, bool latestOnly)
        {
            if (!IsConnected)
            {
                return "[]";
            }
            var collection = MongoDBInstance.GetCollection<BsonDocument>("SystemUsage");
            var find = collection.Find(new BsonDocument("T", new BsonDocument { { "$gte", start }, { "$lte", end } })).Project(Builders<BsonDocument>.Projection.Exclude("_id")).Sort(new BsonDocument("T", latestOnly ? -1 : 1));
            var docs = (latestOnly ? find.Limit(1) : find).ToList();
            return new BsonArray(docs).ToJson();
        }
    }
}
