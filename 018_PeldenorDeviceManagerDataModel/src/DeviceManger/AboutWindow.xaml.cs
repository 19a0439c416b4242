/*
 * Dialog that shows the running assembly's version and closes on OK.
 */
using System.Windows;

namespace Peldenor.DeviceManager
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            tbVersion.Text = "Version " + App.ApplicationInfoVersion;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
