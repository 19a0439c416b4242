using Peldenor.UISupport;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    public partial class ConnectionWindowView : Window
    {
        public ConnectionWindowView(DeviceViewModel vm)
        {
            InitializeComponent();
            DataContext = new ConnectionWindowViewModel(vm, () => this.Close());
        }
    }
}
