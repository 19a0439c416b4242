/*
 * Writes every message to the Windows Application event log as an Error entry, with the
 * application name as source and the event id given at construction.
 */
using System.Diagnostics;

namespace Peldenor.Logger
{
    public class EventLogger : LoggerBase
    {
        private const string logName = "Application";

        private EventLog eventLog { get; set; }



        public EventLogger(string applicationName, int eventId)
            : base(applicationName, eventId)
        {
            // A source can only be registered while absent, so it is created once here and mapped
            // to the Application log.
            if (!EventLog.SourceExists(applicationName))
                EventLog.CreateEventSource(applicationName, logName);

            eventLog = new EventLog(logName);
            eventLog.Source = applicationName;
        }

        public override void LogIt(string message)
        {
            lock (lockObj)
                eventLog.WriteEntry(message, EventLogEntryType.Error, EventId);
        }
    }
}
