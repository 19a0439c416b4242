/*
 * Code-behind for a user control that shows alarm settings in a property grid. It keeps the device
 * view model given to its constructor and expands the grid on load only when that model is not
 * null. Either button handler closes the window that is the control's direct parent.
 */
using Peldenor.Configuration.CN6xx;
using Peldenor.UISupport;
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxAlarmControl.xaml
    /// </summary>
    public partial class CN6xxAlarmControl : UserControl
    {
        CN6xxDeviceViewModel _deviceVM;

        public CN6xxAlarmControl(CN6xxDeviceViewModel vm)
        {
            _deviceVM = vm;
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_deviceVM == null) return;
            alarmPropertyGrid.ExpandAllProperties();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).Close();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).Close();
        }
    }
}
