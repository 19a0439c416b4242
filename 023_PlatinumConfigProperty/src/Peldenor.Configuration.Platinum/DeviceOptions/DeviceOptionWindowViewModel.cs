/*
 * Backs the device options window with a DeviceOptions object built from the device, and closes
 * the window through the callback passed in by its creator when OK runs.
 */
using Peldenor.UISupport;
using System;

namespace Peldenor.Configuration.Platinum
{
    public class DeviceOptionWindowViewModel : ConfigurableViewModel
    {
        private DeviceOptions _deviceOptions;

        public DeviceOptions DeviceOptions
        {
            get => _deviceOptions;
            set => SetProperty(ref _deviceOptions, value);
        }

        private Action CloseIt;

        public DeviceOptionWindowViewModel(DeviceViewModel dvm, Action closeCallback) : base(dvm)
        {
            CloseIt = closeCallback;
            this.DeviceOptions = new DeviceOptions(dvm);
        }

        public void OK()
        {
            CloseIt.Invoke();
        }

    }
}
