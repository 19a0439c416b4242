/*
 * Captures the error and critical messages a device view model logs, so tests can assert that none
 * were written; every other level is discarded.
 */
using System;
using System.Collections.Concurrent;
using Peldenor.Logger;

namespace Peldenor.CN6xxZWREC.Tests
{
    /// <summary>
    /// The log pane the Device Manager hands to a device view model: keeps the errors for the assertions.
    /// </summary>
    internal sealed class TestLogger : IUILogger
    {
        /// <summary>
        /// Each entry reads "source: text"; a concurrent queue lets entries arrive from any thread
        /// while a test reads them.
        /// </summary>
        public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();

        public TestLogger()
        {
            // Assigns every delegate up front, so a view model can call any of them without
            // meeting null.
            CreateLogAction();
        }

        public Action<LogLevel, string, string> LogIt { get; set; }
        public Action<string, string> LogDebug { get; set; }
        public Action<string, string> LogInformation { get; set; }
        public Action<string, string> LogWarning { get; set; }
        public Action<string, string> LogError { get; set; }
        public Action<string, string> LogCritical { get; set; }

        public void CreateLogAction()
        {
            LogIt = (level, source, text) => { };
            LogDebug = LogInformation = LogWarning = (source, text) => { };
            LogError = LogCritical = (source, text) => Errors.Enqueue(source + ": " + text);
        }
    }
}
