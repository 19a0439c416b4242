/*
 * Exercises measurement, alarm, event and dashboard storage against the MongoDB server that the
 * class fixture starts once for the whole class. Each test uses a random device id or dashboard
 * name, so data from earlier runs in the shared database does not match its queries. Results come
 * back as JSON text, which Parse turns into a BsonArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Xunit;

namespace Peldenor.DataStore.Tests
{
    public class DataStoreTests : IClassFixture<MongoStandIn>
    {
        /// <summary>
        /// GetMeasurements takes its range as local-time strings in this fixed format, so UTC times
        /// are converted first; the invariant culture keeps the separators fixed.
        /// </summary>
        private static string Local(DateTime utc)
        {
            return utc.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static BsonArray Parse(string json)
        {
            return BsonSerializer.Deserialize<BsonArray>(json);
        }

        [Fact]
        public void MeasurementsAreStoredAndReadBackWithinTheTimeRange()
        {
            var device = new Device { ID = "dev" + Guid.NewGuid().ToString("N").Substring(0, 6) };
            // t0 is cut to a whole second, so the second-resolution range strings match it
            // exactly, and it is set 5 minutes back.
            var t0 = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc).AddMinutes(-5);
            // Samples 1, 2 and 3 fall at +1 to +3 s, inside the 10 s window; 100 at +60 s falls
            // only inside the 2-minute window used later.
            var values = new[] { 1f, 2f, 3f, 100f };
            var offsets = new[] { 1, 2, 3, 60 };
            for (int i = 0; i < values.Length; i++)
            {
                DeviceMeasurements.Instance.SaveMeasurements(device, new Dictionary<string, List<MeasuredValue>>
                {
                    { "Temp", new List<MeasuredValue> { new MeasuredValue { Value = values[i], Timestamp = t0.AddSeconds(offsets[i]).Ticks } } }
                });
            }
            DeviceMeasurements.Instance.UpdateMeasurementsMetaData(device, new Dictionary<string, List<MeasurementMetaExt>>
            {
                { "Temp", new List<MeasurementMetaExt> { new MeasurementMetaExt { DeviceID = device.ID, Source = "Temp", Channel = "0", Name = "probe", Type = "Temperature", Unit = "C" } } }
            });

            var readings = Parse(DeviceMeasurements.Instance.GetMeasurements(device.ID, Local(t0), Local(t0.AddSeconds(10))));
            // Each result holds a "v" document whose "_v" array lists points with value V and
            // timestamp T in ticks; "k" holds the metadata as JSON text.
            var points = readings.Single()["v"]["_v"].AsBsonArray;
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, points.Select(p => p["V"].ToDouble()));
            Assert.Equal(t0.AddSeconds(1).Ticks, (long)points[0]["T"].ToDouble());
            Assert.Contains("\"Unit\":\"C\"", readings.Single()["k"].AsString);

            // Over 10 s: low 1, high 3, avg (1+2+3)/3 = 2.
            var stats = Parse(DeviceMeasurements.Instance.GetMeasurementStatistics(device.ID, "Temp", 0, t0.Ticks, t0.AddSeconds(10).Ticks)).Single();
            Assert.Equal(1.0, stats["low"].ToDouble());
            Assert.Equal(3.0, stats["high"].ToDouble());
            Assert.Equal(2.0, stats["avg"].ToDouble());
            // Widening to two minutes takes in the +60 s sample, so high becomes 100.
            var all = Parse(DeviceMeasurements.Instance.GetMeasurementStatistics(device.ID, "Temp", 0, t0.Ticks, t0.AddMinutes(2).Ticks)).Single();
            Assert.Equal(100.0, all["high"].ToDouble());
        }

        [Fact]
        public void AlarmsAndEventsAreStoredAndFoundByDeviceAndTime()
        {
            var device = new Device { ID = "evt" + Guid.NewGuid().ToString("N").Substring(0, 6) };
            var t = DateTime.UtcNow.Ticks;
            DeviceEvents.Instance.SaveDeviceAlarm(device, new MeasurementAlarmEvent { DeviceID = device.ID, Source = "Temp", Channel = "0", Event = "Alarm", Message = "above 40", Timestamp = t });
            // A second alarm, an hour older and on another source, exercises both the time-range
            // filter and the source filter.
            DeviceEvents.Instance.SaveDeviceAlarm(device, new MeasurementAlarmEvent { DeviceID = device.ID, Source = "Level", Channel = "0", Event = "Alarm", Message = "old", Timestamp = t - TimeSpan.TicksPerHour });
            DeviceEvents.Instance.SaveDeviceEvents(device, new PeldenorDeviceEvent { DeviceID = device.ID, Source = device.ID, Event = "Running", Timestamp = t });

            // A ±1 minute window keeps only the Temp alarm.
            var alarms = Parse(DeviceEvents.Instance.GetDeviceAlarms(device.ID, null, t - TimeSpan.TicksPerMinute, t + TimeSpan.TicksPerMinute));
            var alarm = Assert.Single(alarms).AsBsonDocument;
            Assert.Equal("Temp", alarm["Source"].AsString);
            Assert.Equal("above 40", alarm["Message"].AsString);
            Assert.Equal(2, Parse(DeviceEvents.Instance.GetDeviceAlarms(device.ID, null, t - 2 * TimeSpan.TicksPerHour, t + TimeSpan.TicksPerSecond)).Count);
            // Level is filtered for within the last minute, but its alarm is an hour old, so
            // nothing is found.
            Assert.Empty(Parse(DeviceEvents.Instance.GetDeviceAlarms(device.ID, "Level", t - TimeSpan.TicksPerMinute, t + TimeSpan.TicksPerSecond)));

            var events = Parse(DeviceEvents.Instance.GetDeviceEvents(device.ID, null, t - TimeSpan.TicksPerSecond, t + TimeSpan.TicksPerSecond));
            Assert.Equal("Running", Assert.Single(events)["Event"].AsString);
        }

        [Fact]
        public void DashboardAndPanelRoundTrip()
        {
            var name = "dash" + Guid.NewGuid().ToString("N");
            string msg;
            // On success a list holding the stored document comes back; a repeat with the same
            // name returns false and sets msg.
            var added = (List<BsonDocument>)DashboardManager.Instance.AddNewDashboard(name, "me@example.org", "{\"w\":1}", "me", out msg);
            var id = Assert.Single(added)["_id"].AsObjectId.ToString();
            Assert.Equal(false, DashboardManager.Instance.AddNewDashboard(name, "me@example.org", "{}", "me", out msg));
            Assert.Equal("Dashboard with same name exists.", msg);
            Assert.Contains(((List<BsonDocument>)DashboardManager.Instance.GetDashboardsOnUser("me@example.org")), d => d["Name"] == name);

            DashboardManager.Instance.UpdateDashboardsOnId(id, "{\"w\":2}");
            Assert.Equal("{\"w\":2}", ((List<BsonDocument>)DashboardManager.Instance.GetDashboardsOnId(id)).Single()["Content"].AsString);

            // Two calls with the same panel id leave one panel whose content holds the second
            // channel, "1".
            DashboardManager.Instance.ModifySensorDataPanel(name + "p", "dev1", "Temp", "0", out msg);
            DashboardManager.Instance.ModifySensorDataPanel(name + "p", "dev1", "Temp", "1", out msg);
            var panel = ((List<BsonDocument>)DashboardManager.Instance.GetSensorDataPanelOnId(name + "p")).Single();
            Assert.Equal("{\"deviceid\":\"dev1\",\"source\":\"Temp\",\"channel\":\"1\"}", panel["Content"].AsString);

            Assert.True(DashboardManager.Instance.DeleteDashboard(id));
            Assert.Empty((List<BsonDocument>)DashboardManager.Instance.GetDashboardsOnId(id));
        }
    }
}
