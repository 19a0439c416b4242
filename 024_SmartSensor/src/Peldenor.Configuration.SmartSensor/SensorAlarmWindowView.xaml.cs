/*
 * Code-behind of the alarm editor window: each button click calls the matching method of the
 * SensorAlarmWindowViewModel in the DataContext. A click does nothing while no such view model is
 * set.
 */
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// The alarm editor window; SensorConfigureViewModel sets its SensorAlarmWindowViewModel.
    /// </summary>
    public partial class SensorAlarmWindowView : Window
    {
        public SensorAlarmWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the DataContext on every call, so a view model assigned after construction is
        /// found; the as cast yields null instead of throwing for any other type.
        /// </summary>
        private SensorAlarmWindowViewModel ViewModel
        {
            get { return DataContext as SensorAlarmWindowViewModel; }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.AddFunction();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.DeleteFunction();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SaveAlarms();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Close();
        }
    }
}
