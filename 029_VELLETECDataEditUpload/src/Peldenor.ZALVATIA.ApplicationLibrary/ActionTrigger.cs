using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// A report schedule: which channels, when, where the CSV goes and who is mailed.
    /// </summary>
    public class ActionTrigger
    {
        public string ReportName { get; set; }
        public string ReportRepository { get; set; }

        /// <summary>
        /// Recipients, separated by ',' or ';'.
        /// </summary>
        public string Emails { get; set; }

        public TriggerType TriggerType { get; set; }
        public DateTime TriggerStartDateTime { get; set; }
        public bool Enabled { get; set; }
        public ObjectCollection<ReportDevice> ReportDeviceList { get; set; } = new ObjectCollection<ReportDevice>();
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// The channels in the report, separated by ','.
        /// </summary>
        [JsonIgnore]
        public string Description
        {
            get { return string.Join(",", (ReportDeviceList ?? new ObjectCollection<ReportDevice>()).Select(d => string.IsNullOrEmpty(d.DeviceAlias) ? d.ToString() : d.DeviceAlias)); }
        }

        /// <summary>
        /// Milliseconds between two runs (a day for a one-time report): the longest a report may take to build.
        /// </summary>
        [JsonIgnore]
        public long Period
        {
            get
            {
                switch (TriggerType)
                {
                    case TriggerType.WeeklyMonitor:
                        return (long)TimeSpan.FromDays(7).TotalMilliseconds;
                    case TriggerType.MonthlyMonitor:
                        return (long)TimeSpan.FromDays(31).TotalMilliseconds;
                    default:
                        return (long)TimeSpan.FromDays(1).TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// The data time range of the current run.
        /// </summary>
        [JsonIgnore]
        public TimerState TimerState { get; set; } = new TimerState();

        /// <summary>
        /// The channels still to be read by the current run.
        /// </summary>
        [JsonIgnore]
        public ConcurrentQueue<ReportDevice> ReportDeviceQueque { get; set; } = new ConcurrentQueue<ReportDevice>();

        [JsonIgnore]
        public CancellationTokenSource TokenSource { get; set; }
    }

    public class TimerState
    {
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
    }
}
