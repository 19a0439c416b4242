namespace Peldenor.UISupport
{
    /// <summary>
    /// One configuration screen (tab) of a device; the Device Manager shows the selected one.
    /// </summary>
    public class ConfigurableViewModel : ViewModel
    {
        protected bool _isEnabled = true;
        private bool _hasControl;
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

        public System.Guid? UniqueId { get; set; }

        /// <summary>
        /// Whether the screen's control buttons (alarm, output control) can be used.
        /// </summary>
        public bool HasControl
        {
            get { return _hasControl; }
            set { SetProperty(ref _hasControl, value); }
        }

        /// <summary>
        /// Whether the screen configures a sensor (an input).
        /// </summary>
        public virtual bool HasSensor
        {
            get { return Category == IOCategory.Input; }
        }

        /// <summary>
        /// Whether the screen configures an input or an output of the device.
        /// </summary>
        public virtual IOCategory Category
        {
            get { return IOCategory.None; }
        }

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
    /// Input or output.
    /// </summary>
    public enum IOCategory
    {
        None,
        Input,
        Output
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
