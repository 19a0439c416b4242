/*
 * Shows a window whose data context is a model built from the passed device view model, together
 * with a callback that the model can invoke to close this window.
 */
using Peldenor.UISupport;
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for InterfaceDeviceWindow.xaml
    /// </summary>
    public partial class InterfaceDeviceWindow : Window
    {
        public InterfaceDeviceWindow(DeviceViewModel vm)
        {
            InitializeComponent();

            this.DataContext = new InterfaceDeviceWindowModel(
                vm,
                () => { this.Close(); });
        }
    }
}
