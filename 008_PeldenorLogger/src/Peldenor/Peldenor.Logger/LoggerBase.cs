/*
 * Shared base for the loggers. The constructor stores the application name and event id, and
 * subclasses implement the single-string LogIt, guarded by lockObj. The exception overload
 * flattens the message, the exception message and both stack traces into one string.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

namespace Peldenor.Logger
{
    public abstract class LoggerBase
    {
        protected readonly object lockObj = new object(); // Synchronization Lock By Application For Logging


        public LoggerBase()
        {
        }
        public LoggerBase(string app, int eventId)
        {
            ApplicationName = app;
            EventId = eventId;
        }

        public string ApplicationName { get; private set; }

        public int EventId { get; private set; }

        public abstract void LogIt(string message);


        public void LogIt(string message, Exception e)
        {
            LogIt(message + " " + e?.Message + " " +
                  "\r\n " + e?.StackTrace + " - " + e?.InnerException?.StackTrace);
        }

        /// <summary>
        /// Only formats and writes nothing: returns a local-time stamped line tagged with the level
        /// name and ending in CRLF.
        /// </summary>
        public static string LogIt(LogLevel logLevel, string source, string message)
        {
            return $"{DateTime.Now.ToString("yyyyMMddHHmmss.fff", CultureInfo.InvariantCulture)} [{logLevel}] - {source}: {message}\r\n";
        }
    }
}
