/*
 * Code-behind of the CN6xx system screen. System-level buttons pass to the CN6xxZonesViewModel in
 * DataContext, while per-zone buttons take their SensingZone from the clicked element's own
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxZonesView.xaml: the "System" screen of the CN6xx (the Device Manager shows it for CN6xxZonesViewModel).
    /// </summary>
    public partial class CN6xxZonesView : UserControl
    {
        public CN6xxZonesView()
        {
            InitializeComponent();
        }

        CN6xxZonesViewModel VM
        {
            get { return DataContext as CN6xxZonesViewModel; }
        }

        private void ToggleSystemState_Click(object sender, RoutedEventArgs e)
        {
            VM?.ToggleSystemState();
        }

        private void ToggleControl_Click(object sender, RoutedEventArgs e)
        {
            VM?.ToggleControl();
        }

        private void ModelSetup_Click(object sender, RoutedEventArgs e)
        {
            VM?.ModelSetup();
        }

        private void ZoneProfile_Click(object sender, RoutedEventArgs e)
        {
            // Zone buttons sit in an item template, so the clicked element's DataContext is that
            // row's zone. A click from anything else is ignored.
            var zone = (sender as FrameworkElement)?.DataContext as SensingZone;
            if (zone == null)
                return;

            // The same button toggles the zone's profile, stopping one that runs and starting one
            // that does not.
            if (zone.IsProfileRunning)
                zone.StopProfile();
            else
                zone.StartProfile();
        }

        private void ZoneSettings_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as SensingZone)?.SetDeviceSetting();
        }
    }
}
