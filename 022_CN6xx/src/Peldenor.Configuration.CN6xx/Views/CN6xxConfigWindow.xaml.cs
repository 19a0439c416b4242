/*
 * Code-behind of the zone settings dialog. It forwards each button and property grid event to the
 * CN6xxConfigWindowViewModel in DataContext and disposes that view model when the window closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxConfigWindow.xaml: the settings dialog of one zone.
    /// </summary>
    public partial class CN6xxConfigWindow : Window
    {
        public CN6xxConfigWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null when no DataContext is set or it has another type, which makes every
        /// handler below do nothing.
        /// </summary>
        CN6xxConfigWindowViewModel VM
        {
            get { return DataContext as CN6xxConfigWindowViewModel; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The PID tab is hidden for zones without a PID loop: open on the first tab shown.
            tabs.SelectedItem = tabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Expanding every property shows the nested alarm output settings without the user opening
        /// each one.
        /// </summary>
        private void AlarmGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as PropertyGrid)?.ExpandAllProperties();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Disposing on Closed releases the view model's PID part along with its base
            // resources.
            VM?.Dispose();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            VM?.Close();
        }

        private void PIDApply_Click(object sender, RoutedEventArgs e)
        {
            // PID is null for zones without a PID loop, so the PID handlers do nothing for those
            // zones.
            VM?.PID?.Apply();
        }

        private void PIDAutoTune_Click(object sender, RoutedEventArgs e)
        {
            VM?.PID?.TuningFunc();
        }

        private void PIDAddSegment_Click(object sender, RoutedEventArgs e)
        {
            VM?.PID?.AddSegment();
        }

        private void PIDDeleteSegment_Click(object sender, RoutedEventArgs e)
        {
            VM?.PID?.DeleteSegment();
        }

        private void PIDGeneral_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // Any value changed in the general PID grid makes the view model recompute its
            // segments.
            VM?.PID?.UpdatePidSegments();
        }

        private void ScalingSet_Click(object sender, RoutedEventArgs e)
        {
            // The view model always creates Scaling and Alarm in its constructor, so only VM needs
            // the null check.
            VM?.Scaling.SetScalingFactors();
        }

        private void AlarmSet_Click(object sender, RoutedEventArgs e)
        {
            VM?.Alarm.SetAlarm();
        }
    }
}
