/*
 * Code-behind for the onboarding wizard window that forwards the wizard's Next and Finish events
 * to the OnboardingWindowViewModel in its DataContext. Either handler does nothing when the
 * DataContext is some other type.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for OnboardingWindowView.xaml
    /// </summary>
    public partial class OnboardingWindowView : Window
    {
        public OnboardingWindowView()
        {
            InitializeComponent();
        }

        private void Wizard_Finish(object sender, CancelRoutedEventArgs e)
        {
            OnboardingWindowViewModel vm = (this.DataContext as OnboardingWindowViewModel);

            if (vm == null)
            {
                return;
            }

            vm.FinishWizard();
        }

        private void Wizard_Next(object sender, CancelRoutedEventArgs e)
        {
            OnboardingWindowViewModel vm = (this.DataContext as OnboardingWindowViewModel);

            if (vm == null)
            {
                return;
            }

            // Next is forwarded only after the view model has built both ID lists, which first
            // happens on a timer tick or a refresh.
            if (vm.NetworkIds == null || vm.DeviceIds == null)
            {
                return;
            }
            
            vm.Next();
        }
    }
}
