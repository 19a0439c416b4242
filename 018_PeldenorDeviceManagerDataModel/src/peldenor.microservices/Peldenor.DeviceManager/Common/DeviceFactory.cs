/*
 * Creates a device view model by reflection from a given type, passing the settings and null as
 * constructor arguments.
 */
using System;

using Peldenor.UISupport;
using Peldenor.Sensor;

namespace Peldenor.DeviceManager.Common
{
    public class DeviceFactory
    {
        public static DeviceViewModel CreateDevice(Type deviceType, DeviceSettings deviceSettings)
        {
            return Activator.CreateInstance(deviceType, deviceSettings, null) as DeviceViewModel;
        }
    }
    
}
