/*
 * Builds one process-wide catalogue of device descripters by scanning every DLL beside the exe for
 * concrete DeviceMetaProvider subclasses and reading each one's static Instance. Each descripter
 * and its owning provider are stored in two case-insensitive dictionaries under the same
 * "Family.Model" key, which Find, GetDefaultCommunication and the register edits look up. Custom
 * devices are added to or removed from the provider whose descripters have the family "generic".
 * Each change is saved through that provider and mirrored in both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// A flat copy of a descripter's listing fields, built fresh by GetSupportedDevices.
    /// </summary>
    public class SupportedDevice
    {
        public string Family { get; set; }

        public string Model { get; set; }

        public string Protocol { get; set; }

        public string CommType { get; set; }

        public bool Customizable { get; set; }
    }

    /// <summary>
    /// Built by GetDefaultCommunication from the provider's interfaces and the descripter's
    /// CommType.
    /// </summary>
    public class SensorCommunication
    {
        public string Family { get; set; }

        public string Model { get; set; }

        public string CommType { get; set; }

        /// <summary>
        /// Default parameters per connection type (TCP, RS232, RS485, USB ...).
        /// </summary>
        public Dictionary<string, CommParams> Interfaces { get; set; }
    }

    /// <summary>
    /// The registry of device descripters, read from the DeviceMetaProviders of the driver assemblies beside the exe.
    /// </summary>
    public class DeviceRegistrationHelper
    {
        private const string CustomFamily = "generic";
        /// <summary>
        /// Created lazily under _lock by Instance. The constructor scans the disk, so the first
        /// access pays for loading every DLL.
        /// </summary>
        private static DeviceRegistrationHelper _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Holds the provider that owns each descripter. Add and UnRegisterNewDevice keep its keys
        /// in step with DeviceDescripters.
        /// </summary>
        private readonly Dictionary<string, DeviceMetaProvider> _providers = new Dictionary<string, DeviceMetaProvider>(System.StringComparer.OrdinalIgnoreCase);

        public static DeviceRegistrationHelper Instance
        {
            get
            {
                lock (_lock)
                {
                    // Creating the instance inside the lock means concurrent first callers share
                    // one instance and the directory is scanned only once.
                    return _instance ?? (_instance = new DeviceRegistrationHelper());
                }
            }
        }

        /// <summary>
        /// Descripters by "Family.Model".
        /// </summary>
        public Dictionary<string, DeviceDescripter> DeviceDescripters { get; } = new Dictionary<string, DeviceDescripter>(System.StringComparer.OrdinalIgnoreCase);

        private DeviceRegistrationHelper()
        {
            foreach (var file in Directory.GetFiles(EnvUtil.GetCurrentExePath(), "*.dll"))
            {
                try
                {
                    // Any exception from loading a file or reading its types goes to the catch
                    // below, which skips the whole file and its providers.
                    foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(DeviceMetaProvider))))
                    {
                        // A provider type without a public static Instance property yields null
                        // and is skipped by the check below.
                        var instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                        var provider = instance?.GetValue(null) as DeviceMetaProvider;
                        if (provider?.DeviceDescripters == null)
                        {
                            continue;
                        }
                        foreach (var desc in provider.DeviceDescripters)
                        {
                            // A later descripter with the same family and model replaces an
                            // earlier one, because Add overwrites by key.
                            Add(provider, desc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged only at debug level, so a DLL that cannot be read leaves
                    // its devices out of the registry without an error being raised.
                    PeldenorLogger.Instance.Debug(string.Format("{0}: {1}", Path.GetFileName(file), ex.Message));
                }
            }
        }

        private static string Key(string family, string model)
        {
            // For example, family "generic" and model "X1" give "generic.X1". Both dictionaries
            // compare these keys ignoring case.
            return string.Format("{0}.{1}", family, model);
        }

        private void Add(DeviceMetaProvider provider, DeviceDescripter desc)
        {
            // The indexer is used instead of Add, so a duplicate key replaces the old entry
            // instead of throwing.
            DeviceDescripters[Key(desc.Family, desc.Model)] = desc;
            _providers[Key(desc.Family, desc.Model)] = provider;
        }

        public DeviceDescripter Find(string family, string model)
        {
            DeviceDescripter desc;
            // For an unknown pair TryGetValue leaves desc null, so Find returns null;
            // DeviceFactory turns that into an exception.
            DeviceDescripters.TryGetValue(Key(family, model), out desc);
            return desc;
        }

        public IList<SupportedDevice> GetSupportedDevices()
        {
            // New objects are made on each call, so changes to them do not reach the registry.
            return DeviceDescripters.Values.Select(d => new SupportedDevice
            {
                Family = d.Family,
                Model = d.Model,
                Protocol = d.Protocol,
                CommType = d.CommType,
                Customizable = d.Customizable
            }).ToList();
        }

        public SensorCommunication GetDefaultCommunication(string family, string model)
        {
            DeviceMetaProvider provider;
            // Add stores the provider and the descripter under the same key, so once the provider
            // is found, the indexer on the next line does not throw.
            if (!_providers.TryGetValue(Key(family, model), out provider))
            {
                return null;
            }
            var desc = DeviceDescripters[Key(family, model)];
            // Interface keys become enum names such as "TCP", which match the
            // ConnectionType.TCP.ToString() lookups below.
            var interfaces = provider.GetSupportedInterfaces().ToDictionary(o => o.Key.ToString(), o => o.Value);
            int port;
            // The port is overridden only when DefaultTCPPort parses as an int. For example, "502"
            // sets Port to 502; a null or non-numeric value keeps the provider's port.
            if (interfaces.ContainsKey(ConnectionType.TCP.ToString()) && int.TryParse(desc.DefaultTCPPort, out port))
            {
                ((TCPCommParams)interfaces[ConnectionType.TCP.ToString()]).Port = port;
            }
            return new SensorCommunication { Family = family, Model = model, CommType = desc.CommType, Interfaces = interfaces };
        }

        private DeviceMetaProvider CustomProvider
        {
            get
            {
                // This matches the first provider whose descripter family is exactly "generic",
                // compared case-sensitively. When there is none, the default pair gives a null
                // Value.
                var provider = _providers.FirstOrDefault(o => DeviceDescripters[o.Key].Family == CustomFamily).Value;
                // The default file name is set only when the provider has none, so later saves
                // have a target.
                if (provider != null && string.IsNullOrEmpty(provider.RegisterFileName))
                {
                    provider.RegisterFileName = "generic.json";
                }
                return provider;
            }
        }

        /// <summary>
        /// Registers a user-defined device on the generic Modbus or ASCII driver; it is saved with the generic descripters.
        /// </summary>
        public bool RegisterNewDevice(bool modbus, DeviceDescripter device)
        {
            var provider = CustomProvider;
            if (provider == null || device == null || string.IsNullOrEmpty(device.Model))
            {
                return false;
            }
            // The template is chosen by the Type suffix. With modbus true, the first type ending
            // in "ModbusDevice" is used; with false, the first type not ending in it.
            var template = provider.DeviceDescripters.FirstOrDefault(o => o.Type != null && (o.Type.EndsWith("ModbusDevice") == modbus));
            if (template == null)
            {
                return false;
            }
            // Family, driver type and assembly always come from the template. The OPC fields and
            // CommType are taken from it only where the caller left them null.
            device.Family = CustomFamily;
            device.Type = template.Type;
            device.AssemblyName = template.AssemblyName;
            device.OPCNodeType = device.OPCNodeType ?? template.OPCNodeType;
            device.OPCAssemblyName = device.OPCAssemblyName ?? template.OPCAssemblyName;
            device.CommType = device.CommType ?? template.CommType;
            device.Customizable = true;
            if (device.RegisterDescripters == null)
            {
                device.RegisterDescripters = new List<RegisterDescripter>();
            }
            if (device.DescriptiveAttr == null)
            {
                device.DescriptiveAttr = new Dictionary<string, string>();
            }
            // Dropping any earlier entry with the same model, compared case-sensitively, makes
            // re-registering replace the device instead of duplicating it.
            provider.DeviceDescripters.RemoveAll(o => o.Model == device.Model);
            provider.AddDeviceRegisters(device);
            provider.SaveDeviceRegisters();
            // The registry is updated only after the provider has added and saved the device.
            Add(provider, device);
            return true;
        }

        public bool UnRegisterNewDevice(DeviceDescripter device)
        {
            var provider = CustomProvider;
            // The device is always looked up under the "generic" family, whatever device.Family
            // holds.
            var desc = device == null ? null : Find(CustomFamily, device.Model);
            // Only Customizable entries pass, so the generic templates themselves cannot be
            // removed.
            if (provider == null || desc == null || !desc.Customizable)
            {
                return false;
            }
            // The provider's list is changed and saved first; then both dictionaries drop the same
            // key.
            provider.DeviceDescripters.Remove(desc);
            provider.SaveDeviceRegisters();
            DeviceDescripters.Remove(Key(desc.Family, desc.Model));
            _providers.Remove(Key(desc.Family, desc.Model));
            return true;
        }

        public bool AddRegisterToDevice(string family, string model, RegisterDescripter register)
        {
            DeviceMetaProvider provider;
            if (register == null || !_providers.TryGetValue(Key(family, model), out provider))
            {
                return false;
            }
            // The change is saved right after the update. The method returns true whenever a
            // provider exists for the key.
            provider.UpdateRegister(model, register);
            provider.SaveDeviceRegisters();
            return true;
        }

        public bool RemoveRegisterFromDevice(string family, string model, string name)
        {
            DeviceMetaProvider provider;
            // An unknown device, a null register list or no register with exactly that name all
            // give null, so the method returns false.
            var reg = Find(family, model)?.RegisterDescripters?.FirstOrDefault(o => o.Name == name);
            if (reg == null || !_providers.TryGetValue(Key(family, model), out provider))
            {
                return false;
            }
            return provider.RemoveRegister(model, reg);
        }

        public IList<DeviceDescripter> GetCustomDevices()
        {
            // Selects every descripter flagged Customizable, whether it was loaded at start-up or
            // registered at runtime.
            return DeviceDescripters.Values.Where(o => o.Customizable).ToList();
        }
    }
}
