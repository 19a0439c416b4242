/*
 * Code-behind click handlers forward each button to a method of the view model found in
 * DataContext. A handler does nothing when DataContext is not the expected type. The export,
 * import and factory reset handlers await the view model's task.
 */
using System.Windows;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// The buttons of tab "Device Settings" (OtherConfigureViewModel).
    /// </summary>
    public partial class OtherConfigureView
    {
        /// <summary>
        /// Resolved on each click, so a DataContext that changes after load is still picked up.
        /// </summary>
        private OtherConfigureViewModel ViewModel => DataContext as OtherConfigureViewModel;

        private void DeviceOptions_Click(object sender, RoutedEventArgs e) => ViewModel?.DeviceOptions();

        private void SetCommunications_Click(object sender, RoutedEventArgs e) => ViewModel?.SetCommunications();

        private async void DoExport_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                await ViewModel.DoExport();
        }

        private async void DoImport_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                await ViewModel.DoImport();
        }

        private async void FactoryReset_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                await ViewModel.FactoryReset();
        }
    }

    public partial class DeviceOptionWindowView
    {
        private void OK_Click(object sender, RoutedEventArgs e) => (DataContext as DeviceOptionWindowViewModel)?.OK();
    }

    public partial class CommunicationWindowView
    {
        private void Close_Click(object sender, RoutedEventArgs e) => (DataContext as CommunicationWindowViewModel)?.Close();
    }
}
