/*
 * View model behind a device settings page that shows hardware configuration text and runs the
 * device-level actions: option and communication dialogs, configuration import and export, and
 * factory reset. Import and export each start a worker task that does the file work, plus a
 * count-up task that advances DeviceVM.ProgressStatus and publishes PercentageStr. The count-up
 * task stops when the worker sets Progress to int.MaxValue, which serves as the done flag.
 * SetStatus(true) and SetStatus(false) bracket this work so that sensor refresh is paused while it
 * runs. ResetRunMode writes RUN_MODE before each action. Factory reset writes a device register,
 * rebuilds the connection as Modbus RTU over the same USB port, and then re-initialises the device
 * on the UI dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Peldenor.UISupport;
using System.Diagnostics;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Peldenor.Logger;
using System.IO;

namespace Peldenor.Configuration.Platinum
{
    public class OtherConfigureViewModel : ConfigurableViewModel
    {
        #region Properties
        /// <summary>
        /// Backing fields for the display properties. The constructor fills them directly, so no
        /// change notification is raised for those first values.
        /// </summary>
        private string _band;
        private string _model;
        private string _caseSize;
        private string _power;
        private string _primaryDisplay;
        private string _secondDisplay = string.Empty;
        private string _communications;
        private string _baseBoardOutput;
        private string _smartOutputVersion;
        private string _isolatedOutputVersion;
        private string _smartOutput;
        private string _isolatedOutput;
        private bool _isBusy;
        private string _funcMsg;
        private bool _isBusyStatus;
        private string _percentageStr;
        /// <summary>
        /// Replaced on every import or export, so it holds only the most recent operation.
        /// </summary>
        internal ImportExport ImportExport { get; set; }
        public string Band
        {
            get { return _band; }
            set { SetProperty<string>(ref _band, value); }
        }
        public string Model
        {
            get { return _model; }
            set { SetProperty<string>(ref _model, value); }
        }
        public string CaseSize
        {
            get { return _caseSize; }
            set { SetProperty<string>(ref _caseSize, value); }
        }
        public string Power
        {
            get { return _power; }
            set { SetProperty<string>(ref _power, value); }
        }
        public string PrimaryDisplay
        {
            get { return _primaryDisplay; }
            set { SetProperty<string>(ref _primaryDisplay, value); }
        }
        public string SecondDisplay
        {
            get { return _secondDisplay; }
            set { SetProperty<string>(ref _secondDisplay, value); }
        }
        public string Communications
        {
            get { return _communications; }
            set { SetProperty<string>(ref _communications, value); }
        }
        public string BaseBoardOutput
        {
            get { return _baseBoardOutput; }
            set { SetProperty<string>(ref _baseBoardOutput, value); }
        }
        public string SmartOutputVersion
        {
            get { return _smartOutputVersion; }
            set { SetProperty<string>(ref _smartOutputVersion, value); }
        }
        public string IsolatedOutputVersion
        {
            get { return _isolatedOutputVersion; }
            set { SetProperty<string>(ref _isolatedOutputVersion, value); }
        }
        public string SmartOutput
        {
            get { return _smartOutput; }
            set { SetProperty<string>(ref _smartOutput, value); }
        }
        public string IsolatedOutput
        {
            get { return _isolatedOutput; }
            set { SetProperty<string>(ref _isolatedOutput, value); }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty<bool>(ref _isBusy, value); }
        }
        public string FuncMsg
        {
            get { return _funcMsg; }
            set { SetProperty<string>(ref _funcMsg, value); }
        }
        public bool IsBusyStatus
        {
            get { return _isBusyStatus; }
            set { SetProperty<bool>(ref _isBusyStatus, value); }
        }
        public string PercentageStr
        {
            get { return _percentageStr; }
            set { SetProperty<string>(ref _percentageStr, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The cast needs vm to be a PlatinumDeviceViewModel. With any other type, parent is null
        /// and the first HwConfiguration read throws a NullReferenceException. The values are read
        /// once here and are not refreshed later by this class.
        /// </summary>
        public OtherConfigureViewModel(DeviceViewModel vm, int precision)
            : base(vm)
        {
            PlatinumDeviceViewModel parent = vm as PlatinumDeviceViewModel;
            _band = parent.HwConfiguration.Brand.ToString();
            _model = parent.HwConfiguration.Model.ToString();
            _caseSize = PlatinumUIHelper.GetPackage(parent.HwConfiguration.Package);
            _power = PlatinumUIHelper.GetPower(parent.HwConfiguration.Power);
            _primaryDisplay = PlatinumUIHelper.GetPrimaryDisplay(parent.HwConfiguration.Display);
            // Any second display type other than NO_DISPLAY shows as "Dual".
            _secondDisplay = parent.HwConfiguration.SecondDisplay != MB_DISPLAY_TYPE.NO_DISPLAY ? "Dual" : "None";
            _communications = parent.HwConfiguration.CommunicationConfiguration;
            _baseBoardOutput = parent.HwConfiguration.BaseBoardOutputDisplay;
            _smartOutputVersion = parent.HwConfiguration.SmartOutputVersion;
            _isolatedOutputVersion = parent.HwConfiguration.IsolatedOutputVersion;
            _smartOutput = parent.HwConfiguration.SmartOutputDisplay;
            _isolatedOutput = parent.HwConfiguration.IsolatedOutputDisplay;
        }
        #endregion

        #region Action
        /// <summary>
        /// Opens the options dialog modally, so this call blocks until the dialog closes. The
        /// callback closes the window, re-initialises the device and switches to the "Device
        /// Settings" view.
        /// </summary>
        public void DeviceOptions()
        {
            DeviceOptionWindowView window = new DeviceOptionWindowView();
            DeviceOptionWindowViewModel vm = new DeviceOptionWindowViewModel(this.DeviceVM, () =>
            {
                window.Close();
                (this.DeviceVM as PlatinumDeviceViewModel).Init();
                DeviceVM.SwitchViewModel("Device Settings");
            });
            window.DataContext = vm;
            window.ShowDialog();
        }

        public async Task DoImport()
        {
            // Import is refused on any connection type other than USB, before anything is written
            // to the device.
            if (this.DeviceVM.Proxy.CommType != Sensor.ConnectionType.USB)
            {
                MessageBox.Show("Stop: Please use USB communication to load external configuration", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // Runs before the file dialog, so the run-mode writes happen even when the user
            // cancels.
            ResetRunMode();
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "(*.json;*.txt)|*.json;*.txt"; // Filter files by extension
            if (dlg.ShowDialog() == true)
            {
                System.IO.Stream stream = dlg.OpenFile();
                try
                {
                    // Import gets the chosen file name and an empty template path. Export, below,
                    // passes a template file instead.
                    ImportExport = new ImportExport(new PlatinumConfigurationFile(), this.DeviceVM, dlg.FileName, false, "");
                    SetStatus(true);

                    // A fresh ProgressStatus is created for each run. Its Progress field is both
                    // the tick counter shown to the user and the completion flag.
                    DeviceVM.ProgressStatus = new ProgressStatus() { Progress = 0, DateTime = DateTime.Now, Counter = 0 };
                    Exception importError = null;
                    // This task is not awaited. Its end is signalled only through Progress, and
                    // any exception is stored in importError instead of being lost on the
                    // background thread.
                    Task.Run(() =>
                    {
                        DeviceVM.ProgressStatus.Progress = 0;
                        try
                        {
                            DeviceVM.ProgressStatus.Progress = this.ImportExport.Import().GetAwaiter().GetResult();
                        }
                        catch (Exception ex)
                        {
                            importError = ex;
                        }

                        // Setting Progress to int.MaxValue ends the count-up loop, whether or not
                        // Import succeeded.
                        DeviceVM.ProgressStatus.Progress = int.MaxValue;  // stop timer
                    });

                    // Continuously update the status until progress reach the end.
                    Task countUpTask = Task.Run(() =>
                    {
                        // Each pass increments Progress and republishes the text. A negative
                        // Progress, or UpdateStatusCheckTimeout reporting that 10 has been
                        // exceeded, forces the sentinel and leaves the loop.
                        while (DeviceVM.ProgressStatus.Progress < int.MaxValue)
                        {
                            DeviceVM.ProgressStatus.Progress++;
                            PercentageStr = DeviceVM.ProgressStatus.ToNoCounterCustomizedString("Importing configurations...");

                            // Timeout
                            if ((DeviceVM.ProgressStatus.Progress < 0) || (DeviceVM.ProgressStatus.UpdateStatusCheckTimeout(timeout: 10)))
                            {
                                // Forcing int.MaxValue on timeout makes the refresh step below run
                                // as if the import had finished.
                                DeviceVM.ProgressStatus.Progress = int.MaxValue;
                                break;
                            }
                        }
                    });
                    // Only the count-up task is awaited. Afterwards, a stored import error is
                    // rethrown with its original stack trace, so the catch below handles it like a
                    // direct failure.
                    await countUpTask;
                    if (importError != null)
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(importError).Throw();

                    // Refresh all contents after finish import.
                    if (DeviceVM.ProgressStatus.Progress == int.MaxValue)
                    {
                        // Short pause, then a refresh message. Init is queued with BeginInvoke and
                        // not awaited, so SetStatus(false) below can run before Init finishes.
                        await Task.Delay(500);
                        PercentageStr = "Refreshing the device.\r\nPlease wait...";
                        Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                        {
                            DeviceVM.Init();
                            DeviceVM.ProgressStatus.Progress = int.MaxValue;  // stop timer
                        }));
                    }

                    // Stop file importing
                    SetStatus(false);

                    DeviceVM.UILogger.LogDebug("DoExport", "Configuration import is done.");
                }
                catch (Exception ex)
                {
                    // Any failure, including a rethrown import error, shows this message, clears
                    // the paused state and logs the stack trace.
                    MessageBox.Show("The imported configuration file is corrupted and failed.", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);

                    SetStatus(false);
                    DeviceVM.UILogger.LogError("DoImport", ex.Message + "\r\n" + ex.StackTrace);
                }
            }
            // Cleared on every path that reaches here, including a cancelled dialog.
            IsBusyStatus = false;
        }

        /// <summary>
        /// Export runs over any connection type. It uses the same worker plus count-up pattern as
        /// import, but reports success or failure with a message box.
        /// </summary>
        public async Task DoExport()
        {
            ResetRunMode();

            PlatinumDeviceViewModel parent = this.DeviceVM as PlatinumDeviceViewModel;
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // The default name includes the device's ManufactureConfiguration string.
            dlg.FileName = "Platinum-" + parent.HwConfiguration.ManufactureConfiguration + "-Configurations";
            dlg.Filter = "(*.txt)|*.txt"; // Filter files by extension
            // Starts true and is cleared only by a worker exception or an IOException in this
            // method.
            bool succeeded = true;

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    string fn = dlg.FileName;
                    // A missing target folder returns silently, before any busy state is set.
                    if (!Directory.Exists(Path.GetDirectoryName(fn)))
                    {
                        return;
                    }
                    SetStatus(true);
                    // Locate the JSON file

                    string jsonFile = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                    // The template JSON must sit in the folder of the executing assembly.
                    jsonFile = Path.Combine(jsonFile, "PlatinumConfigurableTemplate.json");
                    ImportExport = new ImportExport(new PlatinumConfigurationFile(), this.DeviceVM, dlg.FileName, false, jsonFile);


                    DeviceVM.ProgressStatus = new ProgressStatus() { Progress = 0, DateTime = DateTime.Now, Counter = 0 };
                    DeviceVM.UILogger.LogDebug("DoExport", "Starting configuration export...");
                    // The worker logs its own exception and clears succeeded, because nothing
                    // awaits this task to observe the error.
                    Task.Run(() =>
                    {
                        DeviceVM.ProgressStatus.Progress = 0;
                        try
                        {
                            this.ImportExport.Export();

                        }
                        catch (Exception ex)
                        {
                            succeeded = false;
                            DeviceVM.UILogger.LogError("DoExport", ex.Message + "\r\n" + ex.StackTrace);

                        }

                        DeviceVM.ProgressStatus.Progress = int.MaxValue;  // stop timer
                    });

                    // Continuously update the status until progress reach the end.
                    Task countUpTask = Task.Run(() =>
                    {
                        // Same loop as in import, except that on timeout it only breaks and does
                        // not set the sentinel.
                        while (DeviceVM.ProgressStatus.Progress < int.MaxValue)
                        {
                            DeviceVM.ProgressStatus.Progress++;
                            PercentageStr = DeviceVM.ProgressStatus.ToNoCounterCustomizedString("Saving configurations...");

                            // Timeout
                            if ((DeviceVM.ProgressStatus.Progress < 0) || (DeviceVM.ProgressStatus.UpdateStatusCheckTimeout(timeout: 10)))
                                break;
                        }
                    });
                    // Completion is judged by the count-up task alone; the worker task itself is
                    // never awaited.
                    await countUpTask;

                    // Stop saving data.
                    SetStatus(false);

                    DeviceVM.UILogger.LogDebug("DoExport", "Configuration export is done.");
                }
                catch (IOException ex)
                {
                    // Only an IOException is caught here; any other exception type propagates to
                    // the caller.
                    succeeded = false;
                    MessageBox.Show("The imported configuration file is corrupted and failed.", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);

                    SetStatus(false);
                    DeviceVM.UILogger.LogError("DoExport", ex.Message + "\r\n" + ex.StackTrace);
                }

                // The success message appears only if no failure cleared the flag while the method
                // ran.
                if (succeeded)
                {
                    MessageBox.Show("Platinum configurations are successfully exported.", "Info", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Factory reset is allowed only over USB and needs a Yes on a confirmation whose default
        /// button is No.
        /// </summary>
        public async Task FactoryReset()
        {
            if (this.DeviceVM.Proxy.CommType != Sensor.ConnectionType.USB)
            {
                MessageBox.Show("Info: Please use USB communication to do factory reset", "Info", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (MessageBox.Show("Warning! All configuration parameters will be lost. Do you want to proceed?",
                                       "Warning", MessageBoxButton.YesNo,
                                       MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            ResetRunMode();
            await DoFactoryReset();

        }

        /// <summary>
        /// Modal communications dialog; its callback just closes the window.
        /// </summary>
        public void SetCommunications()
        {
            CommunicationWindowView window = new CommunicationWindowView();
            CommunicationWindowViewModel vm = new CommunicationWindowViewModel(this.DeviceVM, () =>
            {
                window.Close();
            });
            window.DataContext = vm;
            window.ShowDialog();

        }
        #endregion
        /// <summary>
        /// Shows a busy message, writes 1 to register 577, rebuilds the link, waits one second and
        /// then runs Init on the UI thread. Any exception is wrapped in an ApplicationException
        /// that carries the message and stack text, with the original's InnerException as its inner
        /// exception.
        /// </summary>
        private async Task<bool> DoFactoryReset()
        {
            try
            {
                this.IsBusy = true;
                this.FuncMsg = "Performing factory reset, please wait...";

                // Written through the current proxy, before ForceUSBModbusRTU replaces that proxy.
                DeviceVM.Proxy.Write<int, ushort>(577, 1);

                await this.ForceUSBModbusRTU();

                // Reset current parameters
                await Task.Delay(1000);
                PlatinumDeviceViewModel parent = this.DeviceVM as PlatinumDeviceViewModel;
                // Awaiting the DispatcherOperation waits until Init has actually run on the UI
                // thread.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Busy state is cleared only when Init returns true.
                    if (parent.Init())
                    {
                        this.FuncMsg = "Factory reset is done.";
                        this.IsBusy = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message + "\r\n" + ex.StackTrace, ex.InnerException);
            }
            // Returns IsBusy, so true means Init reported failure and the busy message is still
            // shown.
            return this.IsBusy;
        }

        /// <summary>
        /// Closes the current channel. If the proxy then reports that it is disconnected, the
        /// method sends two fixed strings over a raw serial port and builds a new Modbus RTU proxy
        /// on the same port.
        /// </summary>
        private async Task ForceUSBModbusRTU()
        {
            string resetStringUSB = "*W320 10000\r\n";
            string resetStringRTU = ":0106060E0000E5...";
            // Captured before the channel is closed, so the same port and addresses can be used to
            // rebuild the proxy.
            var usbParams = DeviceVM.Proxy.CommunicationParams;

            await Task.Delay(500);

            // Switch to USB RTU
            DeviceVM.Proxy.CommChannel.Close();
            await Task.Delay(100);
            // When the proxy still reports a connection, nothing else is done and the existing
            // proxy is kept.
            if (!DeviceVM.Proxy.IsConnected)  // in case not jump to default yet.
            {
                // DeviceAddress is used as the serial port name.
                System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort(usbParams.DeviceAddress);
                try
                {
                    port.Open();
                    port.Write(resetStringUSB);
                    port.Write(resetStringRTU);
                }
                catch
                {
                }
                // Closes the port only if Open succeeded.
                if (port.IsOpen) port.Close();

                // Assuming parameters are all default.
                DeviceVM.Proxy = new CommunicationProxy(usbParams);  // use the same COM, but RTU on USB
                // The new proxy uses the Modbus RTU encoder and frame assembler, with the bus
                // address taken from EndPointAddress.
                DeviceVM.Proxy.SetEncoder(new ModbusRTUEncoder());
                DeviceVM.Proxy.SetAssembler(new ModbusRTUFrameAssembler());
                DeviceVM.Proxy.BusAddress = usbParams.EndPointAddress;
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Clears the device refresh pause, then writes RUN_MODE as 1 and then 0, in that order.
        /// </summary>
        private void ResetRunMode()
        {
            (this.DeviceVM as PlatinumDeviceViewModel).RefreshPause = false;
            DeviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, 1);
            DeviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, 0);
        }

        /// <summary>
        /// Sets the same flag in three places: the global refresh pause, IsBusyStatus and the
        /// device's RefreshPause. Every path that calls it with true must later call it with false,
        /// or refresh stays paused.
        /// </summary>
        private void SetStatus(bool trueStatus)
        {
            DeviceViewModel vm = this.DeviceVM as DeviceViewModel;

            // Stop collecting sensor data during the process.
            GlobalSettings.Instance.DeviceRefreshDataPause = trueStatus;
            IsBusyStatus = trueStatus;
            (vm as PlatinumDeviceViewModel).RefreshPause = trueStatus;
        }
    }
}
