using System.Collections.Generic;

namespace Peldenor.Infrastructure.ServiceManager
{
    /// <summary>
    /// Number of events (alarms, exceptions) of one device source.
    /// </summary>
    public class EventCounts
    {
        public string DeviceID { get; set; }

        public string Source { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Values over time of one device source.
    /// </summary>
    public class TimedValues
    {
        public string DeviceID { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance can be filled without a null check.
        /// </summary>
        public List<TimeValue> Values { get; set; } = new List<TimeValue>();
    }

    /// <summary>
    /// One point of a TimedValues series; the value is kept as text.
    /// </summary>
    public class TimeValue
    {
        public long Time { get; set; }

        public string Value { get; set; }
    }
}
