/*
 * Window form of the alarm settings view. It stores the device view model passed in and expands
 * every property of the alarm grid on load when that model is not null. Either button handler
 * closes the window itself.
 */
using System.Windows.Controls;

namespace Peldenor.CN6xx
{
    using System.Windows;
    using Peldenor.Configuration.CN6xx;
    using Peldenor.UISupport;

    /// <summary>
    /// Interaction logic for CN6xxAlarmWindow.xaml
    /// </summary>
    public partial class CN6xxAlarmWindow : Window
    {
        CN6xxDeviceViewModel _deviceVM;

        public CN6xxAlarmWindow(CN6xxDeviceViewModel vm)
        {
            _deviceVM = vm;
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_deviceVM == null) return;
            alarmPropertyGrid.ExpandAllProperties();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
