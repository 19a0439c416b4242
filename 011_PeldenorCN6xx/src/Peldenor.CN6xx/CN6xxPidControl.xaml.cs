/*
 * User-control form of the PID view. It keeps the device view model passed to its constructor and
 * closes its direct parent window on the button click. The load handler only returns early on a
 * null model and otherwise does nothing.
 */
using Peldenor.Sensor;
using Peldenor.Configuration.CN6xx;
using Peldenor.UISupport;
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxPidControl.xaml
    /// </summary>
    public partial class CN6xxPIDControl : UserControl
    {
        CN6xxDeviceViewModel _deviceVM;

        public CN6xxPIDControl(CN6xxDeviceViewModel vm)
        {
            _deviceVM = vm;
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_deviceVM == null) return;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).Close();
        }
    }
}
