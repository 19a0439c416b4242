using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for SensorConfigureView.xaml
    /// </summary>
    public partial class SensorConfigureView : UserControl
    {
        public SensorConfigureView()
        {   
         
            InitializeComponent();       
            Loaded += SensorConfigureView_Loaded;
        }

        private void SensorConfigureView_Loaded(object sender, RoutedEventArgs e)
        {
            configurePropertyGrid.ExpandAllProperties();
        }

        private void configurePropertyGrid_SelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            configurePropertyGrid.ExpandAllProperties();
        }
    }
}
