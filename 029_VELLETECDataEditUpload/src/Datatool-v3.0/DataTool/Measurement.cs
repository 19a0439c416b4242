using MongoDB.Bson.Serialization.Attributes;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// A channel as stored in Measurements_Meta {Device, Source, Channel, Name, Type, Unit, FirstTimeStamp, LastTimeStamp};
    /// LastUpdate and TotalDataPoints are filled in by the tool.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class Measurement
    {
        public string Device { get; set; }
        public string Source { get; set; }
        public string Channel { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// Ticks (UTC) of the last reading.
        /// </summary>
        public long LastTimeStamp { get; set; }

        [BsonIgnore]
        public string LastUpdate { get; set; }

        [BsonIgnore]
        public int TotalDataPoints { get; set; }
    }
}
