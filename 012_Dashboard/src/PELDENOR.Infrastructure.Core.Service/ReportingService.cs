/*
 * Arms one-shot timers for the enabled report schedules. When a timer fires, it hands the schedule
 * to Reporting to build and send the report. Start loads the schedules, gives them all one shared
 * CancellationTokenSource and calls Schedule for each. Schedule turns a trigger time into a Timer,
 * and Run, called from that timer, fills the trigger's device queue and time window, waits for the
 * send, then schedules the next occurrence of a recurring trigger. Stop cancels the token and
 * disposes every armed timer, so Start begins from an empty timer list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Peldenor.Logger;
using Peldenor.ZALVATIA.ApplicationLibrary;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// Runs the report schedules saved by the Datatool (ReportScheduler): at each trigger time Reporting builds the
    /// CSV of the schedule's channels and mails it.
    /// </summary>
    public class ReportingService : PeldenorServiceBase
    {
        private readonly Reporting _reporting;
        /// <summary>
        /// Every timer armed since the last Stop, fired or not; it is locked because timer
        /// callbacks add to it from pool threads.
        /// </summary>
        private readonly List<Timer> _timers = new List<Timer>();
        /// <summary>
        /// Shared by all triggers of one Start; cancelling it stops pending runs and their
        /// rescheduling.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        public ReportingService(string serviceName)
            : base(serviceName)
        {
            _reporting = new Reporting
            {
                FileLogger = new PeldenorReportLogger("Peldenor.Reporting", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "peldenor.report.log.txt"))
            };
            // Without an event log the service still runs; only a warning is logged.
            try
            {
                _reporting.EventLogger = new EventLogger(PeldenorCoreService.SoftwareName, 0);
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Warn("Reporting: no event log: " + ex.Message);
            }
        }

        /// <summary>
        /// The reporting contract (SendReport, SendReportAsync, SendReportStateAsync).
        /// </summary>
        public IReportingService Reporting
        {
            get { return _reporting; }
        }

        public override bool Start()
        {
            // Disposes the previous run's timers so that a restart (Reset calls Start) does not
            // arm the schedules twice.
            Stop();
            var scheduler = new ReportScheduler();
            scheduler.LoadReportSchedule();
            _tokenSource = new CancellationTokenSource();
            foreach (var trigger in scheduler.Schedules.Where(t => t.Enabled))
            {
                trigger.TokenSource = _tokenSource;
                Schedule(trigger, trigger.TriggerStartDateTime);
            }
            SetState(ServiceStates.STARTED);
            // The count is of armed timers, so a one-time schedule already past is not included.
            PeldenorLogger.Instance.Info(string.Format("Reporting service started with {0} schedule(s) from {1}", _timers.Count, ReportScheduler.FilePath));
            return true;
        }

        public override bool Stop()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
            }
            lock (_timers)
            {
                _timers.ForEach(t => t.Dispose());
                _timers.Clear();
            }
            SetState(ServiceStates.STOPPED);
            return true;
        }

        public override bool Reset()
        {
            return Start();
        }

        public override void Dispose()
        {
            Stop();
            _reporting.Dispose();
        }

        /// <summary>
        /// Runs the trigger at the time; a recurring one whose time has passed at its next time, a past one-time one never.
        /// </summary>
        private void Schedule(ActionTrigger trigger, DateTime at)
        {
            // Recurring triggers move forward in whole periods until they lie in the future; e.g.
            // a daily one due at 08:00 two days ago, started at 10:00 today, becomes 08:00
            // tomorrow.
            if (trigger.TriggerType != TriggerType.OnetimeMonitor)
            {
                while (at < DateTime.Now)
                {
                    at = Next(trigger.TriggerType, at);
                }
            }
            else if (at < DateTime.Now.AddSeconds(-1))
            {
                // A one-time trigger more than a second late is dropped; one up to a second late
                // runs at once, as due clamps to 0.
                return;
            }
            var due = (long)Math.Max(0, (at - DateTime.Now).TotalMilliseconds);
            // Timer accepts at most uint.MaxValue - 1 ms (about 49.7 days); a longer wait arms for
            // that maximum, then calls Schedule again with the same time, which recomputes what is
            // left.
            var rearm = due > uint.MaxValue - 1L;
            lock (_timers)
            {
                _timers.Add(new Timer(_ => { if (rearm) Schedule(trigger, at); else Run(trigger, at); }, null, rearm ? uint.MaxValue - 1L : due, Timeout.Infinite));
            }
        }

        private void Run(ActionTrigger trigger, DateTime at)
        {
            // A timer that fires after Stop does nothing.
            if (trigger.TokenSource.IsCancellationRequested)
            {
                return;
            }
            var devices = trigger.ReportDeviceList ?? new ObjectCollection<ReportDevice>();
            trigger.ReportDeviceQueque = new ConcurrentQueue<ReportDevice>(devices);
            // The report window runs from DataBegin up to this trigger time.
            trigger.TimerState = new TimerState { StartDateTime = DataBegin(devices, trigger.CreatedAt), EndDateTime = at };
            // Blocks the timer thread until the send finishes, so the next occurrence is computed
            // afterwards, from the scheduled time rather than the finish time.
            _reporting.SendReportStateAsync(trigger).Wait();
            if (trigger.TriggerType != TriggerType.OnetimeMonitor && !trigger.TokenSource.IsCancellationRequested)
            {
                Schedule(trigger, Next(trigger.TriggerType, at));
            }
        }

        /// <summary>
        /// The earliest last reading of the channels when the schedule was made, else the schedule's creation.
        /// </summary>
        private static DateTime DataBegin(IEnumerable<ReportDevice> devices, DateTime createdAt)
        {
            var begin = createdAt;
            foreach (var device in devices)
            {
                DateTime last;
                // A reading time that does not parse is ignored; e.g. created 10 May with readings
                // of 2 May and 8 May, the window begins at 2 May.
                if (DateTime.TryParse(device.LastReadingDateTime, out last) && last < begin)
                {
                    begin = last;
                }
            }
            return begin;
        }

        private static DateTime Next(TriggerType type, DateTime at)
        {
            switch (type)
            {
                case TriggerType.WeeklyMonitor:
                    return at.AddDays(7);
                // AddMonths clamps to the month's end: the 31st of January gives the 28th of
                // February in a non-leap year, and later months keep the 28th.
                case TriggerType.MonthlyMonitor:
                    return at.AddMonths(1);
                // Any other recurring type repeats daily.
                default:
                    return at.AddDays(1);
            }
        }
    }
}
