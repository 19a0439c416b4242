using System.Windows;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// The ZALVATIA Data Tool: opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
