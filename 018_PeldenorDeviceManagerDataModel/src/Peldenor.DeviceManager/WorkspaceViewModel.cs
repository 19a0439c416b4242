/*
 * Manages the workspace's device list, which device is selected, and whether the application is in
 * Device or Loading mode. Devices are added in two ways: serial-port discovery runs DiscoverDevice
 * on a background task for each new port, and AddNewDevice is driven by a dialog. Both paths add
 * the device to DeviceVMs on the UI dispatcher and then select it. A timer that is started in the
 * constructor looks for disconnected devices on each tick and refreshes the selected device on the
 * dispatcher. Removals go through RemoveVM. Additions to DeviceVMs and the disconnection scan
 * share the workspaceVMObj lock. StartPortDiscovery must be called before ports are monitored, and
 * Dispose tears down the timers and every device.
 */
#pragma warning disable CA1031

namespace Peldenor.DeviceManager
{
    using Peldenor.DeviceManager.Common;
    using Peldenor.Resources;
    using Peldenor.Sensor;
    using Peldenor.Sensor.CommLib;
    using Peldenor.Sensor.Utils;
    using Peldenor.UISupport;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    public class WorkspaceViewModel : ViewModel
    {
        #region Fields
        /// <summary>
        /// Lock taken when adding to DeviceVMs and while DetectDisconnection walks the list, so the
        /// scan does not enumerate while a discovery adds a device.
        /// </summary>
        private object workspaceVMObj = new object();
        /// <summary>
        /// Lock used only when removing devices found by a disconnect and when clearing selection
        /// flags after a delete.
        /// </summary>
        private object vmObj = new object();
        /// <summary>
        /// Serializes the decrement of the port monitor's pending-port counter, because each added
        /// port is handled by its own concurrent task.
        /// </summary>
        private object portsCountObj = new object();
        /// <summary>
        /// System.Timers.Timer, so Elapsed runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Set while a refresh is queued on the dispatcher. It makes later ticks skip until the
        /// queued delegate clears it in its finally block.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// A single aggregator is shared by all devices and registered into each device view model
        /// as it is added or refreshed. It is set to null by Dispose.
        /// </summary>
        private MessageEventAggregator<ConnectedDeviceCollection> messageAggregator;
        private Mode _mode;
        /// <summary>
        /// Mode saved by AddNewDevice before it switches to Loading, so the same mode can be
        /// restored whichever way the add ends.
        /// </summary>
        private Mode _lastMode;
        private bool _isBusy;
        private string _title;
        private ObservableCollection<DeviceViewModel> _deviceVMs;
        private DeviceViewModel _selectedDeviceViewModel;
        private string _loadingDeviceInfo;
        private Visibility _tipVisible;
        private DataViewModel _dataViewModel;
        private Visibility _statusPanelVisibility;
        private bool _isSupportedLogin;
        private bool _isSupportedDeviceRename;
        private bool _isSupportedDeviceRefresh;
        private Visibility _showContextMenu;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the mode of this application.
        /// </summary>
        public Mode Mode
        {
            get
            {
                return this._mode;
            }

            set
            {
                // Entering Device mode stops chart extraction before the change is announced. The
                // constructor sets the field directly, so this side effect does not run at
                // startup.
                if (value==Mode.Device)
                {
                    ChartsViewModel?.StopExtract();
                }
                this.SetProperty(ref this._mode, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                this.SetProperty(ref this._isBusy, value);
            }
        }

        /// <summary>
        /// Gets or sets the title of this app.
        /// </summary>
        public string Title
        {
            get
            {
                return this._title;
            }

            set
            {
                this.SetProperty(ref this._title, value);
            }
        }

        /// <summary>
        /// GetsD or sets the view models for each device.
        /// </summary>
        public ObservableCollection<DeviceViewModel> DeviceVMs
        {
            get
            {
                return _deviceVMs;
            }

            set
            {
                this.SetProperty(ref this._deviceVMs, value);
            }
        }

        /// <summary>
        /// Gets or sets the view model of the selected device.
        /// </summary>
        public DeviceViewModel SelectedDeviceViewModel
        {
            get
            {
                return _selectedDeviceViewModel;
            }

            set
            {
                // The whole assignment runs on a thread-pool task and is not awaited. The getter
                // can still return the old value right after the setter returns, and exceptions
                // are only logged.
                Task.Run(() =>
                {
                    try
                    {
                        ChartsViewModel?.StopExtract();

                        this.SetProperty(ref this._selectedDeviceViewModel, value);
                        // The tip panel is shown only when the device list is null or empty.
                        TipVisible = DeviceVMs == null || DeviceVMs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                        // Worked cases: if the list is empty, the tip is visible and so the status
                        // panel is visible. If the list is non-empty and the new value is null or
                        // has no Status, the status panel is collapsed.
                        StatusPanelVisibility = TipVisible != Visibility.Visible && value?.Status == null ? Visibility.Collapsed : Visibility.Visible;
    
                        // Reads back through the getter, so it sees the field just written unless
                        // another queued set has already replaced it.
                        if (SelectedDeviceViewModel != null)
                        {
                            SelectedDeviceViewModel.IsSelected = true;
                            // Copies the new selection's login, rename and refresh support into
                            // the workspace flags that drive the context menu.
                            UpdateSelectedDeviceViewModelContextMenu();
                        }

                        SelectedDeviceViewModel?.GlobalSettingOption();
                        SelectedDeviceViewModel?.SelectedConfigurationViewModel?.RefreshDynamicProperties();
                        // Pushes the new selection (possibly null) into the shared data and helper
                        // singletons so other views follow it.
                        DataViewModel.Instance.SetDeviceViewModel(SelectedDeviceViewModel);
                        DeviceViewModelHelper.Instance.SetActiveDeviceViewModel( SelectedDeviceViewModel );
                    }
                    catch (Exception eee) { App.Container.logViewer.VM.LogError("SelectedDeviceViewModel", eee.Message + "\r\n" + eee.StackTrace); }
                });
            }
        }

        /// <summary>
        /// Gets or sets the information when loading the device.
        /// </summary>
        public string LoadingDeviceInfo
        {
            get
            {
                return _loadingDeviceInfo;
            }

            set
            {
                SetProperty(ref _loadingDeviceInfo, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the Tip Panel.
        /// </summary>
        public Visibility TipVisible
        {
            get
            {
                return _tipVisible;
            }

            set
            {
                this.SetProperty(ref this._tipVisible, value);
            }
        }

        /// <summary>
        /// Gets the ChartViewModel.
        /// </summary>
        public DataViewModel ChartsViewModel
        {
            get
            {
                return this._dataViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the Status Panel.
        /// </summary>
        public Visibility StatusPanelVisibility
        {
            get
            {
                return _statusPanelVisibility;
            }

            set
            {
                this.SetProperty(ref this._statusPanelVisibility, value);
            }
        }

        /// <summary>
        /// Mirrored from the selected device by UpdateSelectedDeviceViewModelContextMenu, both on
        /// selection and on every refresh tick.
        /// </summary>
        public bool IsSupportedLogin
        {
            get
            {
                return _isSupportedLogin;
            }

            set
            {
                this.SetProperty(ref this._isSupportedLogin, value);
            }
        }
        public bool IsSupportedDeviceRename
        {
            get
            {
                return _isSupportedDeviceRename;
            }

            set
            {
                this.SetProperty(ref this._isSupportedDeviceRename, value);
            }
        }
        public bool IsSupportedDeviceRefresh
        {
            get
            {
                return _isSupportedDeviceRefresh;
            }

            set
            {
                this.SetProperty(ref this._isSupportedDeviceRefresh, value);
            }
        }

        /// <summary>
        /// Visible when at least one of the three support flags is true, collapsed otherwise.
        /// </summary>
        public Visibility ShowContextMenu
        {
            get
            {
                return _showContextMenu;
            }

            set
            {
                this.SetProperty(ref this._showContextMenu, value);
            }
        }

        /// <summary>
        /// Gets the version of this app.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return App.ApplicationInfoVersion;
            }
        }

        public string HelpAboutIconPath
        {
            get
            {
                // Pack URI for an icon embedded as a resource in this assembly.
                return "/Peldenor.DeviceManager;component/images/peldenor.ico";
            }
        }

        #endregion Properties

        #region Constructor


        /// <summary>
        /// Starts with an empty device list and a 2000 ms timer. The timer later follows the
        /// display refresh rate.
        /// </summary>
        public WorkspaceViewModel()
        {
            this.DeviceVMs = new ObservableCollection<DeviceViewModel>();

            _timer = new Timer();
            _timer.Interval = 2000;
            _timer.Elapsed += _timer_Elapsed;

            // Assigns the field rather than the property, which skips the setter's chart-stop
            // call.
            this._mode = Mode.Device;

            _dataViewModel = DataViewModel.Instance;

            messageAggregator = new MessageEventAggregator<ConnectedDeviceCollection>();

            MeasurementUtil mu = MeasurementUtil.Instance;

            this.Title = "SYNC - "+AppVersion;

            // Ticks begin here, even before StartPortDiscovery is called.
            _timer.Start();
        }

        #endregion

        /// <summary>
        /// The handler is attached before the startup check runs, so any change the check raises
        /// while running is not missed.
        /// </summary>
        internal void StartPortDiscovery()
        {
            // Start the port monitoring
            SerialPortMonitor.Instance.PortsChanged += Instance_PortsChanged;
            SerialPortMonitor.Instance.StartUpPortCheck();
        }

        /// <summary>
        /// Only ComPortAdded is acted on. Devices that go away are found by the timer's
        /// DetectDisconnection instead.
        /// </summary>
        private void Instance_PortsChanged(object sender, PortsChangedArgs e)
        {
            string[] ports = e.SerialPorts;

            try {
              switch (e.EventType)
              {
                  case SerialPortChange.ComPortAdded:
                    foreach (var port in ports)
                    {
                        App.Container.logViewer.VM.LoggerInformation( "Serial Port Added ==>" , "Connecting to port " + port ) ;

                        // Each added port gets its own task, so several ports are probed
                        // concurrently and each one sets Loading mode.
                        Task.Run(() =>
                        {
                            this.Mode = Mode.Loading;
                            LoadingDeviceInfo = "Detecting " + port + " and trying to load device ...";

                            // A port where no model answers is recorded once in the monitor's
                            // failed list. Repeated failures do not add duplicates.
                            if (!DiscoverDevice(port, true))
                            {
                                if (!SerialPortMonitor.Instance.FailedPorts.Contains(port))
                                {
                                    SerialPortMonitor.Instance.FailedPorts.Add(port);
                                      App.Container.logViewer.VM.LoggerInformation( "Device to Load Failed ==>" , "port " + port ) ;
                                }
                            }

                            // Each task decrements the monitor's pending count, and only the task
                            // that brings it to zero restores Device mode. For example, with two
                            // ports added the count goes 2 to 1 to 0, and only the second finisher
                            // switches back.
                            lock (portsCountObj)
                            {
                                SerialPortMonitor.Instance.PortsToBeCompeleted--;
                                if (SerialPortMonitor.Instance.PortsToBeCompeleted == 0)
                                {
                                    this.Mode = Mode.Device;
                                }
                            }
                        });
                    }
                    break;

                default:
                    break;
              }
            }
            catch (Exception ee){
                // An exception here only covers loop setup and task scheduling. Exceptions inside
                // the tasks are not caught by this block.
                App.Container.logViewer.VM.LogError("Instance_PortsChanged", ee.Message + "\r\n" + ee.StackTrace);
            }
        }


        /// <summary>
        /// Async void timer handler. Each tick may pause, check for disconnections, then queue one
        /// refresh, and finally retime the timer.
        /// </summary>
        private async void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
                // While refresh is paused, the flag is cleared so the first tick after unpausing
                // is not blocked by a stale value.
                if (GlobalSettings.Instance.DeviceRefreshDataPause){
                    // Skip
                    _isRefreshing = false;
                    return;
                }

                // Drops the tick if the previous queued refresh has not finished yet.
                if (_isRefreshing){
                    return;
                }

                // Without a current Application there is no dispatcher to run the refresh on, for
                // example during shutdown.
                if (Application.Current == null){
                  return;
                }

            // Runs on every unpaused tick, even when there is no selection.
            DetectDisconnection();

            _isRefreshing = true;

            if ( (SelectedDeviceViewModel != null) )
            {
                try
                {
                    // BeginInvoke returns an awaitable dispatcher operation. The await therefore
                    // waits until the refresh delegate has run on the UI thread.
                    await Application.Current?.Dispatcher.BeginInvoke( new Action(() =>
                    {
                    try
                    {
                    // Checked again inside the delegate because the selection may have changed
                    // between queuing and running.
                    if (SelectedDeviceViewModel != null){
                        SelectedDeviceViewModel.RefreshData();
                        UpdateSelectedDeviceViewModelContextMenu();
                        // Dual-model devices are refreshed on every tick whether or not they are
                        // selected.
                        RefreshDeviceModeDual();
                        ChartsViewModel.RefreshHistoricPlot();
                    }
                    }
                    catch (Exception ee) { App.Container.logViewer.VM.LogError("_timer_Elapsed", ee.Message + "\r\n" + ee.StackTrace); }
                    finally
                    {
                    // Clearing the flag here, inside the delegate, keeps ticks blocked for the
                    // full duration of the UI-thread refresh.
                    _isRefreshing = false;
                    }
                   }) ) ;
                }
                catch { }
            }
            else{
                // With nothing selected there is no queued work, so the flag is released at once.
                _isRefreshing = false;
            }

            // The new interval applies from the next tick. For example, a RefreshRate of 500 makes
            // ticks fire every 500 ms.
            if (GlobalSettings.Instance?.DisplaySettings != null && GlobalSettings.Instance.DisplaySettings.RefreshRate != _timer.Interval)
            {
                _timer.Interval = (double)GlobalSettings.Instance.DisplaySettings.RefreshRate;
            }

        }

        /// <summary>
        /// Finds the first device whose IsMe() returns false and queues its removal, then stops.
        /// Only one device is removed per tick, so two unplugged devices take two ticks.
        /// </summary>
        private void DetectDisconnection(){
            try
            {
                lock(workspaceVMObj)
                {
                    foreach (DeviceViewModel vm in DeviceVMs)
                    {
                        if (vm.IsMe()) 
                            continue;

                        // The true flag makes RemoveVM also release the device's port in the
                        // serial port monitor.
                        RemoveVM( vm , true);
                        break ;
                    }
                }
            }
            catch (Exception ee) { App.Container.logViewer.VM.LogDebug("DetectDisconnection", ee.Message + "\r\n" +ee.StackTrace ); }
        }

        /// <summary>
        /// Stops the port monitor and the refresh timer before disposing devices, so no tick or
        /// port event works on disposed objects. Each device view model and its proxy are disposed,
        /// and the list is then set to null.
        /// </summary>
        public override void Dispose()
        {
            // Release the port monitor resource
            SerialPortMonitor.Instance.StopTimer();

            _timer.Stop();
            _timer.Dispose();

            foreach (var vm in this.DeviceVMs)
            {
                vm.Dispose();
                vm.Proxy.Dispose();
            }

            this.DeviceVMs = null;

            messageAggregator = null;
        }

        /// <summary>
        /// Tries each auto-scan model on the given port and returns true as soon as one answers and
        /// is added. It returns false when no models are registered, the port is excluded, a device
        /// with the same ID is already listed, or no model passes. IsBusy is cleared on every
        /// return path.
        /// </summary>
        public bool DiscoverDevice(string port, bool background = false)
        {
            IsBusy = true;

            if (DeviceRegisterHelper.Instance?.AllDevices == null || DeviceRegisterHelper.Instance?.AllDevices.Count == 0)
            {
                IsBusy = false;
                return false;
            }

            if (GlobalSettings.Instance.DisplaySettings.ExcludedComPorts.Contains(port))
            {
                IsBusy = false;
                return false;
            }

            try
            {
                // An exception for any one model is logged by the inner catch, and the loop moves
                // on to the next model.
                foreach (var model in DeviceRegisterHelper.Instance?.AllDevices)
                {
                    // Scanning only allowed devices such as RT, NodeS etc.,
                    if (!model.AutoScan)
                        continue;

                    try
                    {
                           // Create device settings from the COM port and model info. 
                        CommParams commParams = CommParams.Clone(model.CommParams.First().Value);
                        // A clone of the model's first communication parameters is used, so the
                        // port address is not written into the shared model definition.
                        commParams.DeviceAddress = port;

                        DeviceSettings setting = new DeviceSettings()
                                                { CommParams = commParams , Protocol = model.Protocol, Model = model.Model };

                        // A match ends the whole loop, not just this model, so the method returns
                        // false for a port that is already listed.
                        if (DeviceVMs.Count!=0 && DeviceVMs?.FirstOrDefault((o) => o.DeviceID == setting.GetDeviceID()) != null)
                            break;

                        // Create a view model with the device settings
                        var type = model.ViewModelType;

                        App.Container.logViewer.VM.LoggerInformation("DiscoverDevice", "Trying to create an instance [" + type.Name + "] having device address "+setting.GetDeviceID() );
                        // The view model type is created by reflection. It needs a constructor
                        // that takes the settings and the log view model, in that order.
                        var dvm = Activator.CreateInstance(type, new Object[] { setting , App.Container.logViewer.VM }) as DeviceViewModel;


                        LoadingDeviceInfo = "Trying to load the device at " + port + " ...";

                        // IsMe() probes the port. When it returns false the instance is disposed
                        // and the next model is tried.
                        if (!dvm.IsMe())
                        {
                            App.Container.logViewer.VM.LogInformation.Invoke("DiscoverDevice", "Device and port mismatched[" + type.Name + "] : No device data read from the port " + setting.GetDeviceID() + "." );
                            dvm.Dispose();
                            continue;
                        }

                        // Try to initialize the view model and make sure the communication works.
                        if (!dvm.Init())
                        {
                            // An instance that fails Init is also disposed before trying the next
                            // model, so only one probing instance is alive at a time.
                            App.Container.logViewer.VM.LogInformation.Invoke("Init", "Device initialization failed[" + type.Name + "] : No data read from the port " + setting.GetDeviceID() + ".");
                            dvm.Dispose();

                            continue;
                        }

                        LoadingDeviceInfo = "Loading the device [" + dvm.ModelName + "] at " + dvm.Proxy.CommunicationParams.DeviceAddress + " ...";

                        // Dispatcher.Invoke is synchronous, so the device is already in the list
                        // before this method returns true.
                        Application.Current.Dispatcher.Invoke((EventHandler)((object o, EventArgs b) =>
                        {
                            dvm.RegisterMessageEventAggregator(messageAggregator);

                            lock(workspaceVMObj)
                            {
                                DeviceVMs.Add(dvm);
                            }

                            // A locked device is listed but not selected. It also gets no
                            // onboarding wizard or extra data, and its port is not marked as
                            // connected.
                            if (!dvm.IsDeviceLocked)
                            {
                                 ResetSelectedDeviceModelOnAdd(dvm);

                                 App.Container.logViewer.VM.LoggerInformation("DiscoverDevice", "Model(" + dvm.Model + "), ID(" + dvm.DeviceID + ")");

                                 // The new device receives a snapshot of the host entries from all
                                 // listed devices, including its own if it already has any.
                                 dvm.ConnectedDevices = UpdateConnectedDevices() ;

                                dvm.PopOnboardingWizard(true);
                                dvm.LoadDeviceExtraData();

                                 SerialPortMonitor.Instance.MarkConnectedPort( dvm.Proxy.CommunicationParams.DeviceAddress );

                                 App.Container.logViewer.VM.LogDebug.Invoke ( "DiscoverDevice", "==>==> Model(" + dvm.Model + "), dvm.Proxy.CommunicationParams Device Address(" + dvm.Proxy.CommunicationParams.DeviceAddress + ")");
                            }
                        }), null, null);
                        // The first model that passes wins, and the remaining models are not
                        // tried.
                        IsBusy = false;
                        return true;
                    }
                    catch (Exception eee)
                    {
                        App.Container.logViewer.VM.LoggerError("DiscoverDevice", "Exception: \r\n" + eee.Message + "\r\n" + eee.StackTrace + "\r\n" + eee.InnerException?.Message );
                    }
                }
            }
            catch (Exception ee)
            {
                App.Container.logViewer.VM.LoggerError("DiscoverDevice", "Exception: \r\n" + ee.Message + "\r\n" + ee.StackTrace);
            }

            IsBusy = false;
            return false;
        }

        /// <summary>
        /// Assumes a device is selected. The device itself is updated first, then the displayed
        /// name.
        /// </summary>
        public void DeviceRename(string name)
        {
            this.SelectedDeviceViewModel.UpdateDeviceName(name);
            this.SelectedDeviceViewModel.ModelName = name;
        }

        /// <summary>
        /// Async void. When the device reports a successful refresh, it waits 3 s before reloading
        /// extra data and registering the shared aggregator again.
        /// </summary>
        public async void DeviceRefresh()
        {
            try
            {
                    App.Container.logViewer.VM.LoggerInformation("DeviceRefresh", "(" + this.SelectedDeviceViewModel.DeviceID + ")");

                    if ( this.SelectedDeviceViewModel.RefreshDevice() )
                    {
                        // Sufficient time to re-initialize everything at RT model level if needed!
                        await Task.Delay(3000) ;

                        // Load the extra data associated with the device.
                        SelectedDeviceViewModel.LoadDeviceExtraData();

                        this.SelectedDeviceViewModel.RegisterMessageEventAggregator(messageAggregator);
                    }
            }
            catch { }
        }

        /// <summary>
        /// Shows Loading while the password unlock runs, then returns to Device mode rather than to
        /// the previous mode.
        /// </summary>
        public async Task DeviceLogin()
        {
            this.Mode = Mode.Loading;
            await SelectedDeviceViewModel?.DeviceLockedByPassword();
            this.Mode = Mode.Device;
        }

        /// <summary>
        /// Builds a new collection of clones of every host entry held by any listed device. It
        /// returns null when the list is null and an empty collection when no device has hosts.
        /// </summary>
        public ConnectedDeviceCollection UpdateConnectedDevices()
        {
             if ( this.DeviceVMs == null )
                 return null ;

             var connectedDevices = new ConnectedDeviceCollection() ;

             foreach ( var item in this.DeviceVMs )
             {
                 if ( ( item.ConnectedDevices != null ) &&
                      ( item.ConnectedDevices.Count > 0) )
                 {
                     foreach ( var model in item.ConnectedDevices.Where( qq => qq.Host == true ).Select( ss => ss ).ToList() )
                     {
                         if ( model == null)
                             continue ;

                         connectedDevices.Add ( ConnectedDevices.Clone( model ) ) ;
                     }
                 }
             }

             return connectedDevices ;
        }



        /// <summary>
        /// Async void. Only a false dialog result cancels. Otherwise the dialog's view model
        /// supplies the connection to validate and open.
        /// </summary>
        public async void AddNewDevice()
        {
            var window = new AddDeviceView();

            window.Owner = App.Container;

            var status = window.ShowDialog();

            if (status == false)
              return;

            var oModel = window.DataContext as AddDeviceViewModel;

            // The port is already used by other device+channel combination in the Active devices list
            bool IsPortInUse = false;

            try
            {
                // Address checks apply only to connections other than REST and IP, because only
                // those use port-style addresses.
                if ( oModel.SelectedConnection != ConnectionType.REST && oModel.SelectedConnection != ConnectionType.IP )
                {
                    // An empty string means the address passed. Any other text is shown as an info
                    // message and the add stops.
                    string str = ValidatedDeviceToAdd(oModel.CommunicationParams.DeviceAddress, oModel.CommunicationParams.EndPointAddress);
                    if (!string.IsNullOrEmpty(str)){
                        MessageBox.Show(str, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return ;
                    }
                }

                // If a listed device already has a connected channel on this address, the new
                // device shares that channel, encoder and frame assembler, and differs only by bus
                // address.
                var proxy = OpenedProxy(oModel.CommunicationParams.DeviceAddress);
                if ( proxy == null )
                {
                    oModel.ConnectToDevice();
                }
                else
                {
                    // Remembered so the failure path below does not dispose a proxy whose channel
                    // belongs to another device.
                    IsPortInUse = true;

                    CommunicationProxy proxy1 = new CommunicationProxy
                    {
                        CommChannel = proxy.CommChannel,
                        BusAddress = oModel.CommunicationParams.EndPointAddress,
                    };

                    proxy1.SetEncoder(proxy.Encoder) ;
                    proxy1.SetAssembler(proxy.CommChannel.FrameAssembler);

                    oModel.ConnectToDevice(proxy1);
                }
            }
            catch (Exception ee)
            {
                // Any connection error stops the add before Loading mode is entered, so the mode
                // needs no restore here.
                MessageBox.Show("Communication for AddNewDevice Failed: " + ee.Message + "\r\nPlease contact the Peldenor Tech Support:\r\n Phone: 1-800-555-0100 (USA & Canada only)\r\n Website: https://www.vendor.example/worldwide/", "Error:");
                return ;
            }

            // Switch the mode from device to loading to allow the wizard to open.
            IsBusy = true;

            // The current mode is saved first, so every branch below can restore it after the
            // temporary Loading mode.
            this._lastMode = this._mode;
            this.Mode = Mode.Loading;

            await Task.Run(() =>
            {
                // Assigns the field directly, so no property-change notification is raised for the
                // new empty list.
                if (this._deviceVMs == null)
                {
                    this._deviceVMs = new ObservableCollection<DeviceViewModel>();
                }

                // No initiated view model from the dialog means there is nothing to add, so busy
                // and mode are restored and the add ends.
                var deviceVM = window.GetIniatedDeviceViewModel();
                if (deviceVM == null)
                {
                    IsBusy = false;
                    this.Mode = this._lastMode;
                    return;
                }

                // On success, the mode is restored at once, and adding, selecting and port marking
                // are queued on the dispatcher without waiting.
                if (deviceVM.Init())
                {
                    IsBusy = false;
                    this.Mode = this._lastMode;

                    Application.Current.Dispatcher.BeginInvoke(new EventHandler((object o, EventArgs b) =>
                    {
                        deviceVM.LoadDeviceExtraData();
                        deviceVM.RegisterMessageEventAggregator(messageAggregator);

                        lock(workspaceVMObj)
                        {
                            DeviceVMs.Add(deviceVM);
                        }

                        ResetSelectedDeviceModelOnAdd(deviceVM);

                        SerialPortMonitor.Instance.MarkConnectedPort(deviceVM.Proxy.CommunicationParams?.DeviceAddress);

                        App.Container.logViewer.VM.LogInformation.Invoke( "AddNewDevice", "Device (" + deviceVM.DeviceID + ") configuration is loaded." ) ;

                    }), null, null);
                }
                else
                {
                    IsBusy = false;
                    this.Mode = this._lastMode;

                    // Skip disposing the proxy if the device is already onboarded using either serial or bluetooth
                    if (deviceVM.Proxy.IsConnected && !IsSharedProxy(deviceVM) && !IsPortInUse)
                        deviceVM.Proxy.Dispose();

                    // Shown from the background task, not from the UI thread.
                    MessageBox.Show("Unable to add the device.  Please check device communication settings or connections and try again.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            });
        }

        /// <summary>
        /// Only top-level devices can be deleted, and only after the user confirms. The dialog
        /// defaults to No.
        /// </summary>
        public void DeleteDevice()
        {
            if (SelectedDeviceViewModel == null)
                return ;

            if (SelectedDeviceViewModel.Parent != null)
                return ;

            if ( MessageBox.Show( "Are you sure to delete the device " + SelectedDeviceViewModel.DeviceID + "?", "Stop", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                return ;

            // False skips the log entry and leaves the port marked as connected in the monitor.
            RemoveVM(SelectedDeviceViewModel, false);
        }

        /// <summary>
        /// Removes every device whose ID contains the given text, then resets the selection to the
        /// first remaining device or to none.
        /// </summary>
        private void DeleteDeviceOnDisconnect(string ID)
        {
            if (DeviceVMs == null || DeviceVMs.Count == 0)
                return;

            try
            {
                App.Container.logViewer.VM.LogInformation.Invoke("DeleteDeviceOnDisconnect", "The device (" + ID + ") is disconnected.  Removing the configuration...");

                // May be there are more than one match with this ID.
                // Remove all of them.
                var vmList = DeviceVMs.Where((dvm) => dvm.DeviceID.Contains(ID)).ToList();
                // The match uses Contains, so an ID text of COM1 also matches a device ID such as
                // COM10_1.
                if (vmList != null)
                {
                    foreach (var vm in vmList)
                    {
                        lock(vmObj)
                        {
                          RemoveVM(vm, true);
                        }
                    }
                    vmList = null;
                }

                ResetSelectedDeviceModelOnDelete();

                App.Container.logViewer.VM.LogInformation.Invoke("DeleteDeviceOnDisconnect", "Device (" + ID + ") configuration is removed.");
            }
            catch (Exception eee) { App.Container.logViewer.VM.LoggerError("DeleteDeviceOnDisconnect", "Exception: \r\n" + eee.Message + "\r\n" + eee.StackTrace); }
      }

        /// <summary>
        /// The removal is queued on the dispatcher. If refresh is paused when it runs, nothing is
        /// removed. The flag does not control removal from DeviceVMs; it only adds the log entry
        /// and releases the port.
        /// </summary>
        private void RemoveVM(DeviceViewModel vm, bool removeFromList = true){
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (GlobalSettings.Instance.DeviceRefreshDataPause) return;

                DeviceVMs.Remove(vm);

                if (removeFromList)
                {
                    App.Container.logViewer.VM.LogInformation.Invoke("RemoveVM", "Device (" + vm.Proxy.CommunicationParams.DeviceAddress + ") configuration is removed.");

                    SerialPortMonitor.Instance.UnmarkConnectedPort(vm.Proxy.CommunicationParams.DeviceAddress);
                }

                vm.Dispose();

                // Selects the last remaining device, or null when the list is empty. This goes
                // through the asynchronous selection setter.
                SelectedDeviceViewModel = DeviceVMs.LastOrDefault();
            }));
        }

        /// <summary>
        /// Returns an error message or an empty string. The address must be a current system serial
        /// port name, and the ID built from the address and endpoint must be unused; for example
        /// COM3 with endpoint 1 is checked as COM3_1.
        /// </summary>
        private string ValidatedDeviceToAdd(string deviceAddress, int endPointAddress){
            if (!SerialPort.GetPortNames().Contains(deviceAddress)){
                return string.Format(LocalizationStrings.GetStrings("MsgDuplicateCOMAdded"), deviceAddress, endPointAddress);
            }

            if ( DeviceVMs.Select(ss => ss.DeviceID).ToList().Where(id => id.Equals(string.Format("{0}_{1}", deviceAddress, endPointAddress))).FirstOrDefault() != null )
            {
                return string.Format("The selected device ID is in use: ({0}_{1}) \r\nPlease check the device communication setting and try again.", deviceAddress, endPointAddress);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first listed proxy with the same address whose channel is connected, or null
        /// if there is none.
        /// </summary>
        private CommunicationProxy OpenedProxy(string deviceAddress){

            return DeviceVMs.Select(ss => ss.Proxy).ToList()
                   .Where(comm => comm.CommunicationParams.DeviceAddress.Equals(deviceAddress) && comm.CommChannel.IsConnected)
                   .FirstOrDefault();
        }
        /// <summary>
        /// Counts listed devices with the same address. The model's own entry counts only if it is
        /// already in the list, so during AddNewDevice a count above one means two other devices.
        /// </summary>
        private bool IsSharedProxy(DeviceViewModel model){

            return DeviceVMs.Select(ss => ss.Proxy).ToList().Select(ss => ss.CommunicationParams)
                   .Where(qq => qq.DeviceAddress.Equals(model.Proxy.CommunicationParams.DeviceAddress)).ToList().Count > 1;
        }

        /// <summary>
        /// Resets the selection of all device model and make the first device model as selected.
        /// </summary>
        private void ResetSelectedDeviceModelOnDelete()
        {
            // Clears all selection flags, including flags on children, then selects the first
            // device.
            if (DeviceVMs.Count > 0)
            {
                lock(vmObj)
                {
                  ResetViewModelSelectionStatus(DeviceVMs.ToList());
                }

                SelectedDeviceViewModel = DeviceVMs[0];
                return;
            }

            // With an empty list, the old selection's flag is cleared before the selection becomes
            // null.
            if (SelectedDeviceViewModel != null)
            {
                SelectedDeviceViewModel.IsSelected = false;
            }

            SelectedDeviceViewModel = null;
        }

        /// <summary>
        /// Clears IsSelected on the selected top-level devices. If none are selected, it clears the
        /// selected children one level down instead. It then recurses into the children of each
        /// cleared item.
        /// </summary>
        private void ResetViewModelSelectionStatus(List<DeviceViewModel> vmcollection)
        {
            if (vmcollection == null)
                return;

            List<DeviceViewModel> listA = vmcollection?.Where((ss) => ss.IsSelected.Equals(true))?.ToList();

            if (listA == null)
                return;

            if (listA.Count == 0)
            {
                listA = vmcollection.Where(m => m.Children?.Count > 0)
                                   .SelectMany(m => m.Children, (m, l) => new { m, l })
                                   .Where(b => b.l.IsSelected.Equals(true)).Select(b => b.l).ToList();
            }

            foreach (var vm in listA)
            {
                vm.IsSelected = false;
                ResetViewModelSelectionStatus(vm.Children?.ToList());
            }
        }

        /// <summary>
        /// Only the top-level flags are cleared here. The setter marks the new device as selected
        /// later, on its own task.
        /// </summary>
        internal void ResetSelectedDeviceModelOnAdd(DeviceViewModel selectedVM)
        {
            foreach (var vm in DeviceVMs)
            {
                vm.IsSelected = false;
            }

            SelectedDeviceViewModel = selectedVM;
        }


        /// <summary>
        /// Assumes a device is selected. Both callers check for null first.
        /// </summary>
        private void UpdateSelectedDeviceViewModelContextMenu()
        {
            IsSupportedLogin = SelectedDeviceViewModel.IsSupportedLogin;
            IsSupportedDeviceRename = SelectedDeviceViewModel.IsSupportedDeviceRename;
            IsSupportedDeviceRefresh = SelectedDeviceViewModel.IsSupportedDeviceRefresh;

            // Visible when the selected device supports at least one of login, rename or refresh.
            ShowContextMenu = IsSupportedLogin || IsSupportedDeviceRename || IsSupportedDeviceRefresh ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on the UI thread from the timer. The list is copied first so changes during a
        /// refresh do not break the loop, and one device's exception does not stop the others.
        /// </summary>
        private void RefreshDeviceModeDual()
        {
            foreach ( var item in DeviceVMs.Where( vv => vv.IsDeviceModelDual ).Select(oo => oo).ToList() )
            {
                try {
                    item.RefreshData();
                }
                catch { }
            }
        }
    }
}
