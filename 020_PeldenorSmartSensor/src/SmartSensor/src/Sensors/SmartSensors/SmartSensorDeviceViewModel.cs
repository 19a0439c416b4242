/*
 * Drives one SmartSensor device for a WPF front end through a Modbus RTU proxy: connecting, lock
 * and password checks, building the Inputs, Outputs and Device Settings tabs, live refresh of
 * channel values and attributes, and extraction or erasure of the device log into plot
 * collections. Init reads identity, lock state, version and probe counts, builds the tabs and then
 * calls RefreshData, and each step feeds the next. Resets and log work poll the system status
 * register for ready bits, while dialogs and the post-reset Init are marshalled to the UI
 * dispatcher. RefreshPause and the global DeviceRefreshDataPause flag gate refreshing.
 */
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Peldenor.SmartSensor
{
    public class SmartSensorDeviceViewModel : DeviceViewModel
    {
        /// <summary>
        /// Set by RegisterMessageEventAggregator and released by ClearCache, which unsubscribes and
        /// nulls it so a cleared device stops receiving connected-device updates.
        /// </summary>
        internal MessageEventAggregator<ConnectedDeviceCollection> messageAggregator;
        internal Subscription<ConnectedDeviceCollection> subscription;
        /// <summary>
        /// Raised by UpdateConnectedDevices whenever an entry is added or removed, but not when an
        /// existing entry is only updated; nothing in this class resets it.
        /// </summary>
        internal bool connectedDeviceChanged = false;

        private const uint maxTime = 4294967295;    // 2^32 - 1
        private const uint timeMask = 2147483647;   // 2^31 - 1
        /// <summary>
        /// Byte length used for both the device name register and the password register.
        /// </summary>
        private const int deviceNameMaxLength = 16;

        /// <summary>
        /// Timer and token shared by StartTimer, RefreshReset, RunRefresh and StopTimer; _refreshed
        /// is the shared result that lets later timer ticks return at once after a refresh has
        /// finished.
        /// </summary>
        private System.Threading.Timer _timer;
        private CancellationTokenSource _tokenSource;
        private bool _refreshed;
        /// <summary>
        /// While true, IsMe reports a match without touching the bus; CheckDeviceLocked and
        /// DevicePasswordSupported set it around their register reads.
        /// </summary>
        private bool checkingPassword;
        internal ushort DefaultEventTimer;

        /// <summary>
        /// Set by CreateProgramManager and replaced by ClearAlarm; SetChannelData skips the
        /// function block alarm checks while it is null.
        /// </summary>
        internal ProgramManager ProgramManager { get; set; }

        /// <summary>
        /// Guards ConnectedDevices inside UpdateConnectedDevices.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Builds from saved settings; the settings also supply the device ID through IniVM.
        /// </summary>
        public SmartSensorDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds)
        {
            IniVM(ds);
            UILogger = iLog;
        }

        /// <summary>
        /// Wraps an already created proxy, building minimal settings from its parameters and the
        /// given protocol so that IniVM can derive the device ID.
        /// </summary>
        public SmartSensorDeviceViewModel(CommunicationProxy proxy, ProtocolType protocolType, IUILogger iLog) : base(proxy)
        {
            IniVM(new DeviceSettings { CommParams = proxy.CommunicationParams, Protocol = protocolType });
            UILogger = iLog;
        }

        /// <summary>
        /// Copies an existing device view model; unlike the other constructors it only applies the
        /// fixed SmartSensor settings and does not derive _deviceID here.
        /// </summary>
        public SmartSensorDeviceViewModel(DeviceViewModel vm, IUILogger iLog) : base(vm)
        {
            IniDeviceSetting();
            UILogger = iLog;
        }

        /// <summary>
        /// Rebuilt from the Inputs and Outputs tabs by CurrentAvailableDeviceSensors; RefreshData
        /// stops early while a list is still null and its matching count (_numSensors or
        /// _numOutputs) is above zero.
        /// </summary>
        internal List<SensorViewModel> CurrentSensors;
        internal List<OutputViewModel> CurrentOutputs;
        /// <summary>
        /// Read in Init from the sensor hardware type register; NewDeviceDetected only reports a
        /// new device for the T_SHT0 and T_SHT1 types.
        /// </summary>
        internal ushort HardwareType;

        /// <summary>
        /// Last refresh flag reported back by the Inputs and Outputs tabs through IOUpdateStatus.
        /// </summary>
        private bool ioRefreshed = true;
        /// <summary>
        /// When true RefreshData returns at once; Init sets it for a locked device and clears it
        /// otherwise, and FactoryReset clears it after the reset completes.
        /// </summary>
        internal bool RefreshPause = false;

        private void IniVM(DeviceSettings ds)
        {
            IniDeviceSetting();

            _deviceID = ds.GetDeviceID();
        }

        /// <summary>
        /// Fixed capabilities shared by all constructors: live data and data extraction are
        /// supported, the model is SmartSensor, and unit options are enabled globally.
        /// </summary>
        private void IniDeviceSetting()
        {
            HelpURL = "https://docs.example/Manuals/manualpdf/M5547.pdf";
            SupportLiveData = true;
            SupportDataExtract = true;

            Model = "SmartSensor";
            GlobalSettingOption();
        }

        /// <summary>
        /// Tries the configured parameters first and counts the device as present when the system
        /// status register reads back with result 0. If that fails and the parameters are not
        /// user-defined, a serial port is closed and reopened at 115200 baud, and success then
        /// depends on reading the interface hardware type into IFType; with user-defined parameters
        /// that interface read is tried on the same proxy. A non-serial, non-user-defined
        /// connection that fails the first read returns false, and any exception shows an error box
        /// and returns false.
        /// </summary>
        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            try
            {
                TryCreationCommunicationProxy(ds.CommParams);
                ushort status;
                if (Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out status) == 0)
                {
                    return true;
                }
                else
                {
                    if (!ds.CommParams.UserDefined)
                    {
                        // The channel must be closed before a new proxy is built on the same
                        // parameters object with a different baud rate.
                        Proxy?.CommChannel?.Close();
                        SerialCommParams cp = Proxy.CommunicationParams as SerialCommParams;
                        if (null != cp)
                        {
                            // The baud rate is changed on the proxy's own SerialCommParams, so the
                            // retry keeps the same port and bus address.
                            cp.BaudRate = 115200;
                            TryCreationCommunicationProxy(cp);
                            return Proxy.Read(SS_Interface_Registers.SS_IF002_HARDWARE_TYPE, out IFType) == 0;
                        }
                    }
                    else
                    {
                        return Proxy.Read(SS_Interface_Registers.SS_IF002_HARDWARE_TYPE, out IFType) == 0;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(
                                "Couldn't connect to the device at the port (" + ds.CommParams.DeviceAddress + ").  Please check if the device is properly powered and connected."
                                , "Error"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Hand);
            }

            return false;
        }

        /// <summary>
        /// Replaces Proxy with a new Modbus RTU proxy; every register read and write in this class
        /// goes through it, and the bus address selects the device on the line.
        /// </summary>
        private void TryCreationCommunicationProxy(CommParams comp)
        {
            Proxy = new CommunicationProxy(comp);
            Proxy.SetEncoder(new ModbusRTUEncoder());
            Proxy.SetAssembler(new ModbusRTUFrameAssembler());
            Proxy.BusAddress = comp.EndPointAddress;
        }

        /// <summary>
        /// A device counts as this one only if the proxy is connected and a register read returns
        /// 0; a negative result from the name register falls back to the system status register.
        /// </summary>
        public override bool IsMe()
        {
            if (null == Proxy || !Proxy.IsConnected)
            {
                return false;
            }

            // A password check is in progress on the same proxy, so answering true avoids extra
            // reads interleaving with it.
            if (checkingPassword)
            {
                return true;
            }

            ushort temp;
            int result;
            result = Proxy.Read(SS_Modbus_Register.SS_DEVICE_NAME, out temp);
            if (result < 0)    // check a different register
            {
                result = Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out temp);
            }
            return result == 0 ? true : false;
        }

        /// <summary>
        /// Interface hardware type; 0 means not yet read, in which case SetDeviceAttributes reads
        /// it.
        /// </summary>
        internal ushort IFType;

        /// <summary>
        /// Rebuilds the device state from scratch, and the order matters. The lock check must
        /// precede SetDeviceAttributes, which shows only a placeholder name for a locked device;
        /// SetDeviceAttributes sets DeviceVersion, which RefreshData needs; RetrieveProbeInfo sets
        /// the output count that decides whether UpdateConfigViewModel adds an Outputs tab; and the
        /// tabs must exist before RefreshData derives its sensor lists from them. Returns false on
        /// a missing serial number or any exception.
        /// </summary>
        public override bool Init()
        {
            try
            {
                // A fresh collection, so the attributes added below never duplicate those from an
                // earlier Init.
                DeviceAttributes = new ObservableCollection<DeviceAttributeItemViewModel>();

                byte[] temp;
                // The read length comes from the serial number size, and the hex string of those
                // bytes becomes the Device ID attribute.
                Proxy.Read((int)SS_Modbus_Register.SS_SENSOR_ID, out temp, (int)SS_Register_Size.SS_SENSOR_SERIAL_NUMBER, 0);
                AddAttributes("Device ID", ConvertUtil.ByteArrayToHexString(temp).ToUpper());
                if (null == temp)
                {
                    UILogger.LogDebug("Init", "Invalid device: " + Proxy.CommunicationParams.DeviceAddress);
                    return false;
                }
                CheckDeviceLocked();
                SetDeviceAttributes();

                RefreshPause = false;
                Status = new SmartSensorStatusViewModel(this);

                // A locked device stops here: the assignment both pauses refreshing and makes Init
                // return true, so callers see a successful init without probe data or tabs.
                if (IsDeviceLocked)
                {
                    return RefreshPause = true;
                }

                // Read only for unlocked devices; NewDeviceDetected depends on it.
                Proxy.Read(SS_Modbus_Register.SS_SENSOR_HARDWARE_TYPE, out HardwareType);

                SetUserManualAttribute("");

                RetrieveProbeInfo();
                UpdateConfigViewModel();

                IsConnected = Proxy.IsConnected;

                // Note: Same sequence to enable all the display at the same time.
                RefreshData();

                SupportFactoryReset = true;

                // Lifts the global pause that ResetAndRefresh raises while a reset runs.
                PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = false;

                return true;
            }
            catch (Exception e)
            {
                UILogger.LogError("Init", "SmartSensor (" + Model + " - " + DeviceID + ") Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads the system status once and logs the reset flag and the setpoint and alarm bits
        /// masked out of it; each logged value is the masked bit itself rather than 0 or 1, e.g. a
        /// set mask of 0x10 logs as 16.
        /// </summary>
        private void CheckSensorStatus()
        {
            ushort controlValue;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out controlValue);

            int reseted = (int)(controlValue & (int)SmartSensor_Status.SH_STATUS_POR_MASK);
            int sPointLow = (int)(controlValue & (int)SmartSensor_Status.SH_STATUS_SPT_LOW);
            int sPointHigh = (int)(controlValue & (int)SmartSensor_Status.SH_STATUS_SPT_HIGH);
            int sPointBand = (int)(controlValue & (int)SmartSensor_Status.SH_STATUS_SPT_BAND);
            int aPointLow = (int)(controlValue & (int)SmartSensor_Status.SH_STATUS_APT_LOW);

            UILogger.LogInformation("Init", string.Format("{0} status: {1}, {2}, {3}, {4}, {5}"
                               , SmartSensor_Status.SH_STATUS_POR_MASK
                               , reseted
                               , sPointLow
                               , sPointHigh
                               , sPointBand
                               , aPointLow));
        }

        /// <summary>
        /// Queued on the UI dispatcher without waiting, so the collections are cleared on the UI
        /// thread some time after the call returns; it also drops DeviceVersion, which makes
        /// RefreshData return early until Init runs again.
        /// </summary>
        public override void ClearCache()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DeviceAttributes != null)
                {
                    DeviceAttributes.Clear();
                }
                if (DeviceConfigurableViewModels != null)
                {
                    DeviceConfigurableViewModels.Clear();
                }
                if (SelectedConfigurationViewModel != null)
                {
                    SelectedConfigurationViewModel = null;
                }
                if (DeviceInputData != null)
                {
                    DeviceInputData.Clear();
                }
                if (DeviceOutputData != null)
                {
                    DeviceOutputData.Clear();
                }
                SupportFactoryReset = false;
                DeviceVersion = null;
                // Unsubscribing here pairs with RegisterMessageEventAggregator, so a deselected
                // device stops receiving connected-device messages.
                if (messageAggregator != null)
                {
                    messageAggregator.UnSubscribe(subscription);
                    messageAggregator = null;
                }
            }));
        }

        /// <summary>
        /// Empties the in-memory function blocks and user parameters, sends the factory reset
        /// trigger, waits for re-init through ResetAndRefresh, and then lets RefreshData run again.
        /// </summary>
        public async override Task<bool> FactoryReset()
        {
            ProgramManager.FunctionBlockList.Clear();
            ProgramManager.UserDefinedParameters.Clear();

            var result = await ResetAndRefresh(SmartSensor_Triggers.SH_FACTORY_RESET);

            RefreshPause = false;

            return result;
        }

        /// <summary>
        /// Writes one of three reset triggers to the command register, waits 3 s, then polls for
        /// readiness and reruns Init on the UI thread; any other trigger returns false before any
        /// write. The global refresh pause is raised first so background refreshing does not read
        /// the device mid-reset, and it is lowered after the readiness check.
        /// </summary>
        public async Task<bool> ResetAndRefresh(SmartSensor_Triggers trigger)
        {
            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = true;
            bool finished = false;

            switch (trigger)
            {
                case SmartSensor_Triggers.SH_RESET_LOG:
                    {
                        Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)trigger);
                        break;
                    }
                case SmartSensor_Triggers.SH_FACTORY_RESET:
                    {
                        Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)trigger);
                        break;
                    }
                case SmartSensor_Triggers.SH_DEVICE_RESET:
                    {
                        Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)trigger);
                        break;
                    }
                default:
                    {
                        return finished;
                    }
            }

            //for factory reset, wait 3 seconds and then check the ready bit
            await Task.Delay(3000);

            // CheckInitStatus runs its polling loop on a worker thread; the result is Init's
            // return value, or false on timeout.
            finished = await Task.Run(async () => await CheckInitStatus());

            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = false;

            return finished;
        }

        /// <summary>
        /// Polls bit 0x2000 of the system status every 500 ms, up to 120 times, so the wait is at
        /// most about 60 s after the 3 s delay in ResetAndRefresh. The counter is decremented
        /// inside the log call, so on the poll where it reaches 0 with the bit still clear the
        /// method returns false. Once the bit is set, Init runs on the UI dispatcher and its result
        /// is returned.
        /// </summary>
        private async Task<bool> CheckInitStatus()
        {
            ushort controlValue = 0;
            int i = 120;
            while ((controlValue & 0x2000) == 0 && i > 0)
            {
                await Task.Delay(500);
                Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out controlValue);
                UILogger.LogDebug("ResetAndRefresh", string.Format("Device Reset Timeout!! {0}, #{1}", (controlValue & 0x2000), i--));
                if ((controlValue & 0x2000) == 0 && i == 0)
                {
                    return false;
                }
            }
            if ((controlValue & 0x2000) > 0)
            {
                UILogger.LogDebug("ResetAndRefresh", string.Format("Device Ready Status: {0}", controlValue & 0x2000));
            }

            bool finished = false;
            // Awaiting the dispatcher operation waits until Init has run on the UI thread, so
            // finished holds Init's result when returned.
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { finished = Init(); }));

            return finished;
        }

        /// <summary>
        /// Timer callback from StartTimer, called every 500 ms on a thread-pool thread; once
        /// RunRefresh reports done it cancels the token and stops the timer. It is async void
        /// because Timer callbacks return nothing, so no caller observes its exceptions.
        /// </summary>
        public async void RefreshReset(object stateObj)
        {
            bool refreshed = await RunRefresh(stateObj);
            if ((_refreshed = refreshed))
            {
                _tokenSource.Cancel();
                await StopTimer(stateObj);
            }
        }

        /// <summary>
        /// Each tick either returns the earlier result, or counts the tick through StopTimer with
        /// checkCount and reads the status register once. The local status is captured by the inner
        /// lambda, so the outer check sees the value read inside it; when bit 0x2000 is set the
        /// timer is stopped and Init runs on the UI thread, guarded by _refreshed so it runs only
        /// once.
        /// </summary>
        private async Task<bool> RunRefresh(object stateObj)
        {
            return await Task.Run(async () =>
            {
                ushort status = 0;
                if (_refreshed)
                {
                    return _refreshed;
                }

                // Wait till the device stops blinking
                _refreshed = await Task.Run(async () =>
                {
                    if (_refreshed)
                    {
                        return true;
                    }

                    // Counts this tick; after 1000 ticks, about 500 s at 500 ms, StopTimer stops
                    // the timer and returns true, which ends the polling even if the device never
                    // became ready.
                    _refreshed = await StopTimer(stateObj, true);
                    if ((status & 0x2000) == 0)
                    {
                        Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out status);
                        UILogger.LogDebug("ResetAndRefresh", string.Format("System device ready status: {0}", status & 0x2000));
                    }
                    else
                    {
                        _refreshed = true;
                        _tokenSource.Token.ThrowIfCancellationRequested();
                    }
                    return _refreshed;
                }, _tokenSource.Token);

                if ((status & 0x2000) > 0)
                {
                    _tokenSource.Cancel();
                    _refreshed = await StopTimer(stateObj);

                    try
                    {
                        await Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                if (_refreshed)
                                {
                                    return;
                                }
                                Init();
                                _refreshed = true;
                                UILogger.LogDebug("ResetAndRefresh", "Init() is called...");
                            }));
                    }
                    catch (OperationCanceledException)
                    {
                        UILogger.LogInformation("RefreshReset", "Done");
                    }
                    catch (Exception e)
                    {
                        UILogger.LogError("RefreshReset", "Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
                    }
                }

                return _refreshed;
            }, _tokenSource.Token);
        }

        /// <summary>
        /// Replaces the whole tab collection: Inputs is always added, Outputs only when
        /// RetrieveProbeInfo found at least one output, and Device Settings last. The tab names are
        /// the keys that SetCurrentDeviceSensors, SetCurrentDeviceOutputs, UpdateDeviceName and
        /// CreateProgramManager use to find the tabs, so they must stay in step.
        /// </summary>
        public void UpdateConfigViewModel()
        {
            DeviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();

            UILogger.LogInformation("UpdateConfigViewModel", "Start loading (" + Model + " - " + DeviceID + ") configuration...");
            try
            {
                // Both IO tabs report their refresh state back through IOUpdateStatus.
                DeviceConfigurableViewModels.Add(new SensorConfigureViewModel(this, IOCategory.Input, 
                    new Action<bool>(refreshed =>
                    {
                        IOUpdateStatus(refreshed);
                    }))
                {
                    Name = "Inputs"
                });
                if (_numOutputs > 0)
                {
                    DeviceConfigurableViewModels.Add(new SensorConfigureViewModel(this, IOCategory.Output
                        , new Action<bool>(refreshed =>
                        {
                            IOUpdateStatus(refreshed);
                        }))
                    {
                        Name = "Outputs"
                    });
                }

                DeviceConfigurableViewModels.Add(new OthersConfigurationViewModel(this) { Name = "Device Settings" });
                // Inputs becomes the selected tab, which also refreshes its dynamic properties
                // through the SwitchViewModel override.
                SwitchViewModel("Inputs");

                UILogger.LogInformation("UpdateConfigViewModel", "Loaded configuration for (" + Model + " - " + DeviceID + ")");
            }
            catch (Exception e)
            {
                UILogger.LogError("UpdateConfigViewModel", "(" + Model + " - " + DeviceID + ") Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
            }
            finally
            {
                // Cleared in finally, so it resets even when building a tab throws.
                IsLoadOnLogin = false;
            }
        }

        /// <summary>
        /// Returns quietly while paused, without a proxy, before Init has set DeviceVersion, or
        /// when the device no longer answers. Otherwise it clears and rebuilds the input and output
        /// rows from the current tab contents, passes the inputs to recording when live recording
        /// is on, and refreshes the operating attributes.
        /// </summary>
        public override void RefreshData()
        {
            if (RefreshPause)
            {
                return;
            }
            if (Proxy == null)
            {
                UILogger.LogInformation("SmartSensor", "Proxy is null");
                return;
            }
            if (DeviceVersion == null)
            {
                return;
            }
            if (!IsMe())
            {
                return;
            }

            IsConnected = Proxy.IsConnected;

            // Clearing happens before the null checks below, so a missing list leaves the display
            // empty rather than stale.
            DeviceInputData.Clear();
            DeviceOutputData.Clear();
            CurrentAvailableDeviceSensors();

            if (_numSensors > 0)
            {
                if (CurrentSensors == null)
                {
                    return;
                }
                SetChannelData();
            }

            if (_numOutputs > 0)
            {
                if (CurrentOutputs == null)
                {
                    return;
                }
                SetOutputChannelData();
            }

            if (RecordingLive)
            {
                // Invoke is synchronous, so the recording handler sees this snapshot on the UI
                // thread before the method continues.
                Application.Current?.Dispatcher.Invoke(() => { HandleChannelDataReceived(DeviceInputData); });
            }

            RefreashDeviceAttributes();
        }

        /// <summary>
        /// A locked device is not re-read; otherwise a successful Init is followed by a forced
        /// channel update of the selected IO tab.
        /// </summary>
        public override bool RefreshDevice()
        {
            if (IsDeviceLocked)
            {
                return false;
            }

            bool result = false;

            if (Init())
            {
                (SelectedConfigurationViewModel as SensorConfigureViewModel)?.UpdateChannel(true);
                result = true;
            }

            return result;
        }

        public override void GlobalSettingOption()
        {
            PeldenorSFGlobalSettings.Instance.DisplayUnitOptions = true;
        }

        /// <summary>
        /// Returns false for an unlocked device. For a locked one it shows the password dialog
        /// modally on the UI thread; since awaiting the dispatcher operation waits for ShowDialog
        /// to return, true comes back only after the dialog closes.
        /// </summary>
        public override async Task<bool> DeviceLockedByPassword()
        {
            if (!IsDeviceLocked)
            {
                return false;
            }

            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Generate Password window view
                DevicePasswordWindowView win = new DevicePasswordWindowView();
                DevicePasswordWindowViewModel cvm = new DevicePasswordWindowViewModel(this, () => { win.Close(); }, true);

                win.DataContext = cvm;

                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
            }));

            return true;
        }

        #region Internal methods

        /// <summary>
        /// Starts the 500 ms polling timer for RefreshReset with a fresh token and a tick counter
        /// at 0; the first tick fires immediately.
        /// </summary>
        private void StartTimer()
        {
            _tokenSource = new CancellationTokenSource();
            TimerState timerState = new TimerState { Counter = 0 };
            const int interval = 500;
            _timer = new Timer(RefreshReset, timerState, 0, interval);
        }

        /// <summary>
        /// Without checkCount it stops the timer unconditionally. With checkCount it increments the
        /// shared counter atomically and stops the timer once the counter reaches 1000. The result
        /// is whether the counter has reached 1000, e.g. the 1000th counted tick returns true,
        /// while a call without checkCount below that count returns false even though it stopped
        /// the timer.
        /// </summary>
        private async Task<bool> StopTimer(object stateObj, bool checkCount = false)
        {
            TimerState state = stateObj as TimerState;
            await Task.Run(() =>
            {
                if (!checkCount)
                {
                    ResetTimer();
                    return true;
                }

                Interlocked.Increment(ref state.Counter);
                UILogger.LogDebug("StopTimer", string.Format("{0}", state.Counter));
                if (state.Counter >= 1000)  // 0 to 999 occurrences, to prevent deadlock
                {
                    ResetTimer();
                    return true;
                }
                return false;
            });

            return state.Counter >= 1000;
        }

        /// <summary>
        /// Parks the timer by setting both due time and period to infinite, then cancels and
        /// disposes the token only if it has not been cancelled yet.
        /// </summary>
        private void ResetTimer()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            if (!_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
            }
        }

        /// <summary>
        /// Decides the lock state from up to two reads. If the system status read fails, a
        /// successful manufacture date read means unlocked and a failed one locked. If it succeeds,
        /// a status of 0xFFFF means locked and any other value unlocked. The result is stored in
        /// IsDeviceLocked and returned.
        /// </summary>
        internal bool CheckDeviceLocked()
        {
            checkingPassword = true;
            ushort temp;
            if (Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out temp) < 0)    // check a different register
            {
                uint date;
                int result = Proxy.Read(SS_Modbus_Register.SS_SENSOR_MANUFACTURE_DATE, out date);

                checkingPassword = false;
                if (result < 0)
                {
                    return IsDeviceLocked = true;
                }
                else
                {
                    return IsDeviceLocked = false;
                }
            }
            checkingPassword = false;

            temp &= 0xFFFF;
            if (temp != 0xFFFF)
            {
                return IsDeviceLocked = false;
            }
            else
            {
                return IsDeviceLocked = true;
            }

        }

        /// <summary>
        /// Devices below the VersionManager core version constant report no password support.
        /// Otherwise the 16-byte password register is read; on failure the status register is
        /// polled up to 1000 times for bit 0x2000 and false is returned. On success, support is
        /// reported unless the low nibble of the first byte is 0x0F, e.g. 0x3F gives false and 0x31
        /// gives true.
        /// </summary>
        internal bool DevicePasswordSupported()
        {
            if (DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_35_0_0)
            {
                return false;
            }

            // Marks the password read so concurrent IsMe calls answer without reading.
            checkingPassword = true;

            byte[] temp = new byte[deviceNameMaxLength];
            int value = Proxy.Read(SS_Modbus_Register.SS_DEVICE_PASSWORD, out temp, deviceNameMaxLength);

            if (null == temp || value < 0)
            {
                ushort status = 0;
                for (int i = 1000; ((ushort)(status & 0x2000) == 0) && i > 0; --i)
                {
                    value = Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out status);
                }
                return checkingPassword = false;
            }

            checkingPassword = false;
            return (0x0F != (temp[0] & 0x0F)) ? true : false;
        }

        #endregion

        #region Others

        /// <summary>
        /// Callback handed to both IO tabs in UpdateConfigViewModel.
        /// </summary>
        private void IOUpdateStatus(bool refreshed)
        {
            ioRefreshed = refreshed;
        }

        private void UpdateConfigurablOnStatusChanged()
        {
            ushort controlValue;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out controlValue);
        }

        #endregion

        #region DataDisplay

        /// <summary>
        /// Builds one ChannelData row per current input sensor in list order, where position i maps
        /// to the float at SS_SENSOR_VALUE0 + 2*i because each value spans two 16-bit Modbus
        /// registers. For each sensor it also collects alarm labels from the function blocks bound
        /// to it, converts the value to the globally selected unit when the sensor's unit is known,
        /// and replaces the value with a text for special states.
        /// </summary>
        private void SetChannelData()
        {
            float value = float.NaN;
            uint status = 0;
            int i = 0;

            StringBuilder statusType = new StringBuilder();
            foreach (SensorViewModel sensor in CurrentSensors)
            {
                int flag = 0;
                bool statusClearVisible = false;
                int currentSensorIndex = sensor.GetSensorIndex();

                if (null != ProgramManager)
                {
                    // A new builder per sensor so labels do not carry over between sensors;
                    // without a ProgramManager the single empty builder created above is used for
                    // every row.
                    statusType = new StringBuilder();

                    // check function block alarms
                    for (int j = 0; j < ProgramManager.FunctionBlockList.Count; j++)
                    {
                        // Only defined blocks whose first word has bits 0x1E clear and whose bits
                        // 0x3F00 hold this sensor's index are checked; e.g. a word of 0x0300
                        // matches index 3, while 0x0302 does not.
                        if (ProgramManager.FunctionBlockList[j].FunctionBlockDefined)
                        {
                            uint currentFBUint32 = ProgramManager.FunctionBlockList[j].FunctionWordList[0];
                            if (((currentFBUint32 & 0x1E) == 0) && ((currentFBUint32 & 0x3F00) >> 8 == currentSensorIndex))
                            {
                                ushort alarmStatus = 0;
                                // Each function block has its own alarm register at SS_FB_ALARM
                                // plus the block index.
                                Proxy.Read((int)SS_Modbus_Register.SS_FB_ALARM + j, out alarmStatus);
                                // Bit 0x80 marks an active alarm and bits 0x60 pick the label,
                                // e.g. 0xA0 gives LO and 0xE0 gives BAND; one sensor can collect
                                // several labels, one per line.
                                if ((alarmStatus & 0x80) != 0)
                                {
                                    flag = -1;
                                    statusClearVisible = true;
                                    switch (alarmStatus & 0x60)
                                    {
                                        case 0x00:
                                            statusType.Append("HI\r\n");
                                            break;
                                        case 0x20:
                                            statusType.Append("LO\r\n");
                                            break;
                                        case 0x40:
                                            statusType.Append("HI/LO\r\n");
                                            break;
                                        case 0x60:
                                            statusType.Append("BAND\r\n");
                                            break;
                                    }

                                }
                            }
                        }
                    }
                }

                // A failed read becomes NaN, which is shown as OPEN further down.
                if (Proxy.Read(SS_Modbus_Register.SS_SENSOR_VALUE0 + i * 2, out value) != 0)
                {
                    value = float.NaN;
                }

                var stype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(sensor.MeasurementType));

                // Known units are converted in two steps, first to the standard unit of the
                // measurement type and then to the user's selected unit at the sensor's precision;
                // a conversion error keeps the value as it was. Unknown units are only rounded to
                // the precision.
                if (sensor.FoundGlobalSensorUnit)
                {
                    try
                    {
                        value = MeasurementUtil.Instance.ConvertToStandard(value, stype, sensor.Units);
                        value = MeasurementUtil.Instance.ConvertToSpecified(value, sensor.ipsoPrecision, stype, PeldenorSFGlobalSettings.Instance.UnitSelections[stype]);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    value = (float)Math.Round(value, (int)sensor.ipsoPrecision);
                }

                ChannelData data = new ChannelData
                {
                    Name = sensor.Name,
                    Value = value,
                    Flag = flag,
                    UniqueId = sensor.UniqueId,
                    StatusClearVisible = statusClearVisible,
                    StatusType = statusType.ToString(),
                    SensorIndex = sensor.GetSensorIndex(),
                    Units = SmartSensorUIHelper.GetDisplayUnit(sensor, stype),
                    Type = stype,
                    ClearAlarm = new Action<int>(sensorIndex =>
                                {
                                   ClearAlarm(sensorIndex);
                                })
                };
                // Digital inputs pack two states into the value: bit 0 is IN0 and bit 1 is IN1, so
                // a value of 2 shows IN0:0 | IN1:1.
                data.StrValue = data.Value.ToString();
                if (sensor.MeasurementType == SmartSensor_Measurement_Types.SH_TYPE_DIGITAL)
                {
                    int value0 = ((int)data.Value) & 0x1;
                    int value1 = ((int)data.Value >> 1) & 0x1;
                    data.StrValue = string.Format("IN0:{0} | IN1:{1}", value0, value1);
                }

                // The same register is read again as a raw 32-bit pattern so that special codes
                // can be matched; each recognised code replaces the value, type and units with a
                // text.
                Proxy.Read((int)SS_Modbus_Register.SS_SENSOR_VALUE0 + i * 2, out status);
                switch (status)
                {
                    case 0x7F800001:
                        SetDisplayValue(data, "OPEN");
                        break;
                    case 0x7F800003:
                        SetDisplayValue(data, "RANGE");
                        break;
                    case 0x7F800002:
                        SetDisplayValue(data, "SHORT");
                        break;
                }
                // Any other NaN, including a failed read, is shown as OPEN.
                if (float.IsNaN(data.Value))
                {
                    SetDisplayValue(data, "OPEN");
                }

                DeviceInputData.Add(data);
                i++;
            }
            return;
        }

        /// <summary>
        /// Formats two digital states as numbers, then On/Off, then Open/Closed; e.g. digit0 = 1
        /// and digit1 = 0 give 1|0,On|Off,Open|Closed. Any non-zero digit counts as On and Open.
        /// </summary>
        private string GetReportString(int digit0, int digit1)
        {
            StringBuilder status = new StringBuilder();
            status.Append(string.Format("{0}|{1},", digit0, digit1));
            if (digit0.Equals(0))
            {
                status.Append("Off|");
            }
            else
            {
                status.Append("On|");
            }
            if (digit1.Equals(0))
            {
                status.Append("Off,");
            }
            else
            {
                status.Append("On,");
            }
            if (digit0.Equals(0))
            {
                status.Append("Closed|");
            }
            else
            {
                status.Append("Open|");
            }
            if (digit1.Equals(0))
            {
                status.Append("Closed");
            }
            else
            {
                status.Append("Open");
            }

            return status.ToString();
        }

        /// <summary>
        /// Clearing the type and units leaves the text alone in the display row.
        /// </summary>
        private static void SetDisplayValue(ChannelData data, string display)
        {
            data.Type = null;
            data.Units = string.Empty;
            data.StrValue = display;
        }

        /// <summary>
        /// Mirrors SetChannelData for outputs: output j is the float at SS_OUTPUT_VALUE0 + 2*j, and
        /// a switch output shows OFF for 0 and ON for any other value. No alarm checks or unit
        /// conversion apply here.
        /// </summary>
        private void SetOutputChannelData()
        {
            float value = float.NaN;
            int j = 0;
            foreach (OutputViewModel output in CurrentOutputs)
            {
                Proxy.Read(SS_Modbus_Register.SS_OUTPUT_VALUE0 + 2 * j, out value);
                ChannelData data = new ChannelData
                {
                    Name = output.Name,
                    Value = value,
                    Flag = 0,
                    Type = SmartSensorUIHelper.GetStandardOutputType(output.GetOutputType()), 
                    UniqueId = output.UniqueId,
                    StatusClearVisible = false
                };
                if (output.GetOutputType() == SmartSensor_Output_Types.SH_OUTPUT_SWITCH)
                {
                    SetDisplayValue(data, data.Value == 0 ? "OFF" : "ON");
                }
                DeviceOutputData.Add(data);
                j++;
            }
            return;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// After the base handling, a connected parent is told about the deselection with
        /// CustomFunc(1, id, null) and the cached view data is cleared. DeviceID must parse as a
        /// decimal int here, or int.Parse throws.
        /// </summary>
        public override void HandleDeselectEvent()
        {
            base.HandleDeselectEvent();
            if (Parent != null && Parent.IsConnected)
            {
                int deviceID = int.Parse(DeviceID);
                Parent.CustomFunc(1, deviceID, null);
                ClearCache();
            }
        }

        /// <summary>
        /// The extract dialog starts from the device's current log start and end times.
        /// </summary>
        public override DataExtractViewModel GetDeviceDataExtractViewMode(Action<DataExtractionSetting> dataExtract)
        {
            SmartSensorExtractViewModel vm = new SmartSensorExtractViewModel();
            uint record_start = 0;
            uint record_end = 0;
            Proxy.Read(SS_Modbus_Register.SS_RECORD_START_TIME, out record_start);
            Proxy.Read(SS_Modbus_Register.SS_RECORD_END_TIME, out record_end);
            vm.Ini(record_start, record_end, this, dataExtract);
            return vm;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It first sends a full-range extract request,
        /// logs the current record window, and polls without delay for the log-ready bit or
        /// cancellation. It then seeks or erases according to the setting type and, for every type
        /// except EraseNew, reads the records by blocking on ReadExtract.
        /// </summary>
        public override void ExtractData(DataExtractionSetting setting, CancellationToken token)
        {
            uint startDtValue = 0;
            uint endDtValue = 0;
            // 0 to maxTime covers the whole log; the same request is sent again after extraction
            // ends.
            SendExtractRequest(0, maxTime, (int)SS_Trigger_Log.SH_TXRQ_EXTRACT);

            Proxy.Read(SS_Modbus_Register.SS_RECORD_START_TIME, out startDtValue);
            Proxy.Read(SS_Modbus_Register.SS_RECORD_END_TIME, out endDtValue);
            UILogger.LogDebug("ExtractData Current logger record pointer state", "Start: " + SSUtil.ConvertValueToDateTime(startDtValue) + ", End: " + SSUtil.ConvertValueToDateTime(endDtValue));

            // Check Logger Status before extracting
            UILogger.LogDebug("ExtractData", " Checking extract status ...");
            ushort sysStatus = 0;
            while ((sysStatus & (ushort)SmartSensor_Status.SH_STATUS_LOG_RDY) == 0 && !token.IsCancellationRequested)
            {
                Proxy.Read((int)SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out sysStatus);
            }
            UILogger.LogDebug("ExtractData", string.Format("Extract status {0}", sysStatus));

            switch (setting.Type)
            {
                case DataExtractType.RangeExtract:
                    {
                        // Get start and end date time
                        startDtValue = SSUtil.ConvertDateTimeToValue(setting.StartDateTime.ToString());
                        // The dates pass through their string form into the device time format;
                        // for a range extract this end value is also the stop time in ReadExtract.
                        endDtValue = SSUtil.ConvertDateTimeToValue(setting.EndDateTime.ToString());
                        UILogger.LogDebug("ExtractData", string.Format("Extract range: [{0} - {1}] [{2} - {3}] ...", setting.StartDateTime.ToString(), setting.EndDateTime.ToString(), startDtValue, endDtValue));

                        // Seek
                        SetDeviceLogTrackingState(DataExtractType.RangeExtract);
                        // SetDeviceLogTrackingState has switched tracking off before this range
                        // request is written.
                        SendExtractRequest(startDtValue, endDtValue, (int)SS_Trigger_Log.SH_EXTRACT_BETWEEN);
                        ushort seekStep = 0;
                        Proxy.Read(SS_Modbus_Register.SS_SEEK_STEP, out seekStep);
                        UILogger.LogDebug("ExtractData", string.Format("Seek step: {0} ...", seekStep));
                        ReadCurrentDeviceStartEndTime();
                        break;
                    }
                case DataExtractType.ExtractNew:
                    {
                        DoExtractNew();
                        break;
                    }
                case DataExtractType.ExtractAll:
                    {
                        UILogger.LogDebug("ExtractData", "Extract all ...");
                        SetDeviceLogTrackingState(DataExtractType.ExtractAll);
                        SendExtractRequest(0, maxTime, (int)SS_Trigger_Log.SH_TXRQ_EXTRACT);
                        ReadCurrentDeviceStartEndTime();
                        break;
                    }
                case DataExtractType.EraseNew:
                case DataExtractType.EraseAll:
                    {
                        DoClearAllDeviceLogData();
                        break;
                    }
                // Unknown types return before any record is read.
                default:
                    return;
            }

            // EraseAll still goes to ReadExtract, which reports the deletion and returns; EraseNew
            // returns right after the erase.
            if (setting.Type != DataExtractType.EraseNew)
            {
                ReadExtract(setting.Type, endDtValue, token).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Sends an erase request with both time registers at maxTime, then polls the log-ready bit
        /// every 500 ms for up to 120 reads, about 60 s, before logging the new record window.
        /// </summary>
        public void DoClearAllDeviceLogData()
        {
            UILogger.LogDebug("ExtractData Clear All data", "...");
            SendExtractRequest(maxTime, maxTime, (int)SS_Trigger_Log.SH_TXRQ_ERASE);
            ushort SysStatus = 0;
            int timeOut = 120;
            while ((SysStatus & (ushort)SmartSensor_Status.SH_STATUS_LOG_RDY) == 0 && timeOut-- > 0)
            {
                Proxy.Read((int)SS_Modbus_Register.SS_SENSOR_SYSTEM_STATUS, out SysStatus);
                if ((SysStatus & (ushort)SmartSensor_Status.SH_STATUS_LOG_RDY) == 0)
                {
                    Thread.Sleep(500);
                }
            }
            ReadCurrentDeviceStartEndTime();
        }

        /// <summary>
        /// Turns record tracking on if needed and, when the enable bit is set, triggers extraction
        /// of new data; SetDeviceLogTrackingState runs first so that the check below normally
        /// passes.
        /// </summary>
        private void DoExtractNew()
        {
            UILogger.LogDebug("ExtractData Extract New", "...");
            SetDeviceLogTrackingState(DataExtractType.ExtractNew);

            // Check logging is on
            ushort controlValue;
            Proxy.Read(SS_Modbus_Register.SS_CONTROL_BITS, out controlValue);
            if ((controlValue & (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN) == (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN)
            {
                Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)SS_Trigger_Log.SH_EXTRACT_NEW);             // Write 2 to Trigger for extract new data - CMD_EXTRACT_NEW.
            }
        }

        /// <summary>
        /// Reads log records one by one until the device timestamp reaches the stop time,
        /// ProgressStatus reports a timeout, or the token is cancelled. A clear top bit in the
        /// timestamp marks a sensor record and a set top bit a diagnostic record; the low 31 bits
        /// are the time either way. After each handled record SH_EXTRACT_DONE is written before the
        /// next timestamp is read.
        /// </summary>
        private async Task ReadExtract(DataExtractType type, uint currentEndTime, CancellationToken token)
        {
            // Clear current data to display
            if (DeviceHistoricData == null)
            {
                DeviceHistoricData = new ObservableCollection<DataCollection>();
            }
            DeviceHistoricData.Clear();

            // Special case delete data, just return
            if (type == DataExtractType.EraseAll)
            {
                // EraseAll reaches here from ExtractData after the erase; progress is set to done
                // and live recording resumes.
                ProgressStatus.Progress = 100;
                MessageBox.Show("All log data is successfully deleted", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                RecordingLive = true;
                return;
            }

            bool next = true;
            int count = 0;
            ProgressStatus.DateTime = DateTime.Now;
            uint extractTime = 0;

            // Set the extract range to max if the user did not select any specific range
            // otherwise set the range to the specified range.
            uint extractMaxTime = (uint)(type == DataExtractType.RangeExtract ? currentEndTime : maxTime);
            UILogger.LogDebug("ReadExtract", "Start extracting...");
            UILogger.LogDebug("ReadExtract", string.Format("extractMaxTime: ({0}[{1}]), current device end time: ({2}[{3}])"
                                             , SSUtil.ConvertValueToDateTime(extractMaxTime), extractMaxTime
                                             , SSUtil.ConvertValueToDateTime(currentEndTime), currentEndTime));
            while (next)
            {
                Proxy.Read(SS_Modbus_Register.SS_LOG_TIMESTAMP, out extractTime);
                if (extractTime >= extractMaxTime)
                {
                    ProgressStatus.Progress = 100;
                    next = false;
                }
                else
                {
                    // The timestamp is read a second time before it is classified.
                    Proxy.Read(SS_Modbus_Register.SS_LOG_TIMESTAMP, out extractTime);
                    if ((extractTime & 0x80000000) == 0)
                    {
                        // A failed sensor read skips the count, the SH_EXTRACT_DONE write and the
                        // timeout check below, so the same record is retried unless timeout or
                        // cancellation ends the loop.
                        if (!await ReadDeviceData(extractTime & timeMask, token))
                        {
                            if (ProgressStatus.UpdateStatusCheckTimeout(count, 20) || token.IsCancellationRequested)
                            {
                                ProgressStatus.Progress = 100;
                                next = false;
                            }
                            continue;
                        }
                    }
                    else
                    {
                        ReadDeviceDiagnosticData(extractTime & timeMask);
                    }
                    count++;
                }
                Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)SS_Trigger_Log.SH_EXTRACT_DONE);

                // UpdateStatusCheckTimeout gets the record count and 20; a true result stops the
                // loop and resets the extract request.
                if (ProgressStatus.UpdateStatusCheckTimeout(count, 20) || token.IsCancellationRequested)
                {
                    ProgressStatus.Progress = 100;
                    next = false;
                    SendExtractRequest(0, maxTime, (int)SS_Trigger_Log.SH_TXRQ_EXTRACT);
                }
            }
            UILogger.LogDebug("ReadExtract", string.Format("Record Count: {0}", count));

            // Disable extract requests
            SendExtractRequest(0, maxTime, (int)SS_Trigger_Log.SH_TXRQ_EXTRACT);
            // count includes diagnostic records, so this message appears only when no record of
            // either kind was handled.
            if (count == 0)
            {
                MessageBox.Show("No record is returned from the device.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Reads the four logged floats and spreads them over the current input sensors in list
        /// order, sensor i getting data[i], with the same unit handling as the live display.
        /// CurrentSensors is refreshed first because sensor type and units are not stored in the
        /// log. Returns false only when the read yields no array; cancellation stops the loop after
        /// resetting the extract request but still returns true.
        /// </summary>
        private async Task<bool> ReadDeviceData(uint maskedExtractTime, CancellationToken token)
        {
            double valueByUnit = 0;
            float[] data = new float[4];

            Proxy.Read(SS_Modbus_Register.SS_LOG_SENSOR_DATA0, out data, 4 * sizeof(float));

            if (null == data)
            {
                return false;
            }

            CurrentAvailableDeviceSensors(); // status & type are not saved in the device

            if (CurrentSensors?.Count > 0)
            {
                int i = 0;
                await Task.Run(() =>
                {
                    string stype = string.Empty;
                    foreach (SensorViewModel svm in CurrentSensors)
                    {
                        // Each value is timestamped from the masked record time, passed through
                        // the device date string.
                        var datetime = DateTime.Parse(SSUtil.ConvertValueToDateTime(maskedExtractTime));

                        valueByUnit = data[i];

                        stype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(svm.Units, SmartSensorUIHelper.GetStandardMeasurementType(svm.MeasurementType));

                        if (svm.FoundGlobalSensorUnit)
                        {
                            try
                            {
                                if (!float.IsNaN(data[i]))
                                {
                                    var iValueToC = MeasurementUtil.Instance.ConvertToStandard(data[i], stype, svm.Units);
                                    valueByUnit = MeasurementUtil.Instance.ConvertToSpecified(iValueToC, svm.ipsoPrecision, stype, PeldenorSFGlobalSettings.Instance.UnitSelections[stype]);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            valueByUnit = (float)Math.Round(data[i], (int)svm.ipsoPrecision);
                        }

                        // Cancel abort if user presses cancel button
                        if (token.IsCancellationRequested)
                        {
                            SendExtractRequest(0, maxTime, (int)SS_Trigger_Log.SH_TXRQ_EXTRACT);
                            break;
                        }

                        // Populate the List DeviceHistoricData for plotting
                        var sdata = DeviceHistoricData.Where(qq => qq.Name.Equals(svm.Name)).Select(ss => ss).FirstOrDefault();
                        // if no sensor in the list, create a new sensor view and add to the list
                        if (null == sdata)
                        {
                            DeviceHistoricData.Add(new DataCollection { Name = svm.Name, MeasurementType = stype });
                        }

                        // Update the plot view for this sensor
                        SetDataPoint(svm.Name, valueByUnit, datetime);

                        i++;
                    }

                },token);
            }

            return true;
        }

        /// <summary>
        /// Reads the four 32-bit words of a diagnostic record; word 0 is the record type and the
        /// other words fill the annotation text, e.g. for SH_ON word 1 is shown as a second time.
        /// Each type gets its own marker shape and colour, and unknown types are only logged.
        /// </summary>
        private void ReadDeviceDiagnosticData(uint maskedExtractTime)
        {
            uint[] value = new uint[4];
            Proxy.Read(SS_Modbus_Register.SS_LOG_SENSOR_DATA0, out value, 4 * sizeof(uint));

            switch (value?[0])
            {
                case (uint)Log_Record_Types.SH_USER:
                    // PreparedAnnotation is started without being awaited, so the annotation may
                    // be added after this method returns.
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} - V {1} {2} \r\nat {3}", Log_Record_Types.SH_USER, value[2], "°C", SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Plus, OxyColors.Blue, 3);
                    break;
                case (uint)Log_Record_Types.SH_ALARM_CLEARED:
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} - V {1} {2} \r\nat {3}", Log_Record_Types.SH_ALARM_CLEARED, value[2], "°C", SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Circle, OxyColors.Brown);
                    break;
                case (uint)Log_Record_Types.SH_OFF:
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} - V {1} {2} \r\nat {3}", Log_Record_Types.SH_OFF, value[2], "°C", SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Square, OxyColors.CadetBlue);
                    break;
                case (uint)Log_Record_Types.SH_SENSOR_ERROR:
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} - {1}  {2} \r\nat {3}", Log_Record_Types.SH_SENSOR_ERROR, value[1], value[2], SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Diamond, OxyColors.Red);
                    break;
                case (uint)Log_Record_Types.SH_ON:
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} -{1} \r\nat {2}", Log_Record_Types.SH_ON, SSUtil.ConvertValueToDateTime(value[1]), SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Cross, OxyColors.DarkBlue, 3);
                    break;
                case (uint)Log_Record_Types.SH_OUTPUT_STATUS:
                    PreparedAnnotation(maskedExtractTime, string.Format("{0} - sensor: {1}, output: {2} \r\nat {3}", Log_Record_Types.SH_OUTPUT_STATUS, value[1], value[2], SSUtil.ConvertValueToDateTime(maskedExtractTime)),
                                       MarkerType.Triangle, OxyColors.Black);
                    break;
                default:
                    UILogger.LogDebug("ExtractData", string.Format("User: {0}, {1}, {2}?? at {3}", value?[1], value?[2], value?[3], SSUtil.ConvertValueToDateTime(maskedExtractTime)));
                    break;
            }
        }

        /// <summary>
        /// Adds one point annotation at the record time and a fixed Y of 30 to every sensor
        /// collection present at that moment; collections created by later records do not get it.
        /// </summary>
        private async Task PreparedAnnotation(uint extractTime, string annotation, MarkerType markerType, OxyColor fillColor, double strokeThickness = 0)
        {
            await Task.Run(() =>
            {
                var datetime = DateTime.Parse(SSUtil.ConvertValueToDateTime(extractTime));
                foreach (var dc in DeviceHistoricData)
                {
                    dc.Annotations.Add(new PointAnnotation
                    {
                        X = DateTimeAxis.ToDouble(datetime),
                        Y = 30,
                        Shape = markerType,
                        StrokeThickness = strokeThickness,
                        Fill = fillColor,
                        ToolTip = annotation,
                    });
                }
            });
        }

        /// <summary>
        /// Appends a point to the named collection and keeps its range: MaxValue becomes the larger
        /// of the earlier points and the new value, MinValue the smaller. E.g. with points 2 and 5,
        /// a new 3 keeps 5 and 2, while a new 7 makes MaxValue 7. An unknown name adds nothing.
        /// </summary>
        private void SetDataPoint(string deviceName, double valueByUnit, DateTime dt)
        {
            double maxValue = 0;
            double minValue = 0;
            var data = DeviceHistoricData.Where(qq => qq.Name.Equals(deviceName)).Select(ss => ss).FirstOrDefault();
            if (data != null)
            {
                maxValue = data.Points.Where(qq => qq.Y > valueByUnit).Select(ss => ss.Y).DefaultIfEmpty(valueByUnit).Max();
                minValue = data.Points.Where(qq => qq.Y < valueByUnit).Select(ss => ss.Y).DefaultIfEmpty(valueByUnit).Min();

                data.MaxValue = maxValue > valueByUnit ? maxValue : valueByUnit;
                data.MinValue = minValue > valueByUnit ? valueByUnit : minValue;

                data.Points.Add(new DataPoint(DateTimeAxis.ToDouble(dt), valueByUnit));
            }
        }

        /// <summary>
        /// The start and end registers are written before the command, so the range is in place by
        /// the time the command register changes.
        /// </summary>
        private void SendExtractRequest(uint startDtValue, uint endDtValue, int request)
        {
            Proxy.Write(SS_Modbus_Register.SS_RECORD_START_TIME, startDtValue, 0);
            Proxy.Write(SS_Modbus_Register.SS_RECORD_END_TIME, endDtValue, 0);
            Proxy.Write(SS_Modbus_Register.SS_SENSOR_COMMAND, (ushort)request, 0);
        }

        /// <summary>
        /// Reads the log window and record count for the debug log; the callers here ignore the
        /// returned count.
        /// </summary>
        private int ReadCurrentDeviceStartEndTime()
        {
            uint startValue;
            Proxy.Read(SS_Modbus_Register.SS_RECORD_START_TIME, out startValue);

            uint endDtValue;
            Proxy.Read(SS_Modbus_Register.SS_RECORD_END_TIME, out endDtValue);

            ushort numberOfRecords;
            Proxy.Read(SS_Modbus_Register.SS_RECORD_NUMBER, out numberOfRecords);
            UILogger.LogDebug("ReadCurrentDeviceStartEndTime", string.Format("Start: {0} - End: {1} - Record #: {2}", SSUtil.ConvertValueToDateTime(startValue), SSUtil.ConvertValueToDateTime(endDtValue), numberOfRecords));

            return numberOfRecords;
        }

        /// <summary>
        /// ExtractNew needs record tracking on, while range and full extracts need it off; the
        /// enable bit is flipped only when it is in the wrong state, and other types leave it
        /// unchanged.
        /// </summary>
        private void SetDeviceLogTrackingState(DataExtractType type)
        {
            ushort controlValue;
            Proxy.Read(SS_Modbus_Register.SS_CONTROL_BITS, out controlValue);
            switch (type)
            {
                case DataExtractType.ExtractNew:
                    {
                        if ((controlValue & (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN) != (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN)
                        {
                            controlValue = UpdateLogTracking(controlValue);
                        }
                        break;
                    }
                case DataExtractType.RangeExtract:
                case DataExtractType.ExtractAll:
                    {
                        if ((controlValue & (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN) == (int)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN)
                        {
                            controlValue = UpdateLogTracking(controlValue);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// XOR flips only the enable bit and keeps the other control bits as read; the new value is
        /// written back and returned.
        /// </summary>
        private ushort UpdateLogTracking(ushort controlValue)
        {
            controlValue = (ushort)(controlValue ^ (ushort)SS_Control_Bits.SH_CONTRO_SET_RECORD_EN);
            Proxy.Write(SS_Modbus_Register.SS_CONTROL_BITS, controlValue, 0);
            return controlValue;
        }

        /// <summary>
        /// Refreshes both lists from the tabs; if a tab is missing, its list keeps its previous
        /// value.
        /// </summary>
        private void CurrentAvailableDeviceSensors()
        {
            SetCurrentDeviceSensors();
            SetCurrentDeviceOutputs();
        }

        private void SetCurrentDeviceSensors()
        {
            var svm = DeviceConfigurableViewModels?.Where(qq => qq.Name.Equals("Inputs")).FirstOrDefault() as SensorConfigureViewModel;
            if (svm != null)
            {
                // Only Input category items are taken, and each must be a SensorViewModel or Cast
                // throws.
                CurrentSensors = svm.IOs.Where(qq => qq.Category.Equals(IOCategory.Input)).Cast<SensorViewModel>().Select(ss => ss).ToList();
            }
            return;
        }

        private void SetCurrentDeviceOutputs()
        {
            var svm = DeviceConfigurableViewModels?.Where(qq => qq.Name.Equals("Outputs")).FirstOrDefault() as SensorConfigureViewModel;
            if (svm != null)
            {
                CurrentOutputs = svm.IOs.Where(qq => qq.Category.Equals(IOCategory.Output)).Cast<OutputViewModel>().Select(ss => ss).ToList();
            }
        }

        /// <summary>
        /// After the base switch, the newly selected tab recalculates its dynamic properties.
        /// </summary>
        public override void SwitchViewModel(string viewModelName)
        {
            base.SwitchViewModel(viewModelName);
            SelectedConfigurationViewModel?.RefreshDynamicProperties();
        }

        public override void SwitchViewModel()
        {
            SwitchViewModel("Inputs");
        }

        /// <summary>
        /// Returns false for a locked device or when NewDeviceDetected reports none. Otherwise it
        /// returns true, first showing the onboarding wizard modally when popup is set; the await
        /// lasts until that dialog closes.
        /// </summary>
        public async override Task<bool> PopOnboardingWizard(bool popup = false)
        {
            if (IsDeviceLocked)
            {
                return false;
            }

            if (!NewDeviceDetected())
            {
                return false;
            }

            if (popup)
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OnboardingWindowView onBoardWindow = new OnboardingWindowView();
                        onBoardWindow.Closed += OnboardingClosed;
                        OnboardingWindowViewModel winVM = new OnboardingWindowViewModel(this);

                        onBoardWindow.DataContext = winVM;

                        onBoardWindow.Owner = Application.Current.MainWindow;
                        onBoardWindow.ShowDialog();
                    }));
            }
            return true;
        }

        /// <summary>
        /// When the wizard has finished, the selected IO tab has its Refreshed flag cleared.
        /// </summary>
        private void OnboardingClosed(object sender, EventArgs e)
        {
            if ((sender as OnboardingWindowView).DataContext is OnboardingWindowViewModel vm && vm.IsWizardFinished)
            {
                if (SelectedConfigurationViewModel is SensorConfigureViewModel io)
                {
                    io.Refreshed = false;
                }
            }
        }

        /// <summary>
        /// Awaitable form of LoadDeviceExtraData: it waits until the program manager is built and
        /// does not check the lock state.
        /// </summary>
        public async override Task LoadDeviceExtraDataAsync()
        {
            await EnsureProgramManagerAsync();
        }

        /// <summary>
        /// Starts building the program manager in the background and returns true at once; a locked
        /// device gets none and false.
        /// </summary>
        public override bool LoadDeviceExtraData()
        {
            if (IsDeviceLocked)
            {
                return false;
            }

            StartProgramManager();
            return true;
        }

        #endregion

        #region connected decives

        /// <summary>
        /// The subscription is kept so ClearCache can remove it.
        /// </summary>
        public override void RegisterMessageEventAggregator(MessageEventAggregator<ConnectedDeviceCollection> aggregator)
        {
            messageAggregator = aggregator;
            subscription = aggregator.Subscribe(UpdateConnectedDevices);
        }

        /// <summary>
        /// Sets the value of the named output in the tab named IOs; returns without change when no
        /// such tab or output is found.
        /// </summary>
        private void UpdateOutputValue(string outputName, float value)
        {
            SensorConfigureViewModel svm = DeviceConfigurableViewModels.FirstOrDefault(o => o.Name.Equals("IOs")) as SensorConfigureViewModel;
            OutputViewModel op = svm?.IOs?.FirstOrDefault(o => o.Name.Equals(outputName)) as OutputViewModel;

            if (op == null)
            {
                return;
            }

            op.SetValue(value);
        }

        /// <summary>
        /// The high and low bytes of SS_MAX_SENSOR_AND_OUPUT hold the counts, e.g. 0x0402 gives 4
        /// sensors and 2 outputs.
        /// </summary>
        private void RetrieveProbeInfo()
        {
            ushort status;

            //get number of sensor/outputs
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_TYPE0, out status);

            Proxy.Read(SS_Modbus_Register.SS_MAX_SENSOR_AND_OUPUT, out status);
            _numSensors = (byte)(status >> 8);
            _numOutputs = (byte)(status & 0xff);
        }

        /// <summary>
        /// Reports a new device only when the low 7 bits of the switch change register read 0 on
        /// two reads in a row and the hardware type is T_SHT0 or T_SHT1.
        /// </summary>
        private bool NewDeviceDetected()
        {
            ushort switchInfo = 0;

            Proxy.Read(SS_Modbus_Register.SS_SWITCH_CHANGE_INFO, out switchInfo);
            UILogger.LogInformation("NewDeviceDetected", string.Format("Switch Info: {0}", switchInfo));

            if ((switchInfo & 0x7F) == 0)
            {
                Proxy.Read(SS_Modbus_Register.SS_SWITCH_CHANGE_INFO, out switchInfo);
                UILogger.LogInformation("NewDeviceDetected", string.Format("Switch Info checked second time: {0}", switchInfo));


                if ((switchInfo & 0x7F) == 0)
                {
                    if (HardwareType == (ushort)SS_Hardware_Types.T_SHT0 || HardwareType == (ushort)SS_Hardware_Types.T_SHT1)
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// The first call only creates the collection and drops the incoming items. Later calls,
        /// under lockObj, treat any item with an empty IP address as a removal notice: matching
        /// entries are removed and nothing else is applied. Otherwise each item is added when no
        /// entry has the same PanId and DeviceId, or updated in place.
        /// </summary>
        internal void UpdateConnectedDevices(ConnectedDeviceCollection connectedDevices)
        {
            if (ConnectedDevices == null)
            {
                ConnectedDevices = new ConnectedDeviceCollection();
                return;
            }

            lock (lockObj)  // temporary solution
            {
                var cache = connectedDevices.Where(qq => string.IsNullOrEmpty(qq.IPAddress))?.ToList();
                if (cache?.Count > 0)     // this is the information ticket
                {
                    for (int i = 0; i < cache.Count; ++i)
                    {
                        int index = ConnectedDevices.FindItem(cache[i]);
                        if (index != -1)
                        {
                            // The lock is already held here; C# Monitor locks are re-entrant on
                            // the same thread, so this nested lock does not block.
                            lock (lockObj)  // temporary solution
                            {
                                ConnectedDevices.RemoveAt(index);
                                connectedDeviceChanged = true;
                            }
                        }
                    }
                    return;
                }

                foreach (ConnectedDevices item in connectedDevices)
                {
                    var exist = ConnectedDevices.Where(qq => qq.PanId.Equals(item.PanId) && qq.DeviceId.Equals(item.DeviceId)).FirstOrDefault();

                    if (null == exist)
                    {
                        ConnectedDevices.Add(item);
                        connectedDeviceChanged = true;
                    }
                    else
                    {
                        ConnectedDevices.Update(item);
                    }
                }
            }
        }

        #endregion

        #region device info

        /// <summary>
        /// A locked device shows a login hint as its model and a placeholder name. Otherwise the
        /// 16-byte name register is decoded, and a missing array gives an empty name.
        /// </summary>
        public override string ReadDeviceName()
        {
            if (IsDeviceLocked)
            {
                Model = "Right click to login";
                return "Locked by password.";
            }
            byte[] temp;
            Proxy.Read(SS_Modbus_Register.SS_DEVICE_NAME, out temp, deviceNameMaxLength);
            return temp != null ? PeldenorEncoder.GetString(temp) : string.Empty;
        }

        /// <summary>
        /// Converts the device's UTC time to a local string and updates the Current Time attribute
        /// in place when it already exists.
        /// </summary>
        internal string ReadDeviceCurrentTime()
        {
            uint temp;
            Proxy.Read(SS_Modbus_Register.SS_DEVICE_CURRENT_TIME, out temp);
            string deviceTime = SSUtil.ConvertUTCValueToLocalDateTime(temp);

            var item = DeviceAttributes.FirstOrDefault(o => o.Name == "Current Time");
            if (item != null)
            {
                item.Value = deviceTime;
            }
            return deviceTime;
        }

        /// <summary>
        /// Writes the name into the 16-byte name register and copies it to both IO tabs.
        /// </summary>
        public override void UpdateDeviceName(string name)
        {
            ModelName = name;
            UpdateDeviceName(name, deviceNameMaxLength);
        }

        private void UpdateDeviceName(string name, int nameLength)
        {
            // The name is encoded with nameLength as the length argument before the write.
            byte[] namePhrase = PeldenorEncoder.GetBytes(name, nameLength);
            Proxy.Write(SS_Modbus_Register.SS_DEVICE_NAME, namePhrase);

            var svm = DeviceConfigurableViewModels?.Where(qq => qq.Name.Equals("Inputs")).FirstOrDefault() as SensorConfigureViewModel;
            if (svm != null)
            {
                svm.DeviceName = name;
            }

            svm = DeviceConfigurableViewModels?.Where(qq => qq.Name.Equals("Outputs")).FirstOrDefault() as SensorConfigureViewModel;
            if (svm != null)
            {
                svm.DeviceName = name;
            }
        }

        /// <summary>
        /// Writes whole seconds elapsed since the basis moment in the code, e.g. a time one day
        /// after it gives 86400; the division drops any fraction of a second.
        /// </summary>
        public override void UpdateDeviceTime(DateTime time)
        {
            DateTime basis = new DateTime(2000, 1, 1, 0, 0, 0);
            uint temp = (uint) ((time.Ticks - basis.Ticks) / TimeSpan.TicksPerSecond);
            Proxy.Write(SS_Modbus_Register.SS_DEVICE_CURRENT_TIME, temp);
        }

        // refresh
        private void RefreashDeviceAttributes()
        {
            ReadOperatingParameters();
        }

        /// <summary>
        /// Refreshes the operating attributes. The voltage/temperature register holds tenths of a
        /// volt in its low byte and a signed temperature in its high byte, e.g. 0xF678 gives 12 V
        /// and −10 before conversion to the selected temperature unit.
        /// </summary>
        private void ReadOperatingParameters()
        {
            uint temp;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_OPERATING_TIME, out temp);
            SetAttribute("Operating Time", ConvertUtil.TimeToString(temp));

            Proxy.Read(SS_Modbus_Register.SS_SENSOR_CALIB_TIME, out temp);
            SetAttribute("Calibration Time", ConvertUtil.TimeToString(temp));

            ushort htemp;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_USER_HOURS, out htemp);
            SetAttribute("User Hours", htemp.ToString());

            SetAttribute("Current Time", ReadDeviceCurrentTime());
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_VOLTAGE_TEMPERATURE, out htemp);
            SetAttribute("Operating Voltage", ((htemp & 0xFF) / (double)10.0).ToString() + " V");
            int t = (htemp >> 8) & 0xFF;
            if ((t & 0x80) > 0)
            {
                t = (sbyte)t;
            }
            // The converted temperature is truncated to a whole number by the int cast.
            t = (int) MeasurementUtil.Instance.ConvertToSpecified(t, 1, "Temperature", PeldenorSFGlobalSettings.Instance.UnitSelections["Temperature"]);
            SetAttribute("Operating Temperature", t.ToString() + " °" + PeldenorSFGlobalSettings.Instance.UnitSelections["Temperature"]);
        }

        /// <summary>
        /// Updates an attribute by name or adds it when none exists, so repeated refreshes do not
        /// duplicate rows.
        /// </summary>
        private void SetAttribute(string attributeName, string value)
        {
            var attribuet = DeviceAttributes.Where(qq => qq.Name.Equals(attributeName)).FirstOrDefault();
            if (null != attribuet)
            {
                attribuet.Value = value;
            }
            else
            {
                AddAttributes(attributeName, value);
            }
        }

        /// <summary>
        /// Fills the attribute list during Init. A locked device gets only its placeholder name.
        /// The DeviceVersion set here is what RefreshData and DevicePasswordSupported check. IFType
        /// is read only if CreateCommunicationProxy did not already set it; when it marks an IF002
        /// interface, a separator row and the interface's own ID, firmware, dates, hours and serial
        /// settings follow.
        /// </summary>
        private void SetDeviceAttributes()
        {
            ModelName = ReadDeviceName();

            if (IsDeviceLocked)
            {
                return;
            }

            uint temp;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_SW_VERSION, out temp);
            DeviceVersion = VersionManager.ConvertToVersion(temp);
            AddAttributes("Core", DeviceVersion.ToString());

            // The program version is misleading here. This is the firmware number
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_APP_VERSION, out temp);
            AddAttributes("Firmware", ConvertUtil.VersionToString(ref temp));

            ushort mDate;
            Proxy.Read(SS_Modbus_Register.SS_SENSOR_MANUFACTURE_DATE, out mDate);
            SetDeviceDate("Manufacture Date", mDate);

            Proxy.Read(SS_Modbus_Register.SS_SENSOR_CALIB_DATE, out mDate);
            SetDeviceDate("Calibration Date", mDate);

            ReadOperatingParameters();

            AddAttributes("Port/IP Address", Proxy.CommunicationParams.DeviceAddress);
            AddAttributes("Bus Address", Proxy.CommunicationParams.EndPointAddress.ToString());

            if (IFType == 0)
            {
                Proxy.Read(SS_Interface_Registers.SS_IF002_HARDWARE_TYPE, out IFType);
            }

            if (IFType == (ushort)SS_IF002_Hardware_Types.SS_IF002_TYPE)
            {
                AddAttributes("IF002 Deivce ", "~ ~ ~ ~ ~ ~ ~ ~ ~ ~");

                ulong dvcSerialNumber;
                Proxy.Read(SS_Interface_Registers.SS_IF002_IF_SERIAL_NUMBER, out dvcSerialNumber);
                AddAttributes("Device ID: ", dvcSerialNumber.ToString("X16"));

                Proxy.Read(SS_Interface_Registers.SS_IF002_IF_SW_VERSION, out temp);
                AddAttributes("Firmware: ", ConvertUtil.VersionToString(ref temp));

                Proxy.Read(SS_Interface_Registers.SS_IF002_IF_MANUFACTURE_DATE, out mDate);
                SetDeviceDate("Manufacture Date: ", mDate);

                Proxy.Read(SS_Interface_Registers.SS_IF002_IF_ONTIME, out temp);
                SetAttribute("Operating Time: ", ConvertUtil.TimeToString(temp));

                ushort uptime;
                Proxy.Read(SS_Interface_Registers.SS_IF002_IF_USERHOUR, out uptime);
                SetAttribute("User Hours: ", uptime.ToString());

                SerialCommParams comParams = Proxy.CommunicationParams as SerialCommParams;
                if (null != comParams)
                {
                    SetAttribute("Baud Rate", comParams.BaudRate.ToString());
                    SetAttribute("Parity", comParams.Parity.ToString());
                    SetAttribute("Stop Bits", comParams.StopBits.ToString());
                    SetAttribute("Data Bits", comParams.DataBits.ToString());
                }
            }
        }

        /// <summary>
        /// Unpacks a packed date: day in the low 5 bits, month in 4 bits at MONTHFIELD_SHIFT and a
        /// 7-bit year offset at YEARFIELD_SHIFT to which 2000 is added; e.g. low bits 01111 give
        /// day 15.
        /// </summary>
        private void SetDeviceDate(string name, ushort mDate)
        {
            ushort day = (ushort)(mDate & 0x1F);
            ushort month = (ushort)((mDate >> global::Peldenor.Sensor.SmartSensor.SmartSensor.MONTHFIELD_SHIFT) & 0x0F);
            ushort year = (ushort)(((mDate >> global::Peldenor.Sensor.SmartSensor.SmartSensor.YEARFIELD_SHIFT) & 0x7F) + 2000);

            AddAttributes(name, $"{month}/{day}/{year}");
        }

        /// <summary>
        /// Builds the program manager on a thread-pool thread without waiting; IsCompleted is
        /// checked once right away, so the log line appears only if the build has already finished
        /// by then.
        /// </summary>
        internal void StartProgramManager()
        {
            var task = Task.Run(() =>
            {
                CreateProgramManager();
            });

            if (task.IsCompleted)
            {
                UILogger.LogInformation("StartProgramManager", "Program manager is loaded.");
            }
        }

        internal async Task EnsureProgramManagerAsync()
        {
            await Task.Run(() =>
            {
                CreateProgramManager();
            });
        }

        /// <summary>
        /// Replaces ProgramManager, then asks the Inputs and Outputs tabs to update their function
        /// control status against it.
        /// </summary>
        private void CreateProgramManager()
        {
            ProgramManager = new ProgramManager(this);

            var inputs = DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Inputs") 
                                             || qq.Name.Equals("Outputs")).ToList();

            foreach (var input in inputs)
            {
                (input as SensorConfigureViewModel)?.UpdateFunctionControlStatus();
            }
        }

        /// <summary>
        /// For each defined function block bound to the sensor through bits 0x3F00 of its first
        /// word, writes bit 0 of that word to the block's alarm register, e.g. a word of 0x0301
        /// writes 1 for sensor 3. Each successful write replaces ProgramManager with a new one.
        /// </summary>
        private void ClearAlarm(int sensorIndex)
        {
            for (int fbIndex = 0; fbIndex < ProgramManager.FunctionBlockList.Count; fbIndex++)
            {
                if (ProgramManager.FunctionBlockList[fbIndex].FunctionBlockDefined)
                {
                    uint currentFBUint32 = ProgramManager.FunctionBlockList[fbIndex].FunctionWordList[0];
                    if (((currentFBUint32 & 0x3F00) >> 8) == sensorIndex)
                    {

                        // Shifting left by 31 keeps only bit 0, so value is that bit.
                        ushort value = ((currentFBUint32 << 31) == 0) ? (ushort)0 : (ushort)1;

                        var addr = (int)SS_Modbus_Register.SS_FB_ALARM + fbIndex;

                        int result = Proxy.Write(addr, value, 0);
                        if (result == 0)
                        {
                            //Clear the loaded program to allow devices refresh program part after this clear action. Let program refreshing update the data
                            ProgramManager = new ProgramManager(this);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
