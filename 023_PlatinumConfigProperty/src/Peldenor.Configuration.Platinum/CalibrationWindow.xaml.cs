/*
 * Code-behind of the calibration dialog. On load, and whenever the calibration type changes, it
 * has the CalibrationWindowViewMode refill the single point entry and both dual point entries, and
 * it shows the dual panel exactly when the non-dual controls are not visible. The buttons pass to
 * the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// User calibration (CalibrationWindowViewMode): none, 1 point, 2 point or ICE point; opened from the status panel.
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        public CalibrationWindow()
        {
            InitializeComponent();
            // The work is deferred to Loaded because InitParameters needs the DataContext, which
            // may not be set yet in the constructor.
            Loaded += (sender, e) => InitParameters();
        }

        private CalibrationWindowViewMode ViewModel => DataContext as CalibrationWindowViewMode;

        // The entry fields are cleared whenever another calibration type is chosen; give them back.
        private void InitParameters()
        {
            if (ViewModel == null)
                return;
            ViewModel.InitSinglePoint();
            ViewModel.InitDualLowPoint();
            ViewModel.InitDualHighPoint();
            // The dual panel takes the opposite of the non-dual visibility: Visible there gives
            // Collapsed here, and Collapsed or Hidden there gives Visible here.
            dualPanel.Visibility = ViewModel.NonDualCalibrationVisible == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Calibration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InitParameters();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Apply();
        }

        private void SetDualLow_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SetDualLow();
        }

        private void SetDualHigh_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SetDualHigh();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Close();
        }
    }
}
