/*
 * Code-behind for the settings view. While the control is loaded, it shows the device view model's
 * ConnectedDevices and refreshes that list on a UI-thread timer; each button forwards to
 * ZWRECSettingViewModel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Peldenor.Configuration.ZWREC
{
    /// <summary>
    /// Interaction logic for ZWRECSettingView.xaml
    /// </summary>
    public partial class ZWRECSettingView : UserControl
    {
        // The device view model refills its end-device list on a timer thread: the list shows a copy taken every 2 s.
        private readonly DispatcherTimer _endDeviceTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public ZWRECSettingView()
        {
            InitializeComponent();
            _endDeviceTimer.Tick += (s, e) => ShowEndDevices();
        }

        /// <summary>
        /// Null when DataContext is not a ZWRECSettingViewModel, and the handlers then do nothing.
        /// </summary>
        ZWRECSettingViewModel VM
        {
            get { return DataContext as ZWRECSettingViewModel; }
        }

        private void ShowEndDevices()
        {
            // A new array is bound on each call, replacing the whole list; a null anywhere in the
            // chain clears the list.
            endDevices.ItemsSource = VM?.DeviceVM?.ConnectedDevices?.ToArray();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the list at once instead of after the first tick.
            ShowEndDevices();
            _endDeviceTimer.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _endDeviceTimer.Stop();
        }

        private void UpdateNetwork_Click(object sender, RoutedEventArgs e)
        {
            VM?.UpdateNetwork();
        }

        private void ResetDefault_Click(object sender, RoutedEventArgs e)
        {
            VM?.ResetDefault();
        }

        /// <summary>
        /// Awaited so the ping result appears once a reply or the 1 s timeout arrives, without
        /// blocking the UI.
        /// </summary>
        private async void Ping_Click(object sender, RoutedEventArgs e)
        {
            if (VM != null)
                await VM.PingDeviceIP();
        }

        private void HomePage_Click(object sender, RoutedEventArgs e)
        {
            VM?.HomePage();
        }
    }
}
