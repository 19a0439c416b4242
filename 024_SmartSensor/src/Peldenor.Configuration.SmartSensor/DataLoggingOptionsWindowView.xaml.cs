/*
 * Code-behind for the data-logging options window. It creates the view model with a callback that
 * closes this window.
 */
using Peldenor.UISupport;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for DataLoggingOptionsWindowView.xaml
    /// </summary>
    public partial class DataLoggingOptionsWindowView : Window
    {
        public DataLoggingOptionsWindowView(DeviceViewModel vm)
        {
            InitializeComponent();
            DataContext = new DataLoggingOptionsWindowViewModel(vm, () => this.Close());
        }
    }
}
