/*
 * Shows the program's log entries in a pane and acts as the IUILogger that other code writes to.
 * Each level entry point is a replaceable delegate, and by default every delegate formats an entry
 * and passes it to Add. Add marshals the entry onto the UI thread, where the bound list keeps only
 * the newest entries.
 */
using Peldenor.Logger;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// The log pane of the workspace (Ctrl+Alt+L); its VM is the IUILogger handed to the device view models.
    /// </summary>
    public partial class LogViewer : UserControl
    {
        public LogViewer()
        {
            InitializeComponent();
            VM = new LogViewerViewModel();
            DataContext = VM;
        }

        public LogViewerViewModel VM { get; private set; }
    }

    public class LogViewerViewModel : IUILogger
    {
        /// <summary>
        /// Limit on the list: adding the 1001st entry removes the oldest one, so 1000 remain.
        /// </summary>
        private const int maxEntries = 1000;

        public LogViewerViewModel()
        {
            CreateLogAction();
        }

        public ObservableCollection<LogEntry> LogEntries { get; } = new ObservableCollection<LogEntry>();

        public Action<LogLevel, string, string> LogIt { get; set; }

        public Action<string, string> LogDebug { get; set; }

        public Action<string, string> LogInformation { get; set; }

        public Action<string, string> LogWarning { get; set; }

        public Action<string, string> LogError { get; set; }

        public Action<string, string> LogCritical { get; set; }

        public void CreateLogAction()
        {
            // The level text is the enum member's name, so an Error level is shown the same way as
            // LogError.
            LogIt = (level, source, message) => Add(level.ToString(), source, message);
            LogDebug = (source, message) => Add("Debug", source, message);
            LogInformation = (source, message) => Add("Information", source, message);
            LogWarning = (source, message) => Add("Warning", source, message);
            LogError = (source, message) => Add("Error", source, message);
            LogCritical = (source, message) => Add("Critical", source, message);
        }

        public void LoggerInformation(string source, string message)
        {
            // This goes through the current delegate, so replacing LogInformation also redirects
            // this method.
            LogInformation(source, message);
        }

        public void LoggerError(string source, string message)
        {
            LogError(source, message);
        }

        // Entries come from any thread; the list belongs to the UI thread.
        private void Add(string level, string source, string message)
        {
            var entry = new LogEntry
            {
                TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " [" + source + "]",
                Message = message
            };

            // When there is no WPF application, or no dispatcher, the entry is dropped without
            // being shown.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            // BeginInvoke queues the entry and returns at once, so callers on worker threads do
            // not wait for the UI.
            dispatcher.BeginInvoke(new Action(() =>
            {
                LogEntries.Add(entry);
                if (LogEntries.Count > maxEntries)
                    LogEntries.RemoveAt(0);
            }));
        }
    }
}
