using System;
using System.IO;
using System.Reflection;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// Creates the driver of a device from its registered descripter (Family and Model).
    /// </summary>
    public static class DeviceFactory
    {
        public static Device CreateDevice(DeviceSettings settings)
        {
            return Create(settings, null);
        }

        /// <summary>
        /// A device that shares the connection of one already connected (same address, other end point).
        /// </summary>
        public static Device CreateDeviceFromExisted(IDevice existed, DeviceSettings settings)
        {
            return Create(settings, existed.Proxy);
        }

        private static Device Create(DeviceSettings settings, CommunicationProxy proxy)
        {
            var desc = DeviceRegistrationHelper.Instance.Find(settings.Family, settings.Model);
            if (desc == null)
            {
                throw new Exception(string.Format("Device family {0} model {1} is not supported.", settings.Family, settings.Model));
            }
            var path = Path.Combine(EnvUtil.GetCurrentExePath(), desc.AssemblyName + ".dll");
            var assembly = File.Exists(path) ? Assembly.LoadFrom(path) : Assembly.Load(desc.AssemblyName);
            var type = assembly.GetType(desc.Type, true);
            try
            {
                return (Device)Activator.CreateInstance(type, settings, proxy, desc);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }
    }
}
