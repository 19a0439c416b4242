/*
 * Code-behind for the main workspace window, connecting its controls to a WorkspaceViewModel that
 * it creates and sets as the DataContext. The constructor registers the window as App.Container,
 * which is how the logging calls here reach its log viewer. On load, settings and the device
 * library are awaited before port discovery starts. Button handlers either call the view model or
 * open modal dialogs owned by the main window. A manual refresh scans serial ports on a background
 * task while the port monitor's timer is paused.
 */
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.CodeDom;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// Interaction logic for WorkspaceView.xaml
    /// </summary>
    public partial class WorkspaceView : Window
    {
        public WorkspaceView()
        {
            InitializeComponent();

            // The logging calls below go through App.Container?.logViewer, so this assignment is
            // what lets them write to this window's log viewer.
            App.Container = this;

            DataContext = new WorkspaceViewModel();
            // Drives the Ctrl+Alt+L toggle of the log pane.
            KeyUp += OnWindowKeyUP;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell's default handler, and marks the event
            // handled so no further navigation is attempted.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Awaited first, so discovery starts only after any registration dialog has closed and
            // SetDeviceStatus has updated the auto-scan flags.
            await LoadSettings();

            (DataContext as WorkspaceViewModel).StartPortDiscovery();
        }

        private void AddDeviceClick(object sender, RoutedEventArgs e)
        {
            (DataContext as WorkspaceViewModel)?.AddNewDevice();
        }

        private void DeleteDeviceClick(object sender, RoutedEventArgs e)
        {
            (DataContext as WorkspaceViewModel)?.DeleteDevice();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WorkspaceViewModel;
            // The dialog receives both the selected device and the whole device collection, and
            // ShowDialog blocks until it is closed.
            var window = new SystemSettingWindow(vm.SelectedDeviceViewModel, vm.DeviceVMs)
            {
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            var window = new AboutWindow
            {
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }

        private void userManual_Click(object sender, RoutedEventArgs e)
        {
            WorkspaceViewModel vm = DataContext as WorkspaceViewModel;

            // With no device selected, the click does nothing.
            if (vm.SelectedDeviceViewModel != null)
            {
                Process.Start(new ProcessStartInfo(vm.SelectedDeviceViewModel.HelpURL));
            }
        }

        private void OnWindowKeyUP(object sender, KeyEventArgs e)
        {
            // Modifiers are compared for equality, so only Ctrl+Alt matches; adding Shift to
            // Ctrl+Alt+L does not toggle.
            if (e.Key == Key.L && (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt)))
            {
                if (logSplit.Visibility == Visibility.Collapsed)
                {
                    // When shown, the log column is limited to 300 to 800 pixels and starts at
                    // 300.
                    LogWidth.MinWidth = 300;
                    LogWidth.MaxWidth = 800;
                    LogWidth.Width = new GridLength(300);
                    logSplit.Visibility = Visibility.Visible;
                    logViewer.Visibility = Visibility.Visible;
                }
                else
                {
                    // When hidden, the limits are lifted and the width set to Auto, so the column
                    // shrinks around the collapsed content.
                    LogWidth.MinWidth = 0;
                    LogWidth.MaxWidth = double.PositiveInfinity;
                    LogWidth.Width = GridLength.Auto;
                    logSplit.Visibility = Visibility.Collapsed;
                    logViewer.Visibility = Visibility.Collapsed;
                }
                e.Handled = true;
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = DataContext as WorkspaceViewModel;

            if (null == vm)
            {
                return;
            }

            // Casts NewValue directly: a cleared selection passes null through, and an item of
            // another type makes the cast throw.
            vm.ResetSelectedDeviceModelOnAdd((DeviceViewModel)e.NewValue);
        }

        private void LoginClicked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WorkspaceViewModel;
            if (null == vm)
            {
                return;
            }

            vm.DeviceLogin();
        }

        private void RenameClicked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WorkspaceViewModel;
            if (null == vm)
            {
                return;
            }
            // Renaming is skipped when no device is selected or the selected device is locked.
            if (vm.SelectedDeviceViewModel == null || vm.SelectedDeviceViewModel.IsDeviceLocked)
            {
                return;
            }
            Window window = new DeviceRenameWindow(vm.SelectedDeviceViewModel);
            window.Owner = Application.Current.MainWindow;

            window.ShowDialog();
        }

        private void RefreshClicked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WorkspaceViewModel;
            if (null == vm)
            {
                return;
            }
            vm.DeviceRefresh();
        }
        private void btnRefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WorkspaceViewModel;
            if (null == vm)
            {
                return;
            }
            // Runs on the thread pool so the UI stays responsive; the monitor timer is stopped
            // first and restarted at the end, so its periodic checks do not overlap this scan.
            Task.Factory.StartNew(() =>
            {
               
                    SerialPortMonitor.Instance.StopTimer();
                    try
                    {
                        var availablePorts = SerialPortMonitor.Instance.GetAvailableSerialPorts();
                        SerialPortMonitor.Instance.PortsToBeCompeleted = availablePorts.Count;
                        vm.Mode = Mode.Loading;
                        // Addresses of devices already in the list, compared below against port
                        // names.
                        var list = vm.DeviceVMs.Select(ss=> ss.Proxy.CommunicationParams.DeviceAddress).ToList();
                        foreach (var port in availablePorts)
                        {
                            // A port is skipped only when it is both in the monitor's connected
                            // set and already the address of a listed device. For example, a port
                            // that is connected but matches no listed device is still
                            // rediscovered.
                            if (!(SerialPortMonitor.Instance.ConnectedPorts.Contains(port) && list.Contains( port)))
                            {
                                vm.DiscoverDevice(port, false);
                            }
                        }
                    }
                    catch
                    {

                    }
                    // Reached whether or not the scan threw, because the catch above absorbs any
                    // exception.
                    vm.Mode = Mode.Device;
                    vm?.SelectedDeviceViewModel?.GlobalSettingOption();
                    SerialPortMonitor.Instance.StartTimer();
               
            });
        }

        private void DeviceDriverClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new RegisterDeviceView();
                win.ShowDialog();
                // Recomputes auto-scan state after the driver registration dialog closes.
                SetDeviceStatus();
            }
            catch (Exception ex)
            { 
                // Failures are written to the log viewer with message and stack trace, not
                // propagated.
                App.Container?.logViewer?.VM?.LogError.Invoke("Update device drivers", ex?.Message + "\r\n" + ex?.StackTrace);
            }
        }

        private async Task LoadSettings()
        {
            try
            {
                GlobalSettings.Instance.LoadSettings();
                await DeviceRegisterHelper.Instance.PrepareDeviceLibrary();
                // If no registered device has AutoScan set, the registration dialog is shown
                // modally before continuing.
                if (DeviceRegisterHelper.Instance.AllDevices.Where(qq => qq.AutoScan).Select(ss => ss).ToList().Count == 0)
                {
                    var win = new RegisterDeviceView();
                    win.ShowDialog();
                }
                SetDeviceStatus();
            }
            catch (Exception ex)
            {
                // LoadSettings does not rethrow, so Window_Loaded still starts port discovery
                // after a failure here.
                App.Container?.logViewer?.VM?.LogError.Invoke("LoadSettings", ex?.Message + "\r\n" + ex?.StackTrace);
            }
        }

        private void SetDeviceStatus()
        {
            // When AllDevices is null, only a debug message is logged and the auto-scan update is
            // skipped.
            if (DeviceRegisterHelper.Instance.AllDevices != null)
            {
                // Logs the model names of all devices, joined with commas.
                App.Container?.logViewer?.VM?.LogInformation.Invoke("LoadSettings", "All supported device count: " + string.Join(",", DeviceRegisterHelper.Instance.AllDevices.Select(ss => ss.Model).ToList())); // just for log
                DeviceRegisterHelper.Instance.UpdateAllDevicesAutoScan();
            }
            else
            {
                App.Container?.logViewer?.VM?.LogDebug.Invoke("LoadSettings", "Registered device count: 0"); // just for log
            }
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            
        }
    }

}
