/*
 * Lets the user pick a driver DLL, copies it into the device library folder unless it is already
 * there, and registers it through the shared DeviceRegisterHelper, which is also the window's
 * binding source. Any failure is logged to the container's log viewer and shown in a warning box.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// The registered device drivers (plug-ins): their auto-scan choice, and registering a new one.
    /// </summary>
    public partial class RegisterDeviceView : Window
    {
        public RegisterDeviceView()
        {
            InitializeComponent();
            DataContext = DeviceRegisterHelper.Instance;
            // The owner is set only once the main container window is loaded, because WPF refuses
            // an owner window that has not been shown yet.
            if (App.Container != null && App.Container.IsLoaded)
                Owner = App.Container;
        }

        private void btnRegisterNewDevice_Click(object sender, RoutedEventArgs e)
        {
            var fileDlg = new OpenFileDialog { Filter = "Device File (*.dll)|*.dll" };
            if (fileDlg.ShowDialog() != true)
                return;

            try
            {
                Directory.CreateDirectory(DeviceRegisterHelper.LibraryFolder);
                var target = Path.Combine(DeviceRegisterHelper.LibraryFolder, fileDlg.SafeFileName);
                // Comparing the full paths case-insensitively skips the copy when the chosen file
                // already sits in the library, since copying a file onto itself throws. Otherwise
                // an existing library file of the same name is overwritten.
                if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(fileDlg.FileName), StringComparison.OrdinalIgnoreCase))
                    File.Copy(fileDlg.FileName, target, true);
                DeviceRegisterHelper.Instance.RegisterNewDevice(target);
            }
            catch (Exception ex)
            {
                App.Container?.logViewer?.VM?.LogError("Register new device", ex.Message + "\r\n" + ex.StackTrace);
                MessageBox.Show(ex.Message, "Register New Device", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
