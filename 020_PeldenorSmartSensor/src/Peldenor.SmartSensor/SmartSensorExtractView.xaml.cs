/*
 * Code-behind for the extract view that forwards its Extract Range, Extract All and Clear buttons
 * to the matching view-model methods.
 */
namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for SmartSensorExtractView.xaml
    /// </summary>
    public partial class SmartSensorExtractView
    {
        public SmartSensorExtractView()
        {
            InitializeComponent();
        }

        private SmartSensorExtractViewModel ViewModel
        {
            // Returns null when DataContext is unset or of another type, so each click handler
            // below then does nothing.
            get { return DataContext as SmartSensorExtractViewModel; }
        }

        private void ExtractRange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel?.ExtractRange();
        }

        private void ExtractAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel?.ExtractAll();
        }

        private void Clear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel?.ClearAllData();
        }
    }
}
