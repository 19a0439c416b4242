using System.Windows;
using System.Windows.Controls;

namespace Peldenor.SmartSensor
{
    /// <summary>
    /// Interaction logic for OthersConfigurationView.xaml
    /// </summary>
    public partial class OthersConfigurationView : UserControl
    {
        public OthersConfigurationView()
        {
            InitializeComponent();
        }
    }
}
