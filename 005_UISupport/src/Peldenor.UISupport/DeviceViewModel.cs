using Peldenor.Logger;
using Peldenor.Sensor;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Peldenor.UISupport
{
    /// <summary>
    /// Base of the device plug-ins of the Device Manager: one connected device, its attributes, configuration screens,
    /// status panel and live data. The Device Manager creates a derived class by reflection with (DeviceSettings, IUILogger)
    /// or, for a port already open, (CommunicationProxy, ProtocolType, IUILogger), then calls IsMe() and Init().
    /// </summary>
    public class DeviceViewModel : ViewModel
    {
        protected string _deviceID;
        private readonly bool _ownsProxy;
        private string _model;
        private string _modelName;
        private string _imageSource;
        private bool _isConnected;
        private bool _isSelected;
        private bool _isDeviceLocked;
        private ViewModel _status;
        private ConfigurableViewModel _selectedConfigurationViewModel;
        private ObservableCollection<ConfigurableViewModel> _deviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();
        private ObservableCollection<DeviceViewModel> _children = new ObservableCollection<DeviceViewModel>();

        /// <summary>
        /// Opens the connection described by the settings (CreateCommunicationProxy).
        /// </summary>
        public DeviceViewModel(DeviceSettings ds)
        {
            _ownsProxy = true;
            CreateCommunicationProxy(ds);
        }

        /// <summary>
        /// Uses a connection that is already open (a device sharing a bus with another one).
        /// </summary>
        public DeviceViewModel(CommunicationProxy proxy)
        {
            Proxy = proxy;
        }

        /// <summary>
        /// A device reached through a parent device; it talks through the parent's connection.
        /// </summary>
        public DeviceViewModel(DeviceViewModel parent)
        {
            Parent = parent;
            Proxy = parent?.Proxy;
            UILogger = parent?.UILogger;
        }

        #region Identity

        public CommunicationProxy Proxy { get; set; }

        public IUILogger UILogger { get; set; }

        public string DeviceID
        {
            get { return _deviceID; }
            set { SetProperty(ref _deviceID, value); }
        }

        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// The name shown in the device tree (the model unless the device was renamed).
        /// </summary>
        public string ModelName
        {
            get { return string.IsNullOrEmpty(_modelName) ? _model : _modelName; }
            set { SetProperty(ref _modelName, value); }
        }

        public string ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }

        public string HelpURL { get; set; }

        public Version DeviceVersion { get; set; }

        public DeviceViewModel Parent { get; set; }

        public ObservableCollection<DeviceViewModel> Children
        {
            get { return _children; }
            set { SetProperty(ref _children, value); }
        }

        #endregion

        #region State and capabilities

        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public bool IsDeviceLocked
        {
            get { return _isDeviceLocked; }
            set { SetProperty(ref _isDeviceLocked, value); }
        }

        public bool IsSupportedLogin { get; set; }

        public bool IsSupportedDeviceRename { get; set; }

        public bool IsSupportedDeviceRefresh { get; set; }

        /// <summary>
        /// Refreshed by the workspace timer even when not selected.
        /// </summary>
        public bool IsDeviceModelDual { get; set; }

        public bool SupportLiveData { get; set; }

        public bool SupportDataExtract { get; set; }

        public bool SupportFactoryReset { get; set; }

        /// <summary>
        /// True when the configuration was loaded after a password login.
        /// </summary>
        public bool IsLoadOnLogin { get; set; }

        public ProgressStatus ProgressStatus { get; set; } = new ProgressStatus();

        #endregion

        #region Screens, attributes and data

        /// <summary>
        /// The status panel (a StatusViewModel or any ViewModel refreshed with the data).
        /// </summary>
        public ViewModel Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public ObservableCollection<ConfigurableViewModel> DeviceConfigurableViewModels
        {
            get { return _deviceConfigurableViewModels; }
            set { SetProperty(ref _deviceConfigurableViewModels, value); }
        }

        public ConfigurableViewModel SelectedConfigurationViewModel
        {
            get { return _selectedConfigurationViewModel; }
            set { SetProperty(ref _selectedConfigurationViewModel, value); }
        }

        public ObservableCollection<DeviceAttributeItemViewModel> DeviceAttributes { get; set; } = new ObservableCollection<DeviceAttributeItemViewModel>();

        public int NumSensors { get; set; }

        public int NumOutputs { get; set; }

        public ushort Unit { get; set; }

        public ObservableCollection<ChannelData> DeviceInputData { get; set; } = new ObservableCollection<ChannelData>();

        public ObservableCollection<ChannelData> DeviceOutputData { get; set; } = new ObservableCollection<ChannelData>();

        /// <summary>
        /// Live values recorded while RecordingLive is on.
        /// </summary>
        public DeviceLiveDataCollection DeviceLiveDataCollection { get; set; } = new DeviceLiveDataCollection();

        public bool RecordingLive { get; set; }

        /// <summary>
        /// Data extracted from the device log, one collection per channel.
        /// </summary>
        public ObservableCollection<DataCollection> DeviceHistoricData { get; set; } = new ObservableCollection<DataCollection>();

        /// <summary>
        /// The extracted data kept for a later save (null until an extraction ran).
        /// </summary>
        public ObservableCollection<DataCollection> BackupDataDB { get; set; }

        /// <summary>
        /// The mesh network devices known to the workspace.
        /// </summary>
        public ConnectedDeviceCollection ConnectedDevices { get; set; }

        public void AddAttributes(string name, string value)
        {
            var item = DeviceAttributes.FirstOrDefault(qq => qq.Name == name);
            if (item == null)
                DeviceAttributes.Add(new DeviceAttributeItemViewModel { Name = name, Value = value });
            else
                item.Value = value;
        }

        /// <summary>
        /// Adds the "User Manual" attribute (the help link of the device); an empty text shows HelpURL.
        /// </summary>
        public void SetUserManualAttribute(string text)
        {
            AddAttributes("User Manual", string.IsNullOrEmpty(text) ? HelpURL : text);
        }

        /// <summary>
        /// Records a set of live values (called by RefreshData while RecordingLive).
        /// </summary>
        public void HandleChannelDataReceived(System.Collections.Generic.IEnumerable<ChannelData> data)
        {
            if (data == null)
                return;
            DeviceLiveDataCollection.AddChannelData(data.ToList(), DateTime.Now);
        }

        #endregion

        #region Overridables

        public virtual bool CreateCommunicationProxy(DeviceSettings ds)
        {
            Proxy = new CommunicationProxy(ds.CommParams);
            return Proxy.IsConnected;
        }

        /// <summary>
        /// True while the device answers at this connection.
        /// </summary>
        public virtual bool IsMe()
        {
            return Proxy != null && Proxy.IsConnected;
        }

        /// <summary>
        /// Reads the device and builds its screens; false when the device does not answer.
        /// </summary>
        public virtual bool Init()
        {
            IsConnected = IsMe();
            return IsConnected;
        }

        /// <summary>
        /// Reads the live values (called by the workspace timer for the selected device).
        /// </summary>
        public virtual void RefreshData()
        {
            RefreshStatus();
            if (RecordingLive)
                HandleChannelDataReceived(DeviceInputData);
        }

        public virtual void RefreshStatus()
        {
            Status?.Refresh();
        }

        /// <summary>
        /// Reads the whole device again.
        /// </summary>
        public virtual bool RefreshDevice()
        {
            DeviceAttributes.Clear();
            return Init();
        }

        /// <summary>
        /// Shows the configuration screen of that name.
        /// </summary>
        public virtual void SwitchViewModel(string viewModelName)
        {
            SelectedConfigurationViewModel = DeviceConfigurableViewModels?.FirstOrDefault(qq => qq.Name == viewModelName)
                                             ?? DeviceConfigurableViewModels?.FirstOrDefault();
        }

        /// <summary>
        /// Shows the first configuration screen.
        /// </summary>
        public virtual void SwitchViewModel()
        {
            SelectedConfigurationViewModel = DeviceConfigurableViewModels?.FirstOrDefault();
        }

        /// <summary>
        /// Applies what this device allows in the system settings (unit options) when it is selected.
        /// </summary>
        public virtual void GlobalSettingOption()
        {
            GlobalSettings.Instance.DisplayUnitOptions = true;
        }

        /// <summary>
        /// Asks for the device password when the device is locked; true when the device is open.
        /// </summary>
        public virtual Task<bool> DeviceLockedByPassword()
        {
            return Task.FromResult(!IsDeviceLocked);
        }

        /// <summary>
        /// Restores the device to its factory settings; false when the device cannot.
        /// </summary>
        public virtual Task<bool> FactoryReset()
        {
            UILogger?.LogInformation("FactoryReset", "The device (" + DeviceID + ") has no factory reset.");
            return Task.FromResult(false);
        }

        /// <summary>
        /// Forgets the recorded and extracted data.
        /// </summary>
        public virtual void ClearCache()
        {
            DeviceLiveDataCollection?.Clear();
            DeviceHistoricData?.Clear();
        }

        /// <summary>
        /// Called when another device is selected.
        /// </summary>
        public virtual void HandleDeselectEvent()
        {
            IsSelected = false;
            RecordingLive = false;
        }

        /// <summary>
        /// The view model of the extraction options; null when the device has no data log.
        /// </summary>
        public virtual DataExtractViewModel GetDeviceDataExtractViewMode(Action<DataExtractionSetting> dataExtract)
        {
            return SupportDataExtract ? DataExtractViewModel.Instance : null;
        }

        /// <summary>
        /// Reads the device log into DeviceHistoricData.
        /// </summary>
        public virtual void ExtractData(DataExtractionSetting setting, CancellationToken token)
        {
            UILogger?.LogInformation("ExtractData", "The device (" + DeviceID + ") has no data log.");
        }

        /// <summary>
        /// Opens the first-use wizard of the device; true when one was shown.
        /// </summary>
        public virtual Task<bool> PopOnboardingWizard(bool popup = false)
        {
            return Task.FromResult(false);
        }

        public virtual Task LoadDeviceExtraDataAsync()
        {
            return Task.Run(() => LoadDeviceExtraData());
        }

        /// <summary>
        /// Reads what the device keeps beside its configuration (names, logs); true when done.
        /// </summary>
        public virtual bool LoadDeviceExtraData()
        {
            return IsConnected;
        }

        /// <summary>
        /// Subscribes to the mesh network updates the workspace publishes.
        /// </summary>
        public virtual void RegisterMessageEventAggregator(MessageEventAggregator<ConnectedDeviceCollection> aggregator)
        {
            aggregator?.Subscribe(devices => ConnectedDevices = devices);
        }

        public virtual string ReadDeviceName()
        {
            return ModelName;
        }

        /// <summary>
        /// Renames the device (the workspace then shows the new ModelName).
        /// </summary>
        public virtual void UpdateDeviceName(string name)
        {
            ModelName = name;
        }

        public virtual void UpdateDeviceTime(DateTime time)
        {
            UILogger?.LogInformation("UpdateDeviceTime", "The device (" + DeviceID + ") has no clock.");
        }

        public override void Dispose()
        {
            RecordingLive = false;
            foreach (var child in Children.ToList())
                child.Dispose();
            // A connection opened by this view model is closed with it; a shared or parent connection stays open.
            if (_ownsProxy)
                Proxy?.Dispose();
            base.Dispose();
        }

        #endregion
    }
}
