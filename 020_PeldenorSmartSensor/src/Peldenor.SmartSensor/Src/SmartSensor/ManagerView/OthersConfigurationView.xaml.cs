/*
 * Code-behind for a configuration panel that routes each button click to one method of the
 * OthersConfigurationViewModel in its DataContext: export, import, firmware update, connection
 * settings and security settings. Every handler does nothing when the DataContext is not that view
 * model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for OthersConfigurationView.xaml
    /// </summary>
    public partial class OthersConfigurationView : UserControl
    {
        public OthersConfigurationView()
        {
            InitializeComponent();
        }

        private OthersConfigurationViewModel ViewModel
        {
            get { return DataContext as OthersConfigurationViewModel; }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ExportConfiguration();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ImportConfiguration();
        }

        private void Firmware_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.UpdateFirmware(false);
        }

        /// <summary>
        /// Calls the same UpdateFirmware as Firmware_Click and differs only by passing true instead
        /// of false.
        /// </summary>
        private void InterfaceFirmware_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.UpdateFirmware(true);
        }

        private void Connection_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.OpenConnectionSettings();
        }

        private void Security_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.OpenSecuritySettings();
        }
    }
}
