using Peldenor.Sensor;
using System.Reflection;
using System.Windows;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// The Device Manager: opens the workspace (WorkspaceView) as the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The workspace window (set by its constructor); its log pane is the logger of the whole program.
        /// </summary>
        public static WorkspaceView Container { get; set; }

        public static string ApplicationInfoVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow = new WorkspaceView();
            SDKLogger.Instance.ErrorLogHandler = msg => Container?.logViewer?.VM?.LogError("SDK", msg);
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Stops the port monitor and the refresh timer and closes the device connections.
            (Container?.DataContext as WorkspaceViewModel)?.Dispose();
            base.OnExit(e);
        }
    }
}
