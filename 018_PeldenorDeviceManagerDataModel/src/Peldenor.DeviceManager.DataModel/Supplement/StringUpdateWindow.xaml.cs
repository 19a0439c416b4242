/*
 * Dialog that edits one string. The caller sets Value before showing it, and loading copies Value
 * into the text box. OK writes the text back and returns true. Cancel leaves Value untouched and
 * returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// Interaction logic for StringUpdateWindow.xaml
    /// </summary>
    public partial class StringUpdateWindow : Window
    {
        public string Value { get; set; }
        public StringUpdateWindow()
        {
            InitializeComponent();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Value = tbValue.Text;
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbValue.Text = Value;
        }
    }
}
