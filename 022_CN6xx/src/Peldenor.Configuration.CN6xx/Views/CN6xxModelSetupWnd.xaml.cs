/*
 * Code-behind of the model setup dialog. Apply passes to the CN6xxModelSetupWndViewModel in
 * DataContext and does nothing for any other DataContext; Close shuts the window.
 */
using System.Windows;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxModelSetupWnd.xaml
    /// </summary>
    public partial class CN6xxModelSetupWnd : Window
    {
        public CN6xxModelSetupWnd()
        {
            InitializeComponent();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CN6xxModelSetupWndViewModel)?.Apply();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
