/*
 * Code-behind for the interface connection window. It gives its view model a callback that closes
 * this window, and forwards the factory reset, save and cancel clicks to that view model; a
 * DataContext of another type makes the clicks do nothing.
 */
using Peldenor.UISupport;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    public partial class ConnectionWindowView : Window
    {
        public ConnectionWindowView(DeviceViewModel vm)
        {
            InitializeComponent();
            // The lambda is how the view model closes the window; it never holds the window
            // itself.
            DataContext = new ConnectionWindowViewModel(vm, () => this.Close());
        }

        private void FactoryReset_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ConnectionWindowViewModel)?.ConnectionFactoryReset();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ConnectionWindowViewModel)?.Save();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ConnectionWindowViewModel)?.Close();
        }
    }
}
