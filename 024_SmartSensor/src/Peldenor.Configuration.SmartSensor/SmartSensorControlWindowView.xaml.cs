/*
 * Code-behind of the ON/OFF control editor window: Save, Delete and Cancel each call the matching
 * method of the SmartSensorControlWindowViewModel in the DataContext, and are ignored while that
 * is null or of another type.
 */
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// The ON/OFF control editor window; SensorConfigureViewModel sets its
    /// SmartSensorControlWindowViewModel.
    /// </summary>
    public partial class SmartSensorControlWindowView : Window
    {
        public SmartSensorControlWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looked up on each click rather than cached, so a later DataContext change takes effect.
        /// </summary>
        private SmartSensorControlWindowViewModel ViewModel
        {
            get { return DataContext as SmartSensorControlWindowViewModel; }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SaveControl();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.DeleteControl();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Close();
        }
    }
}
