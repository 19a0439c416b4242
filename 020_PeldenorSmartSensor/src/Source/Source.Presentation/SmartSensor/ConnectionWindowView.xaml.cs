/*
 * Window that builds a ConnectionWindowViewModel from the given device view model, hands it a
 * callback that closes this window, and uses it as DataContext.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Peldenor.SmartSensor
{
    /// <summary>
    /// ConnectionWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectionWindowView : Window
    {
        public ConnectionWindowView(UISupport.DeviceViewModel vm)
        {
            InitializeComponent();
            ConnectionWindowViewModel viewModel = new ConnectionWindowViewModel(vm, () => this.Close());
            this.DataContext = viewModel;
        }
    }
}
