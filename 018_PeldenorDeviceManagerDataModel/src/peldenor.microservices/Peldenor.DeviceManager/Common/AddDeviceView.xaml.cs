/*
 * A WPF window that hosts the add-device wizard, binds to a new AddDeviceViewModel and hands back
 * the device view model it builds. It can also register a device library: the user picks a .dll,
 * which is copied into a RegisteredDevices folder beside the executable and registered with
 * DeviceRegisterHelper. Copy or registration failures are written to the application log viewer.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using Peldenor.UISupport;
using Peldenor.Sensor.Utils;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace Peldenor.DeviceManager.Common
{
    /// <summary>
    /// Interaction logic for AddDeviceView.xaml
    /// </summary>
    public partial class AddDeviceView : Window
    {
        AddDeviceViewModel _viewModel;
        public AddDeviceViewModel ViewModel { get { return _viewModel; } }

        public AddDeviceView()
        {
            InitializeComponent();

            _viewModel = new AddDeviceViewModel();
            // DataContext is set after InitializeComponent so the XAML bindings resolve against
            // this view model.
            this.DataContext = ViewModel;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public DeviceViewModel GetIniatedDeviceViewModel()
        {
            // Returns whatever AddDeviceViewModel.ConnectToDevice last built, so it stays null
            // until that has run successfully.
            return _viewModel.DeviceViewModel;
        }

        private void Wizard_Finish(object sender, CancelRoutedEventArgs e)
        {
            var model = _viewModel;
        }

        private void btnRegisterNewDevice_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Filter = "Device File (*.dll)|*.dll";
            if (fileDlg.ShowDialog() == true)
            {
                var strPath = fileDlg.FileName;
                var strDestDir = Path.Combine(EnvUtil.GetCurrentExePath(), "RegisteredDevices");
                if (!Directory.Exists(strDestDir))
                {
                    Directory.CreateDirectory(strDestDir);
                }
                // strDestDir now holds the full target file path. For example, picking
                // C:\x\Foo.dll gives <exe dir>\RegisteredDevices\Foo.dll.
                strDestDir = Path.Combine(strDestDir, fileDlg.SafeFileName);

                try
                {
                    // A file chosen from inside RegisteredDevices would be copied onto itself, so
                    // the user is told and nothing is registered. The check is an exact,
                    // case-sensitive string comparison.
                    if (strDestDir.Equals(strPath))   //proposed source path and target path are the same, The process cannot access the file
                    {
                        System.Windows.MessageBox.Show("Device to register already existed.  \r\n" + strDestDir, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // File.Copy without overwrite throws if the target already exists; that lands
                    // in the catch, and registration is skipped.
                    File.Copy(strPath, strDestDir);
                    DeviceRegisterHelper.Instance.RegisterNewDevice(strDestDir);
                }
                catch(Exception ex)
                {
                    // Errors are logged and not rethrown, so the window stays open.
                    App.Container.logViewer.VM.LogError("Register new device", ex.Message + "\r\n" + ex.StackTrace);
                }
            }
        }
    }
}
