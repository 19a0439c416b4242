using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for IRCalWin.xaml
    /// </summary>
    public partial class IRCalWindow : Window
    {
        private SensorViewModel _svm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="svm"></param>
        public IRCalWindow(SensorViewModel svm)
        {
            _svm = svm;
            InitializeComponent();
        }

        /// <summary>
        /// Apply the entered target temperature to the device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Apply(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbTargetTemp.Text))
            {
                return;
            }

            // The handler is async void, so an exception left uncaught here would not reach the
            // caller. The catch turns every failure into the message instead.
            try
            {
                // The text is parsed with the current culture. Non-numeric text throws and shows
                // the failure message.
                float temp = float.Parse(tbTargetTemp.Text);
                Parameter parameter = _svm._parameters.FirstOrDefault(o => o.Name.ToLower() == "target temperature");
                
                // If no parameter has this name, nothing is applied and no message is shown.
                if (parameter != null)
                {
                    parameter.Value = temp;
                    await _svm.ApplyParameters();
                    // This runs only after ApplyParameters completes without throwing.
                    _svm.DeviceVM.Init();
                    lbMsg.Content = "Calibration succeeded";
                }
            }
            catch
            {
                lbMsg.Content = "Calibration failed.";
            }
        }

        /// <summary>
        /// Close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
