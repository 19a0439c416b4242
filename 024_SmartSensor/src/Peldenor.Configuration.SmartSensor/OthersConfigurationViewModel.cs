// The "Device Settings" screen of a Smart Sensor: the route to configuration
// import/export (ImportExport), firmware update (SmartSensorFirmwareManagement), the interface connection window
// and the password settings.
using Microsoft.Win32;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    public class OthersConfigurationViewModel : ConfigurableViewModel
    {
        private string _message;
        private bool _busy;

        public OthersConfigurationViewModel(DeviceViewModel dvm) : base(dvm)
        {
        }

        private SmartSensorDeviceViewModel Device
        {
            get { return DeviceVM as SmartSensorDeviceViewModel; }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        /// <summary>
        /// IsIdle is derived from _busy, so its change is raised here as well.
        /// </summary>
        public bool IsBusy
        {
            get { return _busy; }
            set
            {
                SetProperty(ref _busy, value);
                OnPropertyChanged(nameof(IsIdle));
            }
        }

        public bool IsIdle
        {
            get { return !_busy; }
        }

        /// <summary>
        /// Whether the sensor sits behind an interface device with its own serial settings and firmware.
        /// </summary>
        public bool HasInterface
        {
            // False when the view model is not for a Smart Sensor.
            get { return Device != null && SmartSensorUIHelper.SupportedInterfaceConnectionDevices(Device.IFType); }
        }

        /// <summary>
        /// The hardware type as the configuration file header names it.
        /// </summary>
        internal string HardwareTypeName
        {
            get
            {
                // Without a device the type is 0. A value outside SS_Base_Module_Types is named by
                // its number.
                ushort type = Device?.HardwareType ?? 0;
                return Enum.IsDefined(typeof(SS_Base_Module_Types), type) ? ((SS_Base_Module_Types)type).ToString() : type.ToString();
            }
        }

        /// <summary>
        /// Saves the device's configuration (names, scaling, parameters, function blocks, calibrations, mappings) to a file.
        /// </summary>
        public void ExportConfiguration()
        {
            var dialog = new SaveFileDialog { Filter = "Configuration (*.json)|*.json", FileName = (DeviceVM.ModelName ?? "SmartSensor") + ".json" };
            if (dialog.ShowDialog() != true)
                return;
            // Success is judged only by whether the file ended up non-empty.
            Message = Export(dialog.FileName) ? "Configuration saved to " + dialog.FileName : "Export failed";
        }

        internal bool Export(string path)
        {
            // An empty file gives ImportExport a new configuration to fill (see IniConfigurationFile).
            File.WriteAllText(path, string.Empty);
            // The same file serves as both source and destination.
            new ImportExport(DeviceVM, path, path).Export();
            // If the export writes nothing, the file stays empty and this returns false.
            return new FileInfo(path).Length > 0;
        }

        /// <summary>
        /// Writes a configuration file of the same hardware type to the device, which then restarts.
        /// </summary>
        public async void ImportConfiguration()
        {
            var dialog = new OpenFileDialog { Filter = "Configuration (*.json)|*.json" };
            if (dialog.ShowDialog() != true)
                return;
            var importExport = new ImportExport(DeviceVM, dialog.FileName);
            // The hardware type is checked before going busy, so a mismatched file never reaches
            // the device.
            if (!importExport.HardwareValidated(HardwareTypeName))
            {
                Message = "The file is for another hardware type";
                return;
            }
            IsBusy = true;
            Message = "Importing configuration.  Please wait...";
            try
            {
                await importExport.Import();
                // The device is refreshed only after the import completes without an exception.
                DeviceVM.RefreshDevice();
                Message = "Configuration imported";
            }
            catch (Exception)
            {
                Message = "Import failed";
            }
            finally
            {
                // Busy is cleared on both success and failure.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Flashes an Intel-hex firmware file into the sensor, or into its interface device.
        /// </summary>
        public async void UpdateFirmware(bool interfaceUpdate)
        {
            var dialog = new OpenFileDialog { Filter = "Firmware (*.hex)|*.hex" };
            if (dialog.ShowDialog() != true)
                return;
            IsBusy = true;
            Message = "Updating firmware.  Please wait...";
            var firmware = new SmartSensorFirmwareManagement(DeviceVM, dialog.FileName, interfaceUpdate);
            // The update runs on a worker thread so the window stays responsive. The device status
            // text is appended to the message in both outcomes.
            bool done = await Task.Run(() => firmware.UpdateDevice());
            Message = (done ? "Firmware updated\r\n" : "Firmware update failed\r\n") + firmware.StatusContent;
            IsBusy = false;
            // The device is refreshed only after a successful flash.
            if (done)
                DeviceVM.RefreshDevice();
        }

        public void OpenConnectionSettings()
        {
            var win = new ConnectionWindowView(DeviceVM) { Owner = Application.Current?.MainWindow };
            win.ShowDialog();
        }

        /// <summary>
        /// Sets or changes the device password (core 3.35 and later).
        /// </summary>
        public void OpenSecuritySettings()
        {
            // The password window opens only for a Smart Sensor that reports password support.
            if (Device == null || !Device.DevicePasswordSupported())
            {
                Message = "The device does not support a password";
                return;
            }
            var win = new DevicePasswordWindowView { Owner = Application.Current?.MainWindow };
            win.DataContext = new DevicePasswordWindowViewModel(DeviceVM, () => win.Close(), false);
            win.ShowDialog();
        }
    }
}
