/*
 * Code-behind for the calibration window that turns user actions into calls on the
 * CalibrationWindowViewMode found in the window's DataContext. Every handler casts DataContext to
 * that type, so the view model holds all calibration state and talks to the device. The
 * value-changed handlers create the target or single-point parameter on its first edit. The radio
 * buttons choose the calibration, and Apply marks the chosen parameters dirty before calling the
 * view model's Apply.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// CalibrationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        public CalibrationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fires on each edit, but InitTargetTemperature runs only while TargetTemperature is still
        /// null. Selecting another calibration sets it back to null, so the next edit looks the
        /// parameter up again.
        /// </summary>
        private void Target_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CalibrationWindowViewMode viewMode = this.DataContext as CalibrationWindowViewMode;
            if (viewMode.TargetTemperature == null)
            {
                viewMode.InitTargetTemperature();
            }
        }

        private void SinglePoint_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CalibrationWindowViewMode viewMode = this.DataContext as CalibrationWindowViewMode;
            if (viewMode.SinglePointTemperature == null)
            {
                viewMode.InitSinglePoint();
            }
        }

        private async void Apply_Click(object sender, RoutedEventArgs e)
        {
            var viewMode = this.DataContext as CalibrationWindowViewMode;
            // WriteCalibrationValue skips parameters whose IsDirty is false, so the parameter for
            // the selected type is flagged here to make sure Apply writes it.
            if (viewMode.SelectedCalibrationType == CalibrationType.TargetTemperature && viewMode.TargetTemperature != null)
                viewMode.TargetTemperature.IsDirty = true;
            if (viewMode.SelectedCalibrationType == CalibrationType.SinglePoint && viewMode.SinglePointTemperature != null)
                viewMode.SinglePointTemperature.IsDirty = true;
            // The dual-point actual values are flagged whenever both exist, whichever calibration
            // type is selected.
            if (viewMode.DualLowActual != null && viewMode.DualHighActual != null)
                viewMode.DualLowActual.IsDirty = viewMode.DualHighActual.IsDirty = true;
            await viewMode.Apply();
        }

        /// <summary>
        /// The view model triggers the capture, waits about one second, then reads the low reading
        /// back from the device.
        /// </summary>
        private async void CaptureLow_Click(object sender, RoutedEventArgs e)
        {
            await (this.DataContext as CalibrationWindowViewMode).CaptureLowReading();
        }

        private async void CaptureHigh_Click(object sender, RoutedEventArgs e)
        {
            await (this.DataContext as CalibrationWindowViewMode).CaptureHighReading();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CalibrationWindowViewMode).ApplyReset();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CalibrationWindowViewMode).Close();
        }

        /// <summary>
        /// Each radio button's own DataContext is a SmartSensorCalibration item. Assigning it to
        /// SelectedCalibration also sets the calibration type, clears the message and clears both
        /// single-value parameters.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            SmartSensorCalibration cal =  rb.DataContext as SmartSensorCalibration;
            (this.DataContext as CalibrationWindowViewMode).SelectedCalibration = cal;
        }
    }
}
