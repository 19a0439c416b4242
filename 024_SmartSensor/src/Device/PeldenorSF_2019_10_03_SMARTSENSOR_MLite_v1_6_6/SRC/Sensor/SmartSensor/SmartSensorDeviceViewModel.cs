/*
 * Connects to a smart sensor, sometimes through an attached interface device, using a
 * communication proxy that is set up with a Modbus RTU encoder and frame assembler, and turns the
 * device's registers into view model state. Init reads the lock state, the interface mode, the
 * device identity and its attributes, and then builds the Inputs, Outputs and Device Settings
 * configuration view models. After that, RefreshData refills the live input and output channel
 * data from the IO lists of those view models. Reset, log extraction and alarm clearing write
 * trigger or control registers, then poll SYSTEM_STATUS bits until the device reports completion.
 * Shared flags (RefreshPause, InterfaceDeviceOnly, IsDeviceLocked, IsDeviceLockedInterface,
 * checkingPassword) decide which of these paths touch the device at all.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Peldenor.Logger;
using Peldenor.UISupport;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Device view model for the smart sensor. Nearly every member reads or writes registers
    /// through Proxy, so Proxy must exist before Init, RefreshData or any extraction call:
    /// CreateCommunicationProxy builds it, or it comes in through the proxy-based constructor.
    /// </summary>
    public class SmartSensorDeviceViewModel : DeviceViewModel
    {
        #region Fields
        /// <summary>
        /// All 32 bits set. It is the open end time in extract requests and the default limit in
        /// ReadExtract. With this limit, only an extract time equal to 0xffffffff ends the loop
        /// through the limit test.
        /// </summary>
        const uint maxTime                              = 0xffffffff;   //4294967295;
        /// <summary>
        /// Keeps the low 31 bits of an extract time. ReadExtract treats bit 31 as the marker of a
        /// diagnostic record, so 0x80000010 is routed to ReadDeviceDiagnosticData with time 0x10.
        /// </summary>
        const uint timeMask                             = 0x7fffffff;   //2147483647;
        /// <summary>
        /// StartTimer creates this for the refresh timer, RunRefresh hands its token to its tasks,
        /// and RefreshReset and ResetTimer cancel it.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Kept together with subscription so that ClearCache can unsubscribe and drop the
        /// aggregator when the cache is cleared.
        /// </summary>
        internal  MessageEventAggregator<ConnectedDeviceCollection> messageAggregator;
        internal Subscription<ConnectedDeviceCollection> subscription;
        /// <summary>
        /// UpdateConnectedDevices sets this whenever it adds or removes an entry. Nothing in this
        /// class resets it to false.
        /// </summary>
        internal bool connectedDeviceChanged;
        private Timer _timer;
        /// <summary>
        /// Becomes true once the timer-driven refresh in RunRefresh has finished. Later ticks then
        /// skip the status polling.
        /// </summary>
        private bool _refreshed = false;
        
        /// <summary>
        /// Holds the last value the SensorConfigureViewModel callbacks passed to IOUpdateStatus.
        /// </summary>
        private bool ioRefreshed = true;

        /// <summary>
        /// While this is true, IsMe returns true without reading any register. CheckDeviceLocked
        /// and DevicePasswordSupported raise it for the length of their probes.
        /// </summary>
        private bool checkingPassword = false;

        /// <summary>
        /// Guards the merge and removal steps on ConnectedDevices in UpdateConnectedDevices.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Byte length for reading and writing the device name. The password register read in
        /// DevicePasswordSupported also uses it.
        /// </summary>
        const int deviceNameMaxLength = 16;

        #endregion

        #region hardware constants
        /// <summary>
        /// Not assigned anywhere in this class.
        /// </summary>
        internal ushort DefaultEventTimer;
        /// <summary>
        /// Rebuilt by SetCurrentDeviceSensors from the Inputs view model. Its order sets the
        /// register offset each sensor is read from, in both SetChannelData and ReadDeviceData.
        /// </summary>
        internal List<SensorViewModel> CurrentSensors;
        /// <summary>
        /// Rebuilt by SetCurrentDeviceOutputs from the Outputs view model. Element i is read from
        /// OUTPUT_0 + 2*i.
        /// </summary>
        internal List<OutputViewModel> CurrentOutputs;
        /// <summary>
        /// Read from BASE_HARDWARE_TYPE in Init. It decides password support (through
        /// SmartSensorUIHelper) and whether NewDeviceDetected can report a new device, which
        /// happens only for values 12 and 13.
        /// </summary>
        internal ushort HardwareType;

        /// <summary>
        /// When true, RefreshData returns at once. It is set for locked or interface-only devices
        /// and cleared by Init and after factory resets.
        /// </summary>
        internal bool RefreshPause;

        /// <summary>
        /// Interface device type read from the interface DEVICE_TYPE register. The IF_006 result
        /// from SupportedInterfaceDevices turns on the interface-only, dual-model and
        /// detached-sensor handling throughout this class.
        /// </summary>
        internal ushort IFType;
        /// <summary>
        /// True when only the interface device is usable. Init then builds just the Device Settings
        /// view and turns off live data and extraction.
        /// </summary>
        internal bool InterfaceDeviceOnly;
        /// <summary>
        /// Lock state as seen through the interface device. Together with IsDeviceLocked it blocks
        /// the onboarding wizard and extra-data loading.
        /// </summary>
        internal bool IsDeviceLockedInterface;

        internal bool IsOutputMappingEnabledDevice = false;

        internal ProgramManager ProgramManager { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the device ID from the given settings. UILogger is assigned after IniVM, and the
        /// code IniVM runs does not log.
        /// </summary>
        public SmartSensorDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds)
        {
            IniVM(ds);
            this.UILogger = iLog;
        }

        /// <summary>
        /// Builds settings from the proxy's own communication parameters and the given protocol, so
        /// that the device ID is derived as it is for the settings-based constructor.
        /// </summary>
        public SmartSensorDeviceViewModel(CommunicationProxy proxy, ProtocolType protocolType, IUILogger iLog) : base(proxy)
        {
            IniVM(new DeviceSettings()
            {
                CommParams = proxy.CommunicationParams,
                Protocol = protocolType
            });
            this.UILogger = iLog;
        }
        /// <summary>
        /// Copies state from an existing view model and applies only the smart sensor defaults.
        /// Unlike the other constructors, it does not reassign _deviceID.
        /// </summary>
        public SmartSensorDeviceViewModel(DeviceViewModel vm, IUILogger iLog) : base(vm)
        {
            IniDeviceSetting();
            this.UILogger = iLog;
        }

        private void IniVM(DeviceSettings ds)
        {
            IniDeviceSetting();
            this._deviceID = ds.GetDeviceID();
        }

        /// <summary>
        /// Sets the defaults shared by all constructors: the model string, live data and extraction
        /// enabled, the context menu entries shown, and the global unit-option display turned on.
        /// </summary>
        private void IniDeviceSetting()
        {
            this.HelpURL = @"https://manuals.example/manualpdf/M5547.pdf";
            this.SupportLiveData = true;
            this.SupportDataExtract = true;
            ShowContextMenu(true);
            this.Model = "SmartSensor";
            this.GlobalSettingOption();
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Returns true when the device answers on the given parameters. First it reads
        /// SYSTEM_STATUS. If that fails and the parameters were not user-defined, it closes the
        /// channel and retries once on a serial link at 115200 baud. User-defined parameters are
        /// judged by the interface DEVICE_TYPE read instead. Any exception shows an error box and
        /// returns false.
        /// </summary>
        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
           
            try
            {
                TryCreationCommunicationProxy(ds.CommParams);
                ushort d;

                //First try to read Hardware type
                if ((Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out d) == 0))
                {
                    return true;
                }

                    // Non-user-defined parameters on a non-serial link fall through both branches
                    // and end at the final return false.
                    if (ds.CommParams.UserDefined == false)
                {
                    Proxy?.CommChannel?.Close();
                    // The baud rate is changed on the existing parameter object, so the caller's
                    // settings now carry 115200. The retry succeeds only if the interface
                    // DEVICE_TYPE read works, and that read also fills IFType.
                    if (Proxy.CommunicationParams is SerialCommParams p)  //try to probe the default parameters
                    {
                        p.BaudRate = 115200;
                        TryCreationCommunicationProxy(p);
                        return Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.DEVICE_TYPE, out IFType) == 0;
                    }
                }
                else
                {
                    for(int k = 10000;  k > 0; k--)
                    {
                        ;
                    }
                    // In the user-defined case, success is judged only by the interface
                    // DEVICE_TYPE read, which also stores the interface type in IFType.
                    return Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.DEVICE_TYPE, out IFType) == 0;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Couldn't connect to the device at the port (" + ds.CommParams.DeviceAddress + ").  " +
                                "Please check if the device is properly powered and connected.", 
                                "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// Replaces Proxy with a new one for the given parameters and sets the bus address from the
        /// endpoint address. Callers close the old channel themselves before a retry.
        /// </summary>
        private void TryCreationCommunicationProxy(CommParams comp)
        {
            this.Proxy = new CommunicationProxy(comp);
            this.Proxy.SetEncoder(new ModbusRTUEncoder());
            this.Proxy.SetAssembler(new ModbusRTUFrameAssembler());
            this.Proxy.BusAddress = comp.EndPointAddress;
        }

        /// <summary>
        /// Returns false when there is no connected proxy and true when a lock probe is running.
        /// Otherwise it reads DEVICE_NAME, falls back to SYSTEM_STATUS on a negative result, and
        /// reads the interface DEVICE_TYPE on a positive one. Only a final result of 0 counts as a
        /// match.
        /// </summary>
        public override bool IsMe()
        {
            if ((Proxy == null) || !(Proxy.IsConnected))
            {
                return false;
            }
            //When checking if the device is locked or not, don't go deep.
            if(checkingPassword)
            {
                return true;
            }
            ushort deviceName;
            int res = (Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.DEVICE_NAME, out deviceName));
            // A locked sensor can refuse the name read, so SYSTEM_STATUS is tried as well. A
            // negative result from that second read stays negative and IsMe returns false.
            if (res < 0)
            {
                res = (Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out deviceName));
            }
            // A positive result falls back to the interface register, which also refreshes IFType
            // when it succeeds.
            if (res > 0)
            {
                res = (Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.DEVICE_TYPE, out IFType));
            }
            return res == 0;
        }


        /// <summary>
        /// Rebuilds all device state from the registers and returns true when the device is usable,
        /// including when it turns out to be locked. Exceptions are logged and give false.
        /// </summary>
        public override bool Init()
        {
            try
            {
                this.DeviceAttributes = new ObservableCollection<DeviceAttributeItemViewModel>();

                // Run first so that IsDeviceLocked is current for devices other than IF_006. For
                // IF_006, CheckInterfaceDeviceOnly probes again and may clear IsDeviceLocked while
                // setting IsDeviceLockedInterface.
                CheckDeviceLocked();

                CheckInterfaceDeviceOnly();
                // Interface-only path: only the interface attributes and the Device Settings view
                // are built. Live data, extraction and the context menu are switched off, and no
                // sensor registers are read.
                if(this.InterfaceDeviceOnly)
                {
                    SetInterfaceModelName();
                    SetInterfaceDeviceAttributes();
                    UpdateConfigViewModel();
                    this.Status = new SmartSensorStatusViewModel(this);
                    this.IsConnected = Proxy.IsConnected;
                    this.SupportDataExtract = false;
                    this.SupportLiveData = false;
                    ShowContextMenu(false);
                    return true;
                }
                
                byte[] deviceIDs;
                // Reads 8 bytes of the sensor's device ID. A null result stops Init with false and
                // a debug log.
                Proxy.Read(((int)SS_Modbus_Register.DEVICE_ID), out deviceIDs, 8);
                AddAttributes("Device ID", deviceIDs.ByteArrayToHexString().ToUpper());
                if (deviceIDs == null)
                {
                    UILogger.LogDebug("Init", "Invalid device: " + Proxy.CommunicationParams.DeviceAddress);
                    return false;
                }

                Proxy.Read(SS_Modbus_Register.BASE_HARDWARE_TYPE, out HardwareType);

                // The IF_006 interface carries the sensor as a second model, so the device is
                // flagged as dual before the attributes are read.
                if (SmartSensorUIHelper.SupportedInterfaceDevices(IFType) == Interface_Device_Type.IF_006)
                {
                    IsDeviceModelDual = true;
                }

                // Also sets DeviceVersion when the device is not locked. RefreshData does nothing
                // while DeviceVersion is null, so this call has to come before RefreshData below.
                SetDeviceAttributes();

                RefreshPause = false;
                this.Status  = new SmartSensorStatusViewModel(this);
                if (this.IsDeviceLocked)
                {
                    // For a locked sensor, live refresh stays paused and the assignment's value,
                    // true, is returned before the IO views are built, so there is nothing to
                    // refresh until a later Init.
                    return RefreshPause = true;
                }
                this.SupportDataExtract = true;
                this.SupportLiveData = true;
                ShowContextMenu(true);

                // Must come after ShowContextMenu(true), which sets IsSupportedLogin to true.
                // Login is then taken away for IF_006 interfaces and for hardware types without
                // password support.
                if (SmartSensorUIHelper.SupportedInterfaceDevices(IFType) == Interface_Device_Type.IF_006 || !SmartSensorUIHelper.IsSupportedPasswordDeviceModule(this.HardwareType))
                {
                    this.IsSupportedLogin = false;
                }
                SetUserManualAttribute("");
                // Sets NumSensors and NumOutputs, which UpdateConfigViewModel needs to decide
                // whether an Outputs view exists.
                RetrieveProbeInfo();
                UpdateConfigViewModel();
                this.IsConnected = Proxy.IsConnected;

                // First live refresh; it needs the configuration view models just built, because
                // it takes its sensor and output lists from them.
                RefreshData();
                this.SupportFactoryReset = true;
                GlobalSettings.Instance.DeviceRefreshDataPause = false;
                PeldenorSFGlobalSettings.Instance.DisplayUnitOptions = true;
                return true;
            }
            catch (Exception e)
            {
                UILogger.LogError("Init", "SmartSensor (" + this.Model + " - " + this.DeviceID + ") Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Shows or hides the login, rename and refresh context actions as one group.
        /// </summary>
        private void ShowContextMenu(bool show)
        {
            this.IsSupportedLogin = show;
            this.IsSupportedDeviceRename = show;
            this.IsSupportedDeviceRefresh = show;
        }

        /// <summary>
        /// Acts only for IF_006 interfaces. Interface status bit 0 is read first. When it is clear
        /// the device is interface-only, unless the sensor is unlocked with bit 3 clear and bit 2
        /// set: for example 0x0004 gives full sensor mode, while 0x000C stays interface-only. When
        /// bit 0 is set, the device is interface-only only if the lock probe reports locked.
        /// </summary>
        private void CheckInterfaceDeviceOnly()
        {
            if (SmartSensorUIHelper.SupportedInterfaceDevices(this.IFType) == Interface_Device_Type.IF_006)
            {
                ushort p002;
                Proxy.Read(SS_Interface_Registers.SYSTEM_STATUS, out p002);
                if ((p002 & 1) == 0)
                {
                    this.InterfaceDeviceOnly = true;
                    // A lock detected behind the interface is moved to IsDeviceLockedInterface,
                    // and IsDeviceLocked is cleared so that the sensor-level lock handling does
                    // not apply.
                    if (CheckDeviceLocked())
                    {
                        this.IsDeviceLockedInterface = true;
                        this.IsDeviceLocked = false;
                    }
                    else if (((p002 & 8) == 0) && ((p002 & 4) != 0))  //bit 3 == 0 and bit2 == 1
                    {
                        this.InterfaceDeviceOnly = false;
                        this.IsDeviceLockedInterface = false;
                    }
                }
                else
                {
                    if (CheckDeviceLocked())
                    {
                        this.InterfaceDeviceOnly = true;
                        this.IsDeviceLockedInterface = true;
                        this.IsDeviceLocked = false;
                    }
                    else
                    {
                        this.InterfaceDeviceOnly = false;
                        this.IsDeviceLockedInterface = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reads SYSTEM_STATUS and logs the masked bits as raw values. For example, a status of
        /// 0x0801 logs p1 as 2048 and s0_fault as 1, with the other values 0.
        /// </summary>
        private void CheckSensorStatus()
        {
            ushort d;
            Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out d);
            int p1 = d & 2048;
            int s0_fault = d & 1;
            int s1_fault = d & 2;
            int r1 = d & 4;
            int s2_fault = d & 8;

            this.UILogger.LogInformation("Init", $"{SmartSensor_Status.SENSOR_FAULT} status: {p1}, {s0_fault}, {s1_fault}, {r1}, {s2_fault}");
        }


        /// <summary>
        /// Queued to the UI dispatcher without waiting, so the collections are cleared on the UI
        /// thread some time after this returns. Setting DeviceVersion to null makes RefreshData
        /// stop until the next Init.
        /// </summary>
        public override void ClearCache()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.DeviceAttributes != null)
                        this.DeviceAttributes.Clear();

                if (this.DeviceConfigurableViewModels != null)
                        this.DeviceConfigurableViewModels.Clear();

                if (this.SelectedConfigurationViewModel != null)
                        this.SelectedConfigurationViewModel = null;

                if (this.DeviceInputData != null)
                        this.DeviceInputData.Clear();

                if (this.DeviceOutputData != null)
                        this.DeviceOutputData.Clear();

                this.SupportFactoryReset = false;

                this.DeviceVersion = null;

                if (messageAggregator != null)
                {
                    this.messageAggregator.UnSubscribe(subscription);
                    this.messageAggregator = null;
                }
            }));
        }

        /// <summary>
        /// Needs ProgramManager to exist, which means StartProgramManager or
        /// EnsureProgramManagerAsync has run. The local function block and parameter lists are
        /// cleared before the device reset, and the device is re-initialised afterwards.
        /// </summary>
        public override async Task<bool> FactoryReset()
        {
            // Program Manager
          
                this.ProgramManager.FunctionBlockList.Clear();
                this.ProgramManager.UserDefinedParameters.Clear();
            
          
            bool res = await ResetAndRefresh(SmartSensor_Triggers.FACTORY_RESET);
            RefreshPause = false;
            return res;
        }

        /// <summary>
        /// Same as FactoryReset, but it skips re-running Init once the device is ready and just
        /// reports whether readiness was seen.
        /// </summary>
        public async Task<bool> FactoryResetOnly()
        {
            // Program Manager
          
                this.ProgramManager.FunctionBlockList.Clear();
                this.ProgramManager.UserDefinedParameters.Clear();
            
          
            bool res = await ResetAndRefresh(SmartSensor_Triggers.FACTORY_RESET, false);
            RefreshPause = false;
            return res;
        }

        /// <summary>
        /// Writes a trigger value, waits, then polls SYSTEM_STATUS for the 0x2000 bit, which the
        /// log messages call device ready. Optionally it re-runs Init on the UI thread. The global
        /// refresh pause is held for the whole sequence so that other refreshes do not read the
        /// device while it restarts.
        /// </summary>
        public async Task<bool> ResetAndRefresh(SmartSensor_Triggers trigger, bool doRefresh = true)
        {
            GlobalSettings.Instance.DeviceRefreshDataPause = true;
            bool finished = false;

            // Each supported trigger writes its own value to TRIGGER_REQUESTS: 6 for POWER_RESET,
            // 5 for FACTORY_RESET and 7 for PASSWORD_RESET. Any other trigger releases the pause
            // and returns false without writing anything.
            switch (trigger)
            {
                case SmartSensor_Triggers.POWER_RESET:
                    this.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, (ushort)6);
                    break;

                case SmartSensor_Triggers.FACTORY_RESET:
                    this.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, (ushort)5);
                    break;

                case SmartSensor_Triggers.PASSWORD_RESET:
                    this.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, (ushort)7);
                    break;

                default:
                    GlobalSettings.Instance.DeviceRefreshDataPause = false;
                    return finished;
            }

            // Gives the device 3 seconds after the trigger before the first status read.
            await Task.Delay(3000);

            finished = await Task.Run(async () =>
            {
                ushort status = 0x0000;
                int timeOut = 120;

                // Up to 120 polls, 500 ms apart, so about 60 seconds. For example, if the bit
                // appears on the third poll, the loop ends with timeOut at 117. If the bit is
                // still clear when timeOut reaches 0, the task returns false.
                while ((status & 0x2000) == 0 && timeOut > 0)
                {
                    await Task.Delay(500);
                    Proxy.Read(SS_Modbus_Register.SYSTEM_STATUS, out status);
                    UILogger.LogDebug("ResetAndRefresh", string.Format("Device Reset Timeout!! {0}, #{1}", (status & 0x2000), timeOut--));
                    if (((status & 0x2000) == 0) && timeOut == 0)
                    {
                        return false;
                    }
                }

                if ((status & 0x2000) > 0)
                {
                    UILogger.LogDebug("ResetAndRefresh", string.Format("Device Ready Status: {0}", (status & 0x2000)));
                }

                if (doRefresh)
                {
                    // Init touches UI-bound collections, so it runs through the dispatcher.
                    // Awaiting the operation means finished holds Init's result before the task
                    // returns.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        finished = this.Init();
                    }));
                }
                else
                {
                    finished = true;
                }

                GlobalSettings.Instance.DeviceRefreshDataPause = false;
                return finished;
            });
            GlobalSettings.Instance.DeviceRefreshDataPause = false;
            return finished;
        }

        /// <summary>
        /// Timer callback fired every 500 ms by StartTimer. Once RunRefresh reports completion, it
        /// cancels the token and stops the timer so that no further ticks start refresh work.
        /// </summary>
        public async void RefreshReset(object stateObj)
        {
            bool isFinished = await RunRefresh(stateObj);
            if (_refreshed = isFinished)
            {
                _tokenSource.Cancel();
                await StopTimer(stateObj);
            }
        }

        /// <summary>
        /// One timer tick. While not refreshed, an inner task counts the tick through StopTimer,
        /// which only reports true after 1000 ticks, and reads SYSTEM_STATUS. If the 0x2000 bit is
        /// set, the timer is stopped and Init runs once on the UI thread, guarded by _refreshed so
        /// that concurrent ticks do not repeat it.
        /// </summary>
        private async Task<bool> RunRefresh (object stateObj)
        {
            return await Task.Run(async () =>
            {
                ushort status = 0x0000;
                if (!_refreshed)
                {
                    bool my_status = await Task.Run(async () =>
                    {
                        if (_refreshed)
                        {
                            return true;
                        }
                        _refreshed = await StopTimer(stateObj, true);
                        // status starts each tick at 0, so this branch reads SYSTEM_STATUS on
                        // every tick that gets this far.
                        if ((status & 0x2000) == 0)
                        {
                            Proxy.Read(SS_Modbus_Register.SYSTEM_STATUS, out status);
                            UILogger.LogDebug("ResetAndRefresh", string.Format("System device ready status: {0}", (status & 0x2000)));
                        }
                        else
                        {
                            _refreshed = true;
                            _tokenSource.Token.ThrowIfCancellationRequested();
                        }
                        return _refreshed;
                    }, _tokenSource.Token);

                    _refreshed = my_status;
                    if ((status & 0x2000) > 0)
                    {
                        _tokenSource.Cancel();
                        _refreshed = await StopTimer(stateObj);
                        try
                        {
                            await Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                if (_refreshed)
                                {
                                    return;
                                }
                                this.Init();
                                _refreshed = true;
                                UILogger.LogDebug("ResetAndRefresh", "Init() is called...");
                            }),DispatcherPriority.Normal, new object[] { });
                        }
                        catch (OperationCanceledException)
                        {
                            UILogger.LogInformation("RefreshReset", "Done");
                        }
                        catch (Exception ex)
                        {
                            UILogger.LogError("RefreshReset", "Exception: \r\n" + ex?.Message + "\r\n" + ex?.StackTrace);
                        }
                    }
                }
                return _refreshed;
            }, _tokenSource.Token);
        }

        /// <summary>
        /// Rebuilds the configuration view models. For a sensor device: Inputs, then Outputs only
        /// when NumOutputs &gt; 0, then Device Settings. An interface-only device gets just Device
        /// Settings. The names are lookup keys used by SetCurrentDeviceSensors,
        /// SetCurrentDeviceOutputs, UpdateDeviceName and CreateProgramManager, so renaming one
        /// breaks those lookups.
        /// </summary>
        public void UpdateConfigViewModel()
        {
            this.DeviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();
            UILogger.LogInformation("UpdateConfigViewModel", "Start loading (" + this.Model + " - " + this.DeviceID + ") configuration...");
            try
            {
                if (!this.InterfaceDeviceOnly)
                {
                    // The callback hands each refresh result of the IO view to IOUpdateStatus,
                    // which stores it in ioRefreshed.
                    this.DeviceConfigurableViewModels.Add(new SensorConfigureViewModel(this, IOCategory.Input, new Action<bool>((refreshed) =>
                    {
                        IOUpdateStatus(refreshed);
                    }))
                    { Name = "Inputs" });
                    // A failure while building the Outputs view is swallowed, so Inputs and Device
                    // Settings are still added.
                    try
                    {
                        if (NumOutputs > 0)
                        {
                            this.DeviceConfigurableViewModels.Add(new SensorConfigureViewModel(this, IOCategory.Output, new Action<bool>((refreshed) =>
                            {
                                IOUpdateStatus(refreshed);
                            }))
                            { Name = "Outputs" });
                        }
                    }
                    catch
                    {
                    }
                }
                this.DeviceConfigurableViewModels.Add(new OthersConfigurationViewModel(this) { Name = "Device Settings" });
                // Interface-only devices open on Device Settings and others on Inputs.
                SwitchViewModel(this.InterfaceDeviceOnly ? "Device Settings" : "Inputs");
                UILogger.LogInformation("UpdateConfigViewModel", "Loaded configuration for (" + this.Model + " - " + this.DeviceID + ")");
            }
            catch (Exception e)
            {
                UILogger.LogError("UpdateConfigViewModel", "(" + this.Model + " - " + this.DeviceID + ") Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
            }
            finally
            {
                // Cleared even when loading fails.
                this.IsLoadOnLogin = false;
            }
        }

        /// <summary>
        /// Live refresh. It returns early when paused, when an IF_006 device has just become
        /// interface-only (the device is then re-initialised in that mode), for any interface-only
        /// device, without a proxy, before DeviceVersion is known, or when IsMe fails. Otherwise it
        /// rebuilds the input and output channel data, forwards the inputs while recording, and
        /// updates the operating attributes.
        /// </summary>
        public override void RefreshData()
        {
            if (RefreshPause)
            {
                return;
            }
            // Only IF_006 interfaces can switch mode while connected, for example when the sensor
            // is detached, so only they re-check interface status on each refresh.
            if (!this.InterfaceDeviceOnly && SmartSensorUIHelper.SupportedInterfaceDevices(IFType) == Interface_Device_Type.IF_006)
            {
                CheckInterfaceDeviceOnly();
                if (this.InterfaceDeviceOnly)
                {
                    this.NumOutputs = 0;
                    this.NumSensors = 0;
                    this.DeviceInputData?.Clear();
                    this.DeviceOutputData?.Clear();
                    // The pause is set before Init. Init clears it for a sensor device, but it
                    // stays set when Init goes down the interface-only path.
                    RefreshPause = true;
                    if (Init())
                    {
                        (this.SelectedConfigurationViewModel as SensorConfigureViewModel)?.UpdateChannel(true);
                    }
                    return;
                }
            }
            else if (this.InterfaceDeviceOnly)
            {
                RefreshPause = true;
                return;
            }

            if (this.Proxy == null)
            {
                UILogger.LogInformation("SmartSensor", "Proxy is null");
                return;
            }
            if (this.DeviceVersion == null)
            {
                return;
            }
            if (!IsMe())
            {
                return;
            }

            this.IsConnected = Proxy.IsConnected;
            this.DeviceInputData.Clear();
            this.DeviceOutputData.Clear();
            // Updates CurrentSensors and CurrentOutputs from the current view models before their
            // registers are read.
            CurrentAvailableDeviceSensors();

            if (NumSensors > 0)
            {
                if (CurrentSensors == null)
                {
                    // With sensors reported but no Inputs list, the refresh stops here, so outputs
                    // and attributes are not updated on this pass either.
                    return;
                }
                try
                {
                    // Errors while reading channels are swallowed, so a partial DeviceInputData
                    // list is kept and output reading still runs.
                    SetChannelData();
                }
                catch
                {
                }
            }

            if (NumOutputs > 0)
            {
                if (CurrentOutputs == null)
                {
                    return;
                }
                try
                {
                    SetOutputChannelData();
                }
                catch
                {
                }
            }

            if (this.RecordingLive)
            {
                // Invoke runs synchronously on the UI thread, so handling finishes before the
                // attributes are re-read.
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    HandleChannelDataReceived(this.DeviceInputData);
                }));
            }
            RefreashDeviceAttributes();
        }

        /// <summary>
        /// Re-checks the lock state. A locked device that is not IF_006 is reported as not
        /// refreshed. Otherwise Init runs again, and a successful Init refreshes the selected IO
        /// view's channels.
        /// </summary>
        public override bool RefreshDevice()
        {
            CheckDeviceLocked();
            if (this.IsDeviceLocked && SmartSensorUIHelper.SupportedInterfaceDevices(IFType) != Interface_Device_Type.IF_006)
            {
                SetInterfaceModelName();
                return false;
            }
            if (this.InterfaceDeviceOnly)
            {
                // Re-evaluates interface-only mode before Init so that Init follows the right
                // branch.
                CheckInterfaceDeviceOnly();
            }
            bool refreshed = false;
            if (Init())
            {
                (this.SelectedConfigurationViewModel as SensorConfigureViewModel)?.UpdateChannel(true);
                refreshed = true;
            }
            return refreshed;
        }

        /// <summary>
        /// Only affects IF_006 interfaces. A sensor-level lock shows the interface type followed by
        /// " Locked.", a lock behind the interface shows "Sensor is locked", and otherwise the
        /// interface type name is shown.
        /// </summary>
        private void SetInterfaceModelName()
        {
            if (SmartSensorUIHelper.SupportedInterfaceDevices(IFType) == Interface_Device_Type.IF_006)
            {
                if (this.IsDeviceLocked)
                {
                    this.Model = "Interface Device";
                    this.ModelName = SmartSensorUIHelper.SupportedInterfaceDevices(IFType).ToString() + " Locked.";
                    return;
                }
                this.ModelName = this.IsDeviceLockedInterface ? "Sensor is locked" : SmartSensorUIHelper.SupportedInterfaceDevices(IFType).ToString();
                this.Model = "Interface Device";
            }
        }

        public override void GlobalSettingOption()
        {
            GlobalSettings.Instance.DisplayUnitOptions = true;
        }

        /// <summary>
        /// Returns false without a dialog when the device is not locked. Otherwise it shows the
        /// password window modally on the UI thread. The awaited dispatcher operation completes
        /// only after the dialog closes, so true is returned once the user has finished.
        /// </summary>
        public override async Task<bool> DeviceLockedByPassword()
        {
            if (!this.IsDeviceLocked)
            {
                return false;
            }
            await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var winPassword = new DevicePasswordWindowView();
                DevicePasswordWindowViewModel winPasswordVM = new DevicePasswordWindowViewModel(this, new Action(() =>
                {
                    winPassword.Close();
                }), null, true, false);
                winPassword.DataContext = winPasswordVM;
                winPassword.Owner = Application.Current.MainWindow;
                winPassword.ShowDialog();
            }));
            return true;
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Starts a threading Timer that calls RefreshReset at once and then every 500 ms, with a
        /// fresh token source and a tick counter starting at 0.
        /// </summary>
        private void StartTimer()
        {
            _tokenSource = new CancellationTokenSource();
            TimerState timerState = new TimerState() { Counter = 0 };
            _timer = new Timer(RefreshReset, timerState, 0, 500);
        }

        /// <summary>
        /// With checkCount false, it stops the timer. With checkCount true, it increments the
        /// shared tick counter atomically and stops the timer at 1000 ticks, which is about 500
        /// seconds at 500 ms per tick. The returned value comes from the counter, not from the
        /// inner task, so it is true only once the counter has reached 1000.
        /// </summary>
        private async Task<bool> StopTimer(object stateObj, bool checkCount = false)
        {
            TimerState state = stateObj as TimerState;
            await Task.Run(() => {
                if (!checkCount)
                {
                    ResetTimer();
                    return true;
                }
                else
                {
                    Interlocked.Increment(ref state.Counter);
                    UILogger.LogDebug("StopTimer", String.Format("{0}", state.Counter));
                    if (state.Counter >= 1000)
                    {
                        ResetTimer();
                        return true;
                    }
                }
                return false;
            });
            return state.Counter >= 1000;
        }

        /// <summary>
        /// Change with two Infinite values prevents further callbacks. The token source is
        /// cancelled and disposed only if no cancellation has happened yet.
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
        /// Sets IsDeviceLocked and returns it. If DEVICE_NAME can be read, a value of 0xffff means
        /// locked and anything else means unlocked. If the name read fails, a failed DEVICE_ID read
        /// also means locked. checkingPassword is raised for the duration so that IsMe does not
        /// issue reads at the same time.
        /// </summary>
        internal bool CheckDeviceLocked()
        {
            checkingPassword = true;
            ushort deviceName;
            if (Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.DEVICE_NAME, out deviceName)<0)
            {
                uint id;
                int resId = Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.DEVICE_ID, out id);
                checkingPassword = false;
                if (resId < 0)
                {
                    return this.IsDeviceLocked = true;
                }
                return this.IsDeviceLocked = false;
            }
            checkingPassword = false;
            deviceName = (ushort)(deviceName & 0xffff);
            if (deviceName != 0xffff)
            {
                return this.IsDeviceLocked = false;
            }
            return this.IsDeviceLocked = true;
        }

        /// <summary>
        /// For an IF_006 interface, a locked result is treated as a detached sensor: the device is
        /// switched to interface-only with an interface lock, and false is returned. In every other
        /// case both interface flags are cleared and the input is returned unchanged.
        /// </summary>
        private bool SetIsDeviceLocked(bool isDeviceLocked)
        {
            if (isDeviceLocked && SmartSensorUIHelper.SupportedInterfaceDevices(IFType) == Interface_Device_Type.IF_006)
            {
                //in this case it means the sensor is detached so set back to interface and remove password support
                this.InterfaceDeviceOnly = true;
                this.IsDeviceLockedInterface = true;
                return false;
            }
            this.InterfaceDeviceOnly = false;
            this.IsDeviceLockedInterface = false;
            return isDeviceLocked;
        }

        /// <summary>
        /// Returns false for core versions below the 3.35 constant. Otherwise it reads 16 bytes of
        /// the password register, and a low nibble of 0xF in the first byte means no password
        /// support: 0x3F gives false, 0x30 gives true. A failed read gives false after up to 1000
        /// back-to-back status reads that end early once the 0x2000 bit appears.
        /// </summary>
        internal bool DevicePasswordSupported()
        {
            if (this.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_35_0_0)
            {
                return false;
            }
            checkingPassword = true;
            byte[] guestname = new byte[deviceNameMaxLength];
            int resPassword = this.Proxy.Read(SS_Modbus_Register.USER_PASSWORD, out guestname, deviceNameMaxLength);
            if (guestname == null || resPassword < 0) 
            {
                ushort status = 0x0000;
                for (int timeOut = 1000; ((ushort)(status & 0x2000) == 0) && timeOut > 0; timeOut--)
                    Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out status);
                return checkingPassword = false;
            }
            checkingPassword = false;
            if ((guestname[0] & 0xf) != 0xf)
            {
                return true;
            }
            return false;
        }

        private void IOUpdateStatus(bool refreshed)
        {
            ioRefreshed = refreshed;
        }

        private void UpdateConfigurablOnStatusChanged()
        {
            ushort anyChange;
            Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out anyChange);
        }

        /// <summary>
        /// Builds one ChannelData per entry in CurrentSensors. Sensor i's float is read at
        /// SENSOR_0_DATA + 2*i, because each value spans two registers. The value is converted or
        /// rounded, alarm text comes from the function block status registers, and the same
        /// registers are re-read as raw bits to spot the error codes shown as OPEN, RANGE or SHORT.
        /// </summary>
        private void SetChannelData()
        {
            float value = float.NaN;
            uint status = 0;
            int index = 0;
            StringBuilder sbAlarm = new StringBuilder();

            foreach (SensorViewModel svm in CurrentSensors)
            {
                var flag = 0;
                var clearVisible = false;
                var sensorIndex = svm.GetSensorIndex();
                if (this.ProgramManager != null)
                {
                    // A new builder per sensor keeps alarm text from one sensor out of the next.
                    // Without a ProgramManager, the empty builder from the start is reused.
                    sbAlarm = new StringBuilder();
                    for (int i = 0; i < this.ProgramManager.FunctionBlockList.Count; i++)
                    {
                        if (this.ProgramManager.FunctionBlockList[i].FunctionBlockDefined)
                        {
                            uint FirstFunctionWord = this.ProgramManager.FunctionBlockList[i].FunctionWordList[0];
                            // A block applies to this sensor when bits 1–4 of its first word are
                            // clear and bits 8–13 hold the sensor index. For example, word 0x0200
                            // matches sensor 2, while 0x0202 matches none because bit 1 is set.
                            if (((FirstFunctionWord & 0x1E) == 0) && (((int)(FirstFunctionWord & 0x3F00)) >> 8) == sensorIndex)
                            {
                                ushort status16 = 0;
                                this.Proxy.Read<int, ushort>((int)SS_Modbus_Register.FB_BLOCK_CONTROL_STATUS + i, out status16);

                                // Bit 0x80 marks an active alarm, and bits 0x60 select the label.
                                // Status 0xC0 appends "HI/LO", and 0xA0 appends "LO". Several
                                // matching blocks append several lines.
                                if ((status16 & 0x80) != 0)
                                {
                                    flag = -1;
                                    clearVisible = true;
                                    switch (status16 & 0x60)
                                    {
                                        case 0x00:
                                            sbAlarm.Append("HI\r\n");
                                            break;
                                        case 0x20:
                                            sbAlarm.Append("LO\r\n");
                                            break;
                                        case 0x40:
                                            sbAlarm.Append("HI/LO\r\n");
                                            break;
                                        case 0x60:
                                            sbAlarm.Append("BAND\r\n");
                                            break;
                                        default: break;
                                    }
                                }
                            }
                        }
                    }
                }

                // A failed read turns the value into NaN, which ends up displayed as OPEN below.
                if (this.Proxy.Read<int, float>(((int)SS_Modbus_Register.SENSOR_0_DATA + index * 2), out value) != 0)
                {
                    value = float.NaN;
                }

                var previousType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(svm.Units, SmartSensorUIHelper.GetStandardMeasurementType(svm.MeasurementType));

                // When the sensor follows the global unit choice, the value is converted from the
                // sensor's own unit to the standard unit and then to the globally selected one. A
                // conversion error leaves whatever value the last successful step produced.
                if (svm.FoundGlobalSensorUnit && svm.ApplyGlobalUnit)
                {
                    try
                    {
                        value = MeasurementUtil.Instance.ConvertToStandard(value, previousType, svm.Units, true);
                        value = MeasurementUtil.Instance.ConvertToSpecified(value, svm.ipsoPrecision, previousType, GlobalSettings.Instance.UnitSelections[previousType], true);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Otherwise the value is rounded to the sensor's precision. For example,
                    // 21.4567 with precision 2 becomes 21.46.
                    value = (float)(Math.Round((double)value, svm.ipsoPrecision));
                }

                var data = new ChannelData()
                {
                    Name = svm.Name,
                    Value = value,
                    Precision = svm.ipsoPrecision,
                    Flag = flag,
                    UniqueId = svm.UniqueId,
                    StatusClearVisible = clearVisible,
                    StatusType = sbAlarm.ToString(),
                    SensorIndex = svm.GetSensorIndex(),
                    Units = SmartSensorUIHelper.GetDisplayUnit(svm, previousType),
                    Type = previousType,

                    ClearAlarm = (alarmSensorIndex) =>
                    {
                        ClearAlarm(alarmSensorIndex);
                    }
                };
                // Invariant culture keeps the decimal point as "." whatever the UI culture is.
                data.StrValue = data.Value.ToString(CultureInfo.InvariantCulture);
                if (svm.MeasurementType == SmartSensor_Measurement_Types.DIGITAL_IO)
                {
                    // Digital IO packs two inputs into the low bits of the value. For example, 2
                    // gives "IN0:0 | IN1:1" and 3 gives "IN0:1 | IN1:1".
                    int value_0 = (int)data.Value & 0b00000001;
                    int value_1 = ((int)data.Value >> 1) & 0b00000001;
                    data.StrValue = string.Format("IN0:{0} | IN1:{1}", value_0, value_1);
                }

                // The same two registers re-read as a uint expose the exact bit pattern. The three
                // matched codes are NaN patterns in IEEE 754 single precision, so the float read
                // cannot tell them apart.
                this.Proxy.Read<int, uint>(((int)SS_Modbus_Register.SENSOR_0_DATA + index * 2), out status);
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
                    default: break;
                };
                // Any value that is NaN at this point, including values from failed reads, is
                // labelled OPEN.
                if (float.IsNaN(data.Value))
                {
                    SetDisplayValue(data, "OPEN");
                }
                
                DeviceInputData.Add(data);

                index++;
            }
        }

        /// <summary>
        /// Formats two digital states as raw values, On/Off text and Open/Closed text, separated by
        /// commas. For example, digit0 0 and digit1 1 give "0|1,Off|On,Closed|Open".
        /// </summary>
        private string GetReportString(int digit0, int digit1)
        {
            StringBuilder value = new StringBuilder();
            value.Append(string.Format("{0}|{1},", digit0, digit1));
            if (digit0.Equals(0))
            {
                value.Append("Off|");
            }
            else
            {
                value.Append("On|");
            }
            if (digit1.Equals(0))
            {
                value.Append("Off,");
            }
            else
            {
                value.Append("On,");
            }

            if (digit0.Equals(0))
            {
                value.Append("Closed|");
            }
            else
            {
                value.Append("Open|");
            }
            if (digit1.Equals(0))
            {
                value.Append("Closed");
            }
            else
            {
                value.Append("Open");
            }

            return value.ToString();
        }

        /// <summary>
        /// Replaces the shown text with a status word and clears the unit and measurement type, so
        /// that no unit is appended to the word.
        /// </summary>
        private static void SetDisplayValue(ChannelData data, string display)
        {
            data.Type = null;
            data.Units = string.Empty;
            data.StrValue = display;
        }

        /// <summary>
        /// Builds one ChannelData per entry in CurrentOutputs. Output i's float is read at OUTPUT_0
        /// + 2*i and rounded to 2 decimals. On/off outputs show OFF for 0 and ON for anything else.
        /// </summary>
        private void SetOutputChannelData()
        {
            float value = float.NaN;
            int index = 0;

            foreach (OutputViewModel ovm in CurrentOutputs)
            {
                Proxy.Read<int, float>(((int)SS_Modbus_Register.OUTPUT_0 + 2 * index), out value);
                value = (float)(Math.Round((double)value, 2));
                var data = new ChannelData
                {
                    Name = ovm.Name,
                    Value = value,
                    Flag = 0,
                    Type = SmartSensorUIHelper.GetStandardOutputType(ovm.GetOutputType()),
                    UniqueId = ovm.UniqueId,
                    StatusClearVisible = false
                };
                if (ovm.GetOutputType() == SmartSensor_Output_Types.ON_OFF_OUTPUT)
                {
                    SetDisplayValue(data, data.Value == 0 ? "OFF" : "ON");
                }
                // Set after SetDisplayValue, which clears Units, so an on/off output with an mA
                // range still shows "mA".
                data.Units = ovm.IsOutputRangemA() ? "mA" : string.Empty;
                DeviceOutputData.Add(data);

                index++;
            }
        }

        public override void HandleDeselectEvent()
        {
            base.HandleDeselectEvent();
        }
        #endregion

        #region Data Extract Implementation
        /// <summary>
        /// Reads the device's current extract start and end times so that the extract view starts
        /// from the range the device reports.
        /// </summary>
        public override DataExtractViewModel GetDeviceDataExtractViewMode(Action<DataExtractionSetting> dataExtract)
        {
            var svm = new SmartSensorExtractViewModel();
            uint st;
            uint et;
            this.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_START_TIME, out st);
            this.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_END_TIME, out et);
            svm.Ini(st, et, this, dataExtract);
            return svm;
        }

        /// <summary>
        /// First resets the extract window to the full range and waits up to about 60 seconds (120
        /// polls, 500 ms apart) for status bit 0x0200. It then sets log tracking and the request
        /// for the chosen extraction type and reads the records, except for a device reset. Unknown
        /// types return without reading.
        /// </summary>
        public override void ExtractData(DataExtractionSetting setting, CancellationToken token)
        {
            uint startTime;
            uint endTime;
            // The full-range request makes the start and end registers read back the full span the
            // device logged, and those values are logged next.
            SendExtractRequest(0, maxTime, 1);
            this.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_START_TIME, out startTime);
            this.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_END_TIME, out endTime);
            this.UILogger.LogDebug("ExtractData Current logger record pointer state",
                "Start: " + SSUtil.ConvertValueToDateTime(startTime) + ", End: " + SSUtil.ConvertValueToDateTime(endTime));

            this.UILogger.LogDebug("ExtractData", " Checking extract status ...");

            ushort status = 0x0000;

            int timeOut = 120;
            // The post-decrement ends the loop after 120 reads, about 60 seconds, even if bit
            // 0x0200 never appears.
            while ((status & 0x0200) == 0 && timeOut-- > 0)
            {
                this.Proxy.Read<int, ushort>((int) SS_Modbus_Register.SYSTEM_STATUS, out status);
                if ((status & 0x0200) == 0)
                {
                    Thread.Sleep(500);
                }
            }

            this.UILogger.LogDebug("ExtractData", string.Format("Extract status {0}", status));
            
            switch (setting.Type)
            {
                case DataExtractType.ExtractRange:
                    // For a range request, endTime is replaced by the user's end so that
                    // ReadExtract stops at that time. In the other cases it stays the device end
                    // time read above.
                    startTime = SSUtil.ConvertDateTimeToValue(setting.StartDateTime.ToString());
                    endTime = SSUtil.ConvertDateTimeToValue(setting.EndDateTime.ToString());
                    
                    this.UILogger.LogDebug("ExtractData", string.Format("Extract range: [{0} - {1}] [{2} - {3}] ...",
                        setting.StartDateTime.ToString(), setting.EndDateTime.ToString(), startTime, endTime));

                    SetDeviceLogTrackingState(DataExtractType.ExtractRange);
                    SendExtractRequest(startTime, endTime, 1);
                    ushort seek_Step;
                    this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SEEK_SKIP_SIZE, out seek_Step);
                    this.UILogger.LogDebug("ExtractData", string.Format("Seek step: {0} ...", seek_Step));
                    ReadCurrentDeviceStartEndTime();
                    break;
                case DataExtractType.ExtractNew:
                    DoExtractNew();
                    break;
                case DataExtractType.ExtractAll:
                    this.UILogger.LogDebug("ExtractData", "Extract all ...");
                    SetDeviceLogTrackingState(DataExtractType.ExtractAll);
                    SendExtractRequest(0, maxTime, 1);
                    ReadCurrentDeviceStartEndTime();
                    break;
                case DataExtractType.ClearAll:
                case DataExtractType.DeviceReset:
                    DoClearAllDeviceLogData();
                    break;
                default:
                    return;
            }
            if (setting.Type != DataExtractType.DeviceReset)
            {
                // ReadExtract is awaited synchronously, so ExtractData blocks its caller until the
                // extraction finishes or is cancelled.
                ReadExtract(setting.Type, endTime, token).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Requests a log clear by writing the maximum value as both start and end with request
        /// code 3. It then waits up to about 60 seconds for bit 0x0200 and logs the resulting
        /// record pointers.
        /// </summary>
        public void DoClearAllDeviceLogData()
        {
            this.UILogger.LogDebug("ExtractData Clear All data", "...");
            SendExtractRequest(maxTime, maxTime, 3);
            ushort status = 0x0000;
            int timeOut = 120;
            while ((status & 0x0200) == 0 && timeOut-- > 0)
            {
                this.Proxy.Read<int, ushort>((int) SS_Modbus_Register.SYSTEM_STATUS, out status);
                if ((status & 0x0200) == 0)
                {
                    Thread.Sleep(500);
                }
            }

            ReadCurrentDeviceStartEndTime();
        }

        /// <summary>
        /// Makes sure log tracking bit 0x0800 is set, then re-reads SYSTEM_CONTROL and, if the bit
        /// is indeed set, writes trigger 0x0002.
        /// </summary>
        private void DoExtractNew()
        {
            this.UILogger.LogDebug("ExtractData Extract New", "...");
            SetDeviceLogTrackingState(DataExtractType.ExtractNew);
            ushort ctl;
            this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out ctl);
            if ((ctl | 0x0800) == ctl)
            {
                this.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, 0x0002);
            }
        }

        /// <summary>
        /// Loops over log records. Each pass reads EXTRACT_TIME, stores either sensor values or a
        /// diagnostic annotation, and writes trigger 0x0002 before the next pass. It stops at the
        /// time limit, on ProgressStatus timeout or on cancellation, then restores the full-range
        /// request. A clear-all request only reports success and turns live recording back on.
        /// </summary>
        private async Task ReadExtract(DataExtractType type, uint currentEndTime, CancellationToken token)
        {
            if (this.DeviceHistoricData == null)
            {
                this.DeviceHistoricData = new ObservableCollection<DataCollection>();
            }
            this.DeviceHistoricData.Clear();
            if (type == DataExtractType.ClearAll)
            {
                this.ProgressStatus.Progress = 100;
                MessageBox.Show("All log data is successfully deleted", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.RecordingLive = true;
                return;
            }
            bool next = true;
            int recordCount = 0;
            this.ProgressStatus.DateTime = DateTime.Now;
            uint extractTime = 0;
            // Only a range extraction has a real upper time limit. The other types use the
            // all-ones value, so they end through timeout or cancellation.
            uint extractMaxTime = type == DataExtractType.ExtractRange ? currentEndTime : 0xffffffff;
            this.UILogger.LogDebug("ReadExtract", "Start extracting...");
            this.UILogger.LogDebug("ReadExtract", String.Format("{0}: ({1}[{2}]), current device end time: ({3}[{4}])",
               "extractMaxTime", SSUtil.ConvertValueToDateTime(extractMaxTime), extractMaxTime, SSUtil.ConvertValueToDateTime(currentEndTime), currentEndTime));

            while (next)
            {
                Proxy.Read(SS_Modbus_Register.EXTRACT_TIME, out extractTime);
                if (extractTime >= extractMaxTime)
                {
                    this.ProgressStatus.Progress = 100;
                    next = false;
                }
                else
                {
                    Proxy.Read(SS_Modbus_Register.EXTRACT_TIME, out extractTime);
                    // Bit 31 clear means a measurement record. The low 31 bits are its time.
                    if ((extractTime & 0x80000000) == 0)
                    {
                        if (!await ReadDeviceData(extractTime & timeMask, token))
                        {
                            if (this.ProgressStatus.UpdateStatusCheckTimeout(recordCount, 20) || token.IsCancellationRequested)
                            {
                                this.ProgressStatus.Progress = 100;
                                next = false;
                            }
                            // When the data read fails, the trigger write is skipped and the same
                            // record is read again on the next pass, unless the timeout or
                            // cancellation check has just ended the loop.
                            continue;
                        }
                    }
                    else /*Diag Record*/
                    {
                        ReadDeviceDiagnosticData(extractTime & timeMask);
                    }
                    recordCount++;
                }

                // Written after every record, including diagnostic ones, so that the next pass
                // reads a new record.
                Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, 0x0002);

                // recordCount is passed so that ProgressStatus can judge progress. Ending here
                // also resets the device's extract window to the full range.
                if (this.ProgressStatus.UpdateStatusCheckTimeout(recordCount, 20) || token.IsCancellationRequested)
                {
                    this.ProgressStatus.Progress = 100;
                    next = false;
                    SendExtractRequest(0, maxTime, 1);
                }
            }
            this.UILogger.LogDebug("ReadExtract", String.Format("Record Count: {0}", recordCount));
            SendExtractRequest(0, maxTime, 1);
            if (recordCount == 0)
            {
                MessageBox.Show("No record is returned from the device.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Reads one record's values from EXTRACT_0_DATA into a float array. Element i belongs to
        /// the i-th entry of CurrentSensors and is converted the same way as live data. Each value
        /// is added as a point, at the record's time, to the DataCollection with the sensor's name.
        /// Returns false only when the read gives no array.
        /// </summary>
        private async Task<bool> ReadDeviceData(uint maskedExtractTime, CancellationToken token)
        {
            double valueByUnit = 0d;
            float[] data = new float[4];

            Proxy.Read<SS_Modbus_Register, float[]>(SS_Modbus_Register.EXTRACT_0_DATA, out data, 0x10);
            if (data == null)
            {
                return false;
            }

            // Refreshed on every record so that the sensor list matches the current Inputs view.
            CurrentAvailableDeviceSensors();

            if (CurrentSensors?.Count > 0)
            {
                int sensorIndex = 0;
                await Task.Run(() => {
                    var previousType = string.Empty;

                    foreach (SensorViewModel svm in CurrentSensors)
                    {
                        // The record time goes through its string form, so DateTime.Parse follows
                        // the current culture's date format.
                        DateTime currentTime = DateTime.Parse(SSUtil.ConvertValueToDateTime(maskedExtractTime));

                        valueByUnit = data[sensorIndex];
                        previousType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(svm.Units, SmartSensorUIHelper.GetStandardMeasurementType(svm.MeasurementType));

                        if (svm.FoundGlobalSensorUnit && svm.ApplyGlobalUnit)
                        {
                            try
                            {
                                // NaN values skip conversion and keep the NaN taken from the
                                // array.
                                if (!float.IsNaN(data[sensorIndex]))
                                {
                                    var standardValue = MeasurementUtil.Instance.ConvertToStandard(data[sensorIndex], previousType, svm.Units, true);
                                    valueByUnit = MeasurementUtil.Instance.ConvertToSpecified(standardValue, svm.ipsoPrecision, previousType, GlobalSettings.Instance.UnitSelections[previousType], true);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        else
                        {
                            valueByUnit = (float)(Math.Round((double)data[sensorIndex], svm.ipsoPrecision));
                        }

                        // Cancellation in the middle of a record resets the device's extract
                        // window to the full range and stops adding points. The method still
                        // returns true afterwards.
                        if (token.IsCancellationRequested)
                        {
                            SendExtractRequest(0, maxTime, 1);
                            return;
                        }

                        // A collection is created the first time each sensor name appears, so
                        // later records add to the same series.
                        if (DeviceHistoricData.Where(qq => qq.Name.Equals(svm.Name)).Select(ss => ss).FirstOrDefault() == null)
                        {
                            DeviceHistoricData.Add(new DataCollection { Name = svm.Name, MeasurementType = previousType });
                        }
                        
                        DataExtractViewModel.Instance.SetDataPoint(DeviceHistoricData, svm.Name, valueByUnit, currentTime);

                        sensorIndex++;
                    }
                }, token);
            }
            return true;
        }

        /// <summary>
        /// Reads a diagnostic record and adds an annotation at its time. The first word selects the
        /// record type, and that number is also passed as the annotation type. Words 1 and 2 fill
        /// in the text, and for a time-change record word 1 is shown as a date. Unknown types are
        /// only logged. If the read gives no array, the null-conditional switch goes to the default
        /// branch.
        /// </summary>
        private void ReadDeviceDiagnosticData(uint maskedExtractTime)
        {
            uint[] data = new uint[4];

            Proxy.Read<SS_Modbus_Register, uint[]>(SS_Modbus_Register.EXTRACT_0_DATA, out data, 0x10);

            switch (data?[0])
            {
                case 0:
                    DataExtractViewModel.Instance.PreparedAnnotation(
                        DeviceHistoricData,
                        maskedExtractTime,
                        $"{Log_Record_Types.HEALTH_RECORD} - V {data[2]} °C" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}",
                        0, 3);
                    break;
                case 3:
                    DataExtractViewModel.Instance.PreparedAnnotation(DeviceHistoricData, maskedExtractTime, $"{Log_Record_Types.POWER_DOWN} - V {data[2]} °C" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}", 3, 0);
                    break;
                case 2:
                    DataExtractViewModel.Instance.PreparedAnnotation(DeviceHistoricData, maskedExtractTime, $"{Log_Record_Types.POWER_UP} - V {data[2]} °C" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}", 2, 0);
                    break;
                case 5:
                    DataExtractViewModel.Instance.PreparedAnnotation(DeviceHistoricData, maskedExtractTime, $"{Log_Record_Types.DEVICE_RESET} - {data[1]}  {data[2]}" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}", 5, 0);
                    break;
                case 1:
                    DataExtractViewModel.Instance.PreparedAnnotation(DeviceHistoricData, maskedExtractTime, $"{Log_Record_Types.TIME_CHANGE} -{SSUtil.ConvertValueToDateTime(data[1])}" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}", 1, 3);
                    break;
                case 4:
                    DataExtractViewModel.Instance.PreparedAnnotation(DeviceHistoricData, maskedExtractTime, $"{Log_Record_Types.SENSOR_CHANGE} - sensor: {data[1]}, output: {data[2]}" + $" \r\nat {SSUtil.ConvertValueToDateTime(maskedExtractTime)}", 4, 0);
                    break;
                default:
                    UILogger.LogDebug("ExtractData", $"User: {data?[1]}, {data?[2]}, {data?[3]}?? at {SSUtil.ConvertValueToDateTime(maskedExtractTime)}");
                    break;
            }
        }

        /// <summary>
        /// Start and end are written before the request code, so both limits are in place when the
        /// request arrives.
        /// </summary>
        private void SendExtractRequest(uint startDtValue, uint endDtValue, ushort request)
        {
            Proxy.Write(SS_Modbus_Register.EXTRACT_START_TIME, startDtValue);
            Proxy.Write(SS_Modbus_Register.EXTRACT_END_TIME, endDtValue);
            Proxy.Write(SS_Modbus_Register.TRIGGER_REQUESTS, request);
        }

        /// <summary>
        /// Reads and logs the device's current extract window and record count, and returns the
        /// count.
        /// </summary>
        private int ReadCurrentDeviceStartEndTime()
        {
            uint startDtValue;
            uint endDtValue;
            ushort recCount;

            Proxy.Read(SS_Modbus_Register.EXTRACT_START_TIME, out startDtValue);
            Proxy.Read(SS_Modbus_Register.EXTRACT_END_TIME, out endDtValue);
            Proxy.Read(SS_Modbus_Register.NUMBER_OF_RECORDS, out recCount);

            this.UILogger.LogDebug("ReadCurrentDeviceStartEndTime",
                string.Format("Start: {0} - End: {1} - Record #: {2}",
                                            SSUtil.ConvertValueToDateTime(startDtValue),
                                            SSUtil.ConvertValueToDateTime(endDtValue),
                                            recCount));

            return recCount;
        }

        /// <summary>
        /// Log tracking is bit 0x0800 of SYSTEM_CONTROL. ExtractNew needs it set, while range and
        /// full extraction need it clear. The bit is flipped only when it is in the wrong state,
        /// and other extraction types leave it unchanged.
        /// </summary>
        private void SetDeviceLogTrackingState(DataExtractType type)
        {
            ushort ctl;
            this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out ctl);
            switch (type)
            {
                case DataExtractType.ExtractNew:
                    if ((ctl | 0x0800) != ctl)
                    {
                        UpdateLogTracking(ctl);
                    }
                    break;
                case DataExtractType.ExtractRange:
                case DataExtractType.ExtractAll:
                    if ((ctl | 0x0800) == ctl)
                    {
                        UpdateLogTracking(ctl);
                    }
                    break;
            }
        }

        /// <summary>
        /// Flips bit 0x0800 and writes the result back. For example, 0x0001 becomes 0x0801, and
        /// 0x0801 becomes 0x0001.
        /// </summary>
        private ushort UpdateLogTracking(ushort controlValue)
        {
            controlValue = (ushort)(controlValue ^ 0x0800);
            Proxy.Write(SS_Modbus_Register.SYSTEM_CONTROL, controlValue);
            return controlValue;
        }


        private void CurrentAvailableDeviceSensors()
        {
            SetCurrentDeviceSensors();
            SetCurrentDeviceOutputs();
        }

        /// <summary>
        /// CurrentSensors is replaced only when an Inputs view model exists. Otherwise the previous
        /// list is kept.
        /// </summary>
        private void SetCurrentDeviceSensors()
        {
            var sensorIOs = this.DeviceConfigurableViewModels?
                             .Where(qq => qq.Name.Equals("Inputs"))
                             .FirstOrDefault();

            if (sensorIOs is SensorConfigureViewModel)
            {
                CurrentSensors = (sensorIOs as SensorConfigureViewModel).IOs
                                  .Where(qq => qq.Category.Equals(IOCategory.Input))
                                  .Cast<SensorViewModel>()
                                  .ToList();
            }
        }

        private void SetCurrentDeviceOutputs()
        {
            var outputIOs = this.DeviceConfigurableViewModels?
                             .Where(qq => qq.Name.Equals("Outputs"))
                             .FirstOrDefault();

            if (outputIOs is SensorConfigureViewModel)
            {
                CurrentOutputs = (outputIOs as SensorConfigureViewModel).IOs
                                  .Where(qq => qq.Category.Equals(IOCategory.Output))
                                  .Cast<OutputViewModel>()
                                  .ToList();
            }
        }

        #endregion

        #region Device IO functions

        /// <summary>
        /// After the base switch, the new selection refreshes its dynamic properties.
        /// </summary>
        public override void SwitchViewModel(string viewModelName)
        {
            base.SwitchViewModel(viewModelName);
            base.SelectedConfigurationViewModel?.RefreshDynamicProperties();
        }

        public override void SwitchViewModel()
        {
            SwitchViewModel("Inputs");
        }
        #endregion

        #region Device OnBoarding Wizard
        /// <summary>
        /// Returns false for a locked sensor or interface, and when no new device is detected. Only
        /// when popup is true is the wizard shown modally on the UI thread. The result says whether
        /// the wizard applies, not whether it was completed.
        /// </summary>
        public override async Task<bool> PopOnboardingWizard(bool popup = false)
        {
            if (this.IsDeviceLocked || this.IsDeviceLockedInterface)
            {
                return false;
            }
            if (!NewDeviceDetected())
            {
                return false;
            }
            if (popup)
            {
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    var winOnboarding = new OnboardingWindowView();
                    winOnboarding.Closed += OnboardingClosed;
                    OnboardingWindowViewModel winOnboardingVM = new OnboardingWindowViewModel(this);
                    winOnboarding.DataContext = winOnboardingVM;
                    winOnboarding.Owner = Application.Current.MainWindow;
                    winOnboarding.ShowDialog();
                }));
            }
            return true;
        }
        #endregion

        /// <summary>
        /// When the wizard finished, the selected IO view is marked as not refreshed.
        /// </summary>
        private void OnboardingClosed(object sender, EventArgs e)
        {
            if ((sender as OnboardingWindowView).DataContext is OnboardingWindowViewModel vm)
            {
                if (vm.IsWizardFinished)
                {
                    SensorConfigureViewModel sensorCVM = this.SelectedConfigurationViewModel as SensorConfigureViewModel;
                    if (sensorCVM != null)
                    {
                        sensorCVM.Refreshed = false;
                    }
                }
            }
        }

        #region Optional loading of extra data
        public override async Task LoadDeviceExtraDataAsync()
        {
            await EnsureProgramManagerAsync();
        }

        /// <summary>
        /// Refuses for a locked sensor or interface. Otherwise it starts creating the program
        /// manager without waiting for it.
        /// </summary>
        public override bool LoadDeviceExtraData()
        {
            if (this.IsDeviceLocked || this.IsDeviceLockedInterface)
            {
                return false;
            }
            StartProgramManager();
            return true;
        }
        #endregion

        #region MessageHub
        /// <summary>
        /// The subscription is stored so that ClearCache can unsubscribe later.
        /// </summary>
        public override void RegisterMessageEventAggregator(MessageEventAggregator<ConnectedDeviceCollection> aggregator)
        {
            this.messageAggregator = aggregator;
            this.subscription = aggregator.Subscribe(UpdateConnectedDevices);
        }
        private void UpdateOutputValue(string outputName, float value)
        {
            // Looks up an output by name in the view model named "IOs". If either lookup finds
            // nothing, the method returns without changing anything.
            OutputViewModel ovm = (this.DeviceConfigurableViewModels.FirstOrDefault(o => o.Name.Equals("IOs")) as SensorConfigureViewModel)?.IOs?.FirstOrDefault(o => o.Name.Equals(outputName)) as OutputViewModel;
            if (ovm == null)
            {
                return;
            }
            ovm.SetValue(value);
        }
        #endregion
        #region DeviceInfo

        /// <summary>
        /// NUMBEROFIO packs the sensor count in the high byte and the output count in the low byte.
        /// For example, 0x0302 gives 3 sensors and 2 outputs.
        /// </summary>
        private void RetrieveProbeInfo()
        {
            ushort numberOfIOs;
            this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.IO_DEVICE_LIST_INDEX, out numberOfIOs);
            this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.NUMBEROFIO, out numberOfIOs);
            NumSensors = numberOfIOs >> 8;
            NumOutputs = numberOfIOs & 0xff;
        }



        /// <summary>
        /// Reads DEVICE_EXTENSION_SWITCHES twice. Only when both reads have bits 0–6 clear and the
        /// hardware type is 12 or 13 is the device reported as new.
        /// </summary>
        private bool NewDeviceDetected()
        {
            ushort switches = 0;
            this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.DEVICE_EXTENSION_SWITCHES, out switches);
            UILogger.LogInformation("NewDeviceDetected", $"Switch Info: {switches}");
            if ((switches & 0x7F) == 0)
            {
                this.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.DEVICE_EXTENSION_SWITCHES, out switches);
                UILogger.LogInformation("NewDeviceDetected", $"Switch Info checked second time: {switches}");
                if ((switches & 0x7F) == 0)
                {
                    if (this.HardwareType == 12 || this.HardwareType == 13)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The first call only creates an empty collection and ignores the incoming list. If any
        /// incoming entry has no IP address, the matching local entries are removed and nothing is
        /// merged. Otherwise, entries are added by PanId and DeviceId, or updated when a match
        /// already exists.
        /// </summary>
        internal void UpdateConnectedDevices(ConnectedDeviceCollection connectedDevices)
        {
            if (this.ConnectedDevices == null)
            {
                this.ConnectedDevices = new ConnectedDeviceCollection();
                return;
            }
            lock (lockObj)
            {
                var serialHubs = connectedDevices.Where(qq => string.IsNullOrEmpty(qq.IPAddress)).ToList();
                if (serialHubs?.Count > 0)
                {
                    for (int i = 0; i < serialHubs.Count; i++)
                    {
                        int index = this.ConnectedDevices.FindItem(serialHubs[i]);
                        if (index != -1)
                        {
                            // Taking lockObj again while holding it is allowed, because C# Monitor
                            // locks are re-entrant on the same thread.
                            lock (lockObj)
                            {
                                this.ConnectedDevices.RemoveAt(index);
                                this.connectedDeviceChanged = true;
                            }
                        }
                    }
                    return;
                }
                foreach (var item in connectedDevices)
                {
                    var existingItem = this.ConnectedDevices
                        .Where(qq => qq.PanId.Equals(item.PanId) && qq.DeviceId.Equals(item.DeviceId))
                        .FirstOrDefault();
                    if (existingItem == null)
                    {
                        this.ConnectedDevices.Add(item);
                        this.connectedDeviceChanged = true;
                    }
                    else
                    {
                        this.ConnectedDevices.Update(item);
                    }
                }
            }
        }

        #endregion

        #region Device info
        /// <summary>
        /// A locked device with password-capable hardware returns a placeholder name and changes
        /// the model text to a login hint. Otherwise it reads 16 name bytes and decodes them,
        /// returning an empty string when the read gives nothing.
        /// </summary>
        public override string ReadDeviceName()
        {
            if (this.IsDeviceLocked)
            {
                //If device password is supported, indicate it is locked with password
                if (SmartSensorUIHelper.IsSupportedPasswordDeviceModule(this.HardwareType))
                {
                    this.Model = $"Right click to login";
                    return "Locked by password.";
                }
            }
            byte[] deviceName;
            this.Proxy.Read(SS_Modbus_Register.DEVICE_NAME, out deviceName, deviceNameMaxLength);
            if (deviceName != null)
            {
                return PeldenorEncoder.GetString(deviceName);
            }
            return string.Empty;
        }

        internal string ReadDeviceCurrentTime()
        {
            uint time;
            this.Proxy.Read(SS_Modbus_Register.CURRENT_TIME, out time);
            // Converts the device's UTC time to local time as MM/dd/yyyy HH:mm:ss. The existing
            // "Current Time" attribute is updated here as well.
            string currentTime = DateTime.Parse(SSUtil.ConvertUTCValueToLocalDateTime(time)).ToString("MM/dd/yyyy HH:mm:ss");
            var attr = this.DeviceAttributes.FirstOrDefault(o => o.Name == "Current Time");
            if (attr != null)
            {
                attr.Value = currentTime;
            }
            return currentTime;
        }

        /// <summary>
        /// The name shown in the UI changes first. The private overload then writes the encoded
        /// name to the device.
        /// </summary>
        public override void UpdateDeviceName(string name)
        {
            this.ModelName = name;
            UpdateDeviceName(name, deviceNameMaxLength);
        }

        private void UpdateDeviceName(string name, int nameLength)
        {
            // The name is encoded into exactly 16 bytes before it is written, and the same name is
            // passed on to the Inputs and Outputs views.
            byte[] encodingName = PeldenorEncoder.GetBytes(name, nameLength);
            this.Proxy.Write(SS_Modbus_Register.DEVICE_NAME, encodingName);

            var sensorIOs = this.DeviceConfigurableViewModels?
                             .Where(qq => qq.Name.Equals("Inputs"))
                             .FirstOrDefault();

            if (sensorIOs is SensorConfigureViewModel)
            {
                (sensorIOs as SensorConfigureViewModel).DeviceName = name;
            }

            var outputIOs = this.DeviceConfigurableViewModels?
                             .Where(qq => qq.Name.Equals("Outputs"))
                             .FirstOrDefault();

            if (outputIOs is SensorConfigureViewModel)
            {
                (outputIOs as SensorConfigureViewModel).DeviceName = name;
            }
        }

        public override void UpdateDeviceTime(DateTime time)
        {
            // The device counts whole seconds from this reference midnight. One day after it gives
            // 86400. Earlier times give a negative count that is cast to uint.
            var d = new DateTime(2000, 1, 1, 0, 0, 0);
            uint utcValue = (uint)((time.Ticks - d.Ticks) / TimeSpan.TicksPerSecond);
            this.Proxy.Write(SS_Modbus_Register.CURRENT_TIME, utcValue);
        }

        #endregion



        private void RefreashDeviceAttributes()
        {
            ReadOperatingParameters();
        }

        /// <summary>
        /// Refreshes the changing attributes. Operating voltage is the low byte in tenths of a
        /// volt, so 0x78 gives "12 V". Temperature is the high byte as a signed byte, so 0xF6 gives
        /// −10, which is then converted to the selected temperature unit.
        /// </summary>
        private void ReadOperatingParameters()
        {
            //operating time
            uint operationTime;
            this.Proxy.Read(SS_Modbus_Register.OPERATING_TIME, out operationTime);
            SetAttribute("Operating Time", operationTime.TimeToString());
            //calibration time
            uint calibrationTime;
            this.Proxy.Read(SS_Modbus_Register.CALIBRATION_TIME, out calibrationTime);
            SetAttribute("Calibration Time", calibrationTime.TimeToString());

            ushort userHoursTime;
            this.Proxy.Read(SS_Modbus_Register.USER_HOURS, out userHoursTime);
            SetAttribute("User Hours", userHoursTime.ToString());

            SetAttribute("Current Time", ReadDeviceCurrentTime());

            //op parms
            ushort operationparms;
            this.Proxy.Read(SS_Modbus_Register.OPERATING_PARM, out operationparms);
            SetAttribute("Operating Voltage", ((operationparms & 0xff) / 10.0) + " V");

            int opertemperature = (operationparms >> 8) & 0xff;
            if ((opertemperature & 0x80) > 0)
            {
                opertemperature = unchecked((sbyte)opertemperature);
            }
            opertemperature =
                (int) MeasurementUtil.Instance.ConvertToSpecified(
                    opertemperature,
                    1,
                    "Temperature",
                    GlobalSettings.Instance.UnitSelections["Temperature"],
                    true);

            SetAttribute("Operating Temperature", opertemperature + " °" + GlobalSettings.Instance.UnitSelections["Temperature"]);
        }

        /// <summary>
        /// Updates an attribute with the same name or adds it, so repeated refreshes do not create
        /// duplicates.
        /// </summary>
        private void SetAttribute(string attributeName, string value)
        {
            var attr = this.DeviceAttributes.Where(qq => qq.Name.Equals(attributeName)).FirstOrDefault();
            if (attr != null)
            {
                attr.Value = value;
            }
            else
            {
                this.AddAttributes(attributeName, value);
            }
        }
        
        /// <summary>
        /// Called from Init after DeviceAttributes has been recreated, so AddAttributes starts from
        /// an empty list. A locked device gets only its name, and DeviceVersion stays unset.
        /// </summary>
        private void SetDeviceAttributes()
        {
            //model name
            this.ModelName = ReadDeviceName();
            if (this.IsDeviceLocked)
            {
                return;
            }
            //core version
            uint coreVersion;
            this.Proxy.Read(SS_Modbus_Register.CORE_VERSION, out coreVersion);
            this.DeviceVersion = VersionManager.ConvertToVersion(coreVersion);
            AddAttributes("Core", DeviceVersion.ToString());
            //firmware version
            uint FirmwareVersion;
            this.Proxy.Read(SS_Modbus_Register.FIRMWARE_VERSION, out FirmwareVersion);
            AddAttributes("Firmware", ConvertUtil.VersionToString(ref FirmwareVersion));

            ushort manufacturedDate;
            this.Proxy.Read(SS_Modbus_Register.MANUFACTURED_DATE, out manufacturedDate);
            SetDeviceDate("Manufacture Date", manufacturedDate);

            ushort calibrationdate;
            this.Proxy.Read(SS_Modbus_Register.CALIBRATION_DATE, out calibrationdate);
            SetDeviceDate("Calibration Date", calibrationdate);

            ReadOperatingParameters();

            AddAttributes("Port/IP Address", this.Proxy.CommunicationParams.DeviceAddress);
            AddAttributes("Bus Address", this.Proxy.CommunicationParams.EndPointAddress.ToString());
  
            SetInterfaceDeviceAttributes();
        }

        /// <summary>
        /// Reads IFType first if it has not been read yet. For supported interface connection
        /// devices, it adds a banner and then the interface attributes. Their names end in ": " so
        /// they do not merge, through SetAttribute, with the sensor attributes of the same name.
        /// "Port/IP Address" has no such suffix and updates the sensor's entry.
        /// </summary>
        private void SetInterfaceDeviceAttributes()
        {
            if (this.IFType == 0)
            {
                this.Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.DEVICE_TYPE, out IFType);
            }
            if (SmartSensorUIHelper.SupportedInterfaceConnectionDevices(IFType))
            {

                AddAttributes($"{SmartSensorUIHelper.SupportedInterfaceDevices(IFType)} Device ", "~ ~ ~ ~ ~ ~ ~ ~ ~ ~"); //ALWAYS TO KEEP A DIVIDING BANNER BETWEEN SENSOR AND INTERFACE ATTRIBUTES

                //Device ID
                ulong ifDeviceId;
                uint ifFirmwareVersion;

                ushort ifmanufacturedDate;

                uint ifoperationTime;

                ushort ifuserhours;
                this.Proxy.Read<SS_Interface_Registers, ulong>(SS_Interface_Registers.DEVICE_ID, out ifDeviceId);
                // "X16" shows the 64-bit interface ID as 16 uppercase hex digits, with leading
                // zeros.
                AddAttributes("Device ID: ", ifDeviceId.ToString("X16"));

                //firmware version
                this.Proxy.Read<SS_Interface_Registers, uint>(SS_Interface_Registers.FW_VERSION, out ifFirmwareVersion);
                AddAttributes("Firmware: ", ConvertUtil.VersionToString(ref ifFirmwareVersion));
                //manufacture date
                this.Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.MAN_DATE, out ifmanufacturedDate);
                SetDeviceDate("Manufacture Date: ", ifmanufacturedDate);

                //operating time
                this.Proxy.Read<SS_Interface_Registers, uint>(SS_Interface_Registers.OPERATING_TIME, out ifoperationTime);
                SetAttribute("Operating Time: ", ifoperationTime.TimeToString());

                //user hours
                this.Proxy.Read<SS_Interface_Registers, ushort>(SS_Interface_Registers.USER_HOURS, out ifuserhours);
                SetAttribute("User Hours: ", ifuserhours.ToString());

                if (this.Proxy.CommunicationParams is SerialCommParams s)
                {
                    SetAttribute("Baud Rate", s.BaudRate.ToString());
                    SetAttribute("Parity", s.Parity.ToString());
                    SetAttribute("Stop Bits", s.StopBits.ToString());
                    SetAttribute("Data Bits", s.DataBits.ToString());
                }
                SetAttribute("Port/IP Address", this.Proxy.CommunicationParams.DeviceAddress);
            }
        }
   
        /// <summary>
        /// The packed date holds the day in bits 0–4, a 4-bit month and a 7-bit year offset from
        /// 2000. In the shift expressions, &gt;&gt; binds tighter than &amp;, so the value is
        /// shifted before it is masked. Invalid dates, such as month 0 or day 30 in February, give
        /// an empty attribute.
        /// </summary>
        private void SetDeviceDate(string name, ushort mDate)
        {
            ushort day = (ushort)(mDate & 0x1f);
            ushort month = (ushort)(mDate >> Peldenor.Sensor.SmartSensor.SmartSensor.MONTHFIELD_SHIFT & 0xf);
            ushort year = (ushort)((mDate >> Peldenor.Sensor.SmartSensor.SmartSensor.YEARFIELD_SHIFT & 0x7f) + 2000);
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                AddAttributes(name, string.Empty);
                return;
            }

            DateTime dateTime = new DateTime(year, month, day);
            AddAttributes(name, dateTime.ToDateString("MM/dd/yyyy"));
        }

        // Program Manager
        internal void StartProgramManager()
        {
            // The task is started without waiting, so the log line is written only if creation has
            // already finished at this check.
            if (Task.Run(() => { CreateProgramManager(); }).IsCompleted)
            {
                UILogger.LogInformation("StartProgramManager", "Program manager is loaded.");
            }
        }

        /// <summary>
        /// Awaits the same creation, so ProgramManager is set when this returns.
        /// </summary>
        internal async Task EnsureProgramManagerAsync()
        {
            await Task.Run(() => { CreateProgramManager(); });
        }
        
        /// <summary>
        /// Replaces ProgramManager, then has the Inputs and Outputs views update their function
        /// control status from the new manager.
        /// </summary>
        private void CreateProgramManager()
        {
            this.ProgramManager = new ProgramManager(this);
            var sensosIOs = this.DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Inputs") || qq.Name.Equals("Outputs")).ToList();
            foreach(var io in sensosIOs)
            {
                var sensor = io as SensorConfigureViewModel;
                sensor?.UpdateFunctionControlStatus();
            }
        }

        /// <summary>
        /// For each defined function block whose bits 8–13 match the sensor index, it writes bit 0
        /// of the block's first word to that block's control status register. A successful write
        /// rebuilds ProgramManager so that the cached blocks are read again.
        /// </summary>
        private void ClearAlarm(int sensorIndex)
        {
            var activeFuntionBlocks = this.ProgramManager.FunctionBlockList.Where(qq => qq.FunctionBlockDefined).ToList();
            for (int i = 0; i < this.ProgramManager.FunctionBlockList.Count; i++)
            {
                if (this.ProgramManager.FunctionBlockList[i].FunctionBlockDefined)
                {
                    uint FirstFunctionWord = this.ProgramManager.FunctionBlockList[i].FunctionWordList[0];
                    if ((((int)(FirstFunctionWord & 0x3F00)) >> 8) == sensorIndex)
                    {
                        // Shifting a uint left by 31 keeps only bit 0. For example, word 0x0201
                        // writes 1 and 0x0200 writes 0.
                        ushort status = ((FirstFunctionWord << 31) != 0) ? (ushort)1 : (ushort)0;
                        int statusRegister = (int)SS_Modbus_Register.FB_BLOCK_CONTROL_STATUS + i;
                        if (this.Proxy.Write<int, ushort>(statusRegister, status) == 0)
                        {
                            this.ProgramManager = new ProgramManager(this);
                        }
                    }
                }
            }
        }
    }
}
