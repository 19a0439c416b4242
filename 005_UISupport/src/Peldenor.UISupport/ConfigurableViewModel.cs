namespace Peldenor.UISupport
{
    /// <summary>
    /// One configuration screen (tab) of a device; the Device Manager shows the selected one.
    /// </summary>
    public class ConfigurableViewModel : ViewModel
    {
        private bool _isEnabled = true;
        private string _name;
        private string _type;

        public ConfigurableViewModel(DeviceViewModel dvm)
        {
            DeviceVM = dvm;
        }

        public DeviceViewModel DeviceVM { get; set; }

        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public virtual string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public virtual string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value); }
        }

        public int Precision { get; set; }

        /// <summary>
        /// Re-reads the properties whose shape depends on settings (units, options); true when done.
        /// </summary>
        public virtual bool RefreshDynamicProperties()
        {
            Refresh();
            return true;
        }
    }

    /// <summary>
    /// The status panel of a device, refreshed with the device data.
    /// </summary>
    public class StatusViewModel : ViewModel
    {
        public StatusViewModel(DeviceViewModel dvm)
        {
            DeviceVM = dvm;
        }

        public DeviceViewModel DeviceVM { get; set; }
    }
}
