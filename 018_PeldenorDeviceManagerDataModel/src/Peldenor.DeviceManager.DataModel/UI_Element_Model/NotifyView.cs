/*
 * Raises PropertyChanged on the WPF application dispatcher so that handlers run on the UI thread.
 * Log entry types build on it, and the collapsible one holds nested entries.
 */
using System.ComponentModel;
using System.Windows;

namespace Peldenor.DeviceManager
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // BeginInvoke only queues the call, so handlers run later than the change. The handler
            // list is read when the queued call runs. This throws if Application.Current is null.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }));
        }
    }

    public class LogEntry : PropertyChangedBase
    {
        /// <summary>
        /// These auto-properties never call OnPropertyChanged, so changing them after binding does
        /// not refresh the UI.
        /// </summary>
        public string TimeStamp { get; set; }
        public string Message { get; set; }
        public LogEntry()
        {}
    }

    public class CollapsibleLogEntry : LogEntry
    {
        public System.Collections.Generic.List<LogEntry> Contents { get; set; }
        public CollapsibleLogEntry() : base()
        {}
    }

}
