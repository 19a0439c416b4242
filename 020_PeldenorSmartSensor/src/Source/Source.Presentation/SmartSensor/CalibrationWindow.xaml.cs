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

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            SmartSensorCalibration cal =  rb.DataContext as SmartSensorCalibration;
            (this.DataContext as CalibrationWindowViewMode).SelectedCalibration = cal;
        }
    }
}
