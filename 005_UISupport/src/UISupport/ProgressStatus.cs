/*
 * Tracks the time elapsed since the start time stored in DateTime, together with a result counter.
 * It checks the elapsed time against a timeout in minutes and formats both for display.
 */
using System;

namespace Peldenor.UISupport
{
    public class ProgressStatus
    {
        public int Progress { get; set; }

        public DateTime DateTime { get; set; }

        public TimeSpan ElapsedSpan { get; set; }

        public int Counter { get; set; }

        /// <summary>
        /// Elapsed time is now minus DateTime, so DateTime must hold the start time. With a start
        /// 12 minutes ago and the default timeout of 10, 12 &gt;= 10 returns true. The count is
        /// stored for the text methods.
        /// </summary>
        public bool UpdateStatusCheckTimeout(int count, int timeout = 10)
        {
            long ticks = DateTime.Now.Ticks - DateTime.Ticks;
            ElapsedSpan = new TimeSpan(ticks);
            Counter = count;
            return ElapsedSpan.TotalMinutes >= timeout;
        }

        /// <summary>
        /// Same check, but the counter takes its value from Progress.
        /// </summary>
        public bool UpdateStatusCheckTimeout(int timeout = 10)
        {
            long ticks = DateTime.Now.Ticks - DateTime.Ticks;
            ElapsedSpan = new TimeSpan(ticks);
            Counter = Progress;
            return ElapsedSpan.TotalMinutes >= timeout;
        }

        /// <summary>
        /// The formatters print only the Hours, Minutes and Seconds components, so whole days are
        /// dropped: 25 hours 3 minutes shows as 01:03:00. They show the span from the last
        /// UpdateStatusCheckTimeout call.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Elapsed Time: {0}:{1}:{2}\r\nResults: {3}", ElapsedSpan.Hours.ToString("D2"), ElapsedSpan.Minutes.ToString("D2"), ElapsedSpan.Seconds.ToString("D2"), Counter);
        }

        public string ToCustomizedString(string content)
        {
            return string.Format("Elapsed Time: {0}:{1}:{2}\r\n{3}: {4}", ElapsedSpan.Hours.ToString("D2"), ElapsedSpan.Minutes.ToString("D2"), ElapsedSpan.Seconds.ToString("D2"), content, Counter);
        }

        public string ToNoCounterCustomizedString(string content)
        {
            return "Elapsed Time: " + ElapsedSpan.Hours.ToString("D2") + ":" + ElapsedSpan.Minutes.ToString("D2") + ":" + ElapsedSpan.Seconds.ToString("D2") + "\r\n" + content;
        }

        public string ToTimerString()
        {
            return "Elapsed Time: " + ElapsedSpan.Hours.ToString("D2") + ":" + ElapsedSpan.Minutes.ToString("D2") + ":" + ElapsedSpan.Seconds.ToString("D2");
        }

        public string ToProgressBar(string content)
        {
            return content ?? "";
        }
    }
}
