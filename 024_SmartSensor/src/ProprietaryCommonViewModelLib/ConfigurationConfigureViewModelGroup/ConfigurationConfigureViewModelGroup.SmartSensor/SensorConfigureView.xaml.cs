/*
 * Code-behind for the sensor configuration view. It expands the property grid fully on load and
 * whenever its selected object changes. It forwards button clicks to the SensorConfigureViewModel
 * found in its DataContext.
 */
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

        private SensorConfigureViewModel ViewModel
        {
            get { return DataContext as SensorConfigureViewModel; }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SaveSettings();
        }

        /// <summary>
        /// Calibrate, Alarms and Tare act only when the selected item is a SensorViewModel, and
        /// Control only for an OutputViewModel. Any other selection, or no view model, does
        /// nothing.
        /// </summary>
        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.SelectedConfigurableViewModel is SensorViewModel)
                ViewModel.Calibrate();
        }

        private void Alarms_Click(object sender, RoutedEventArgs e)
        {
            (ViewModel?.SelectedConfigurableViewModel as SensorViewModel)?.OpenAlarm();
        }

        private void Control_Click(object sender, RoutedEventArgs e)
        {
            (ViewModel?.SelectedConfigurableViewModel as OutputViewModel)?.OpenONOFF();
        }

        private void Tare_Click(object sender, RoutedEventArgs e)
        {
            (ViewModel?.SelectedConfigurableViewModel as SensorViewModel)?.ApplyTARE();
        }

        private void configurePropertyGrid_SelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            configurePropertyGrid.ExpandAllProperties();
        }
    }
}
