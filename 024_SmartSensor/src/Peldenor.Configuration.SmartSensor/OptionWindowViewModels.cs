using Peldenor.UISupport;
using System;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// The view model of InterfaceDeviceWindow: the device and the action that closes the window.
    /// </summary>
    public class InterfaceDeviceWindowModel : ConfigurableViewModel
    {
        public InterfaceDeviceWindowModel(DeviceViewModel vm, Action closeCallback) : base(vm)
        {
            CloseIt = closeCallback;
        }

        public void Close()
        {
            CloseIt();
        }

        Action CloseIt;
    }

    /// <summary>
    /// The view model of DataLoggingOptionsWindowView: the device and the action that closes the window.
    /// </summary>
    public class DataLoggingOptionsWindowViewModel : ConfigurableViewModel
    {
        public DataLoggingOptionsWindowViewModel(DeviceViewModel vm, Action closeCallback) : base(vm)
        {
            CloseIt = closeCallback;
        }

        public void Close()
        {
            CloseIt();
        }

        Action CloseIt;
    }
}
