using System.Windows;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Manual control of the input or the PID output (ManualControlWindowViewModel); opened from the status panel.
    /// </summary>
    public partial class ManualControlWindowView : Window
    {
        public ManualControlWindowView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
