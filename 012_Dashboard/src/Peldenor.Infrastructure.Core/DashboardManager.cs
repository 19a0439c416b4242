/*
 * Stores and reads dashboard and panel records in one MongoDB collection, "Dashboards", where a
 * "Type" field of "Dashboard" or "Panel" tells the two kinds apart. A single shared instance
 * reaches the database through DataStore.Instance on each call and keeps no state of its own.
 * Dashboards are found by owner email or by their ObjectId, while panels are found and upserted by
 * their "Name" field, which holds the panel id the caller passes in. Content is kept as a string,
 * so callers serialize settings before handing them over.
 */
using Newtonsoft.Json.Linq;
using System;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Linq;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.Core
{
    public class DashboardManager
    {
        /// <summary>
        /// Built once when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly DashboardManager _instance = new DashboardManager();
        private const string collectionName = "Dashboards";

        public static DashboardManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private DashboardManager()
        {
        }

        public object GetDashboardsOnUser(string email)
        {
            var builder = Builders<BsonDocument>.Filter;
            // Both conditions must hold, so panel records are left out even if their Owner
            // matched; an email with no dashboards gives an empty list rather than null.
            var filter = builder.Eq("Owner", email) & builder.Eq("Type", "Dashboard");
            var result = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName).Find(filter).ToList();
            return result;
        }

        public object GetDashboardWidgets()
        {
            return "";
        }

        public object GetDashboardsOnId(string id)
        {
            var builder = Builders<BsonDocument>.Filter;
            // ObjectId.Parse throws a FormatException when the id is not a valid 24-digit hex
            // string, so a malformed id fails here before any query is sent.
            var filter = builder.Eq("_id", ObjectId.Parse(id)) & builder.Eq("Type", "Dashboard");
            var result = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName).Find(filter).ToList();
            return result;

        }

        public object UpdateDashboardsOnId(string id, string settings)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Eq("_id", ObjectId.Parse(id)) & builder.Eq("Type", "Dashboard");
            var queried = collection.Find(filter);
            // The query runs once to count and again through queried to fetch the first document;
            // when nothing matches, nothing is written and the method still returns true.
            if (collection.Find(filter).Count() > 0)
            {
                var orginialDashboardDocument = queried.First();
                // SetElement overwrites the existing "Content" value or adds it, leaving Type,
                // Owner and Name as they were, and ReplaceOne then writes the whole document back.
                orginialDashboardDocument.SetElement(new BsonElement("Content", settings));
                collection.ReplaceOne(filter, orginialDashboardDocument);
            }

            return true;
        }

        public bool DeleteDashboard(string id)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Eq("_id", ObjectId.Parse(id)) & builder.Eq("Type", "Dashboard");
            var result = collection.DeleteOne(filter);
            // Acknowledgement only reports that the server accepted the request, so true is also
            // returned when no document matched the id.
            if (result.IsAcknowledged)
            {
                return true;
            }
            return false;
        }

        public object AddNewDashboard(string name, string email, string dashboardStr, string createdBy,  out string msg)
        {
           
            var builder = Builders<BsonDocument>.Filter;
            // Names are checked across all dashboards rather than per owner, so two users cannot
            // each have a dashboard with the same name.
            var filter = builder.Eq("Name", name) & builder.Eq("Type", "Dashboard");
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            if (collection.Find(filter).Count() > 0)
            {
                msg = "Dashboard with same name exists.";
                return false;
            }
            var document = new BsonDocument {
                { "Type", "Dashboard" },
                { "Owner", email },
                { "Name", name },
                { "Content", dashboardStr }
            };
            collection.InsertOne(document);
            msg = "Empty dashboard created";
            // Success returns the list of dashboards now matching the name, normally just the one
            // inserted, while a name clash returns false; both come back as object, so callers
            // must tell them apart.
            return collection.Find(filter).ToList();
        }

        public object ModifySensorDataPanel(string dashboardPanelId, string deviceid, string source, string channel, out string msg)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

            var builder = Builders<BsonDocument>.Filter;
            // Panels are keyed by "Name" rather than _id, so the caller's id can be any string,
            // and a later call with the same id replaces the stored content instead of adding a
            // second panel.
            var filter = builder.Eq("Name", dashboardPanelId) & builder.Eq("Type", "Panel");
            var queried = collection.Find(filter);

            // Each call stores only these three values and replaces the whole earlier content, so
            // nothing from a previous save is merged in.
            var panelContent = new
            {
                deviceid = deviceid,
                source = source,
                channel = channel
            };

            if (collection.Find(filter).Count() > 0)
            {
                var originalPanelDocument = queried.First();
                originalPanelDocument.SetElement(new BsonElement("Content", JsonUtil.ToJsonString(panelContent)));
                collection.ReplaceOne(filter, originalPanelDocument);
            }
            else
            {
                // The first save for an id inserts a panel with an empty Owner; msg and the true
                // result are the same whichever branch ran.
                var document = new BsonDocument {
                    { "Type", "Panel" },
                    { "Owner", "" },
                    { "Name", dashboardPanelId },
                    { "Content", JsonUtil.ToJsonString(panelContent) }
                };
                collection.InsertOne(document);
            }
            msg = "Update successful";
            return true;
        }

        public object GetSensorDataPanelOnId(string dashboardPanelId)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Eq("Name", dashboardPanelId) & builder.Eq("Type", "Panel");
            var queried = collection.Find(filter);
            // Empty when no panel has this id; GetDataChartPanelOnId below runs the same query.
            var result = queried.ToList();
            return result;
        }

        public object GetDataChartPanelOnId(string dashboardPanelId)
        {
            var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
            var builder = Builders<BsonDocument>.Filter;
            var filter = builder.Eq("Name", dashboardPanelId) & builder.Eq("Type", "Panel");
            var queried = collection.Find(filter);
            return queried.ToList();
        }

        public object GetDbSensorDataPanelsOnId(string dashboardId)
        {
            return "";
        }

        public object ModifyDataChartPanel(string dashboardPanelId,string gwDeviceIds, string sensorType, string chartType, string startDate, string endDate, string createdBy,  string modifiedBy, string chartName, out string msg)
        {
            msg = "ssss";
            return "";
        }
    }
}
