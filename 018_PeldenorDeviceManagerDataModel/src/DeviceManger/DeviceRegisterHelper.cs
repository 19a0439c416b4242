using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// A device model the Device Manager can open: the exact view model type of a registered plug-in and how to reach it.
    /// </summary>
    public class DeviceViewModelDef : ViewModel
    {
        private bool _autoScan = true;

        public string Model { get; set; }

        /// <summary>
        /// The DeviceViewModel type created for this model, with (DeviceSettings, IUILogger).
        /// </summary>
        public Type ViewModelType { get; set; }

        public Assembly Assembly
        {
            get { return ViewModelType?.Assembly; }
        }

        /// <summary>
        /// The plug-in file in RegisteredDevices.
        /// </summary>
        public string LibraryName { get; set; }

        /// <summary>
        /// Whether new serial ports are probed for this model.
        /// </summary>
        public bool AutoScan
        {
            get { return _autoScan; }
            set { SetProperty(ref _autoScan, value); }
        }

        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// The connections offered for this model with their default parameters; the first is used by the auto-scan.
        /// </summary>
        public Dictionary<ConnectionType, CommParams> CommParams { get; set; }

        public string ImagePath { get; set; }
    }

    /// <summary>
    /// The device plug-ins: each DLL in RegisteredDevices beside the exe holding a DeviceViewModel type. Their auto-scan
    /// choices are kept in RegisteredDevices/devices.json.
    /// </summary>
    public class DeviceRegisterHelper
    {
        public const string LibraryFolderName = "RegisteredDevices";
        private const string libraryFile = "devices.json";
        private const string defaultImage = "/Peldenor.DeviceManager;component/images/device.png";

        private static DeviceRegisterHelper _instance;
        private readonly object _lock = new object();

        static DeviceRegisterHelper()
        {
            // Names of types in the plug-ins (the property grid's [Editor] types, Type.GetType) are resolved in the load
            // context, which does not see what LoadFrom loaded from RegisteredDevices: give it the loaded plug-in.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(qq => qq.GetName().Name == name);
            };
        }

        public static DeviceRegisterHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceRegisterHelper();
                }
                return _instance;
            }
        }

        public ObservableCollection<DeviceViewModelDef> AllDevices { get; } = new ObservableCollection<DeviceViewModelDef>();

        /// <summary>
        /// The models the add-device wizard offers: every registered one, scanned or not.
        /// </summary>
        public ObservableCollection<DeviceViewModelDef> SupportedDevices
        {
            get { return AllDevices; }
        }

        public static string LibraryFolder
        {
            get { return Path.Combine(EnvUtil.GetCurrentExePath(), LibraryFolderName); }
        }

        private static string LibraryFilePath
        {
            get { return Path.Combine(LibraryFolder, libraryFile); }
        }

        /// <summary>
        /// Registers every plug-in found in RegisteredDevices; a file without a device view model is skipped.
        /// </summary>
        public Task PrepareDeviceLibrary()
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(LibraryFolder))
                    return;

                foreach (var file in Directory.GetFiles(LibraryFolder, "*.dll"))
                {
                    try
                    {
                        RegisterNewDevice(file);
                    }
                    catch (Exception ex)
                    {
                        SDKLogger.Instance.Error("PrepareDeviceLibrary " + file + ": " + ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Registers the device models of a plug-in file. Throws InvalidOperationException when it holds no DeviceViewModel
        /// type with a (DeviceSettings, IUILogger) constructor.
        /// </summary>
        public IList<DeviceViewModelDef> RegisterNewDevice(string dllPath)
        {
            var assembly = Assembly.LoadFrom(dllPath);
            var types = FindDeviceViewModelTypes(assembly);
            if (types.Count == 0)
                throw new InvalidOperationException("No device view model in " + Path.GetFileName(dllPath) + ".");

            var saved = LoadLibrarySettings();
            var defs = new List<DeviceViewModelDef>();
            lock (_lock)
            {
                foreach (var type in types)
                {
                    var def = AllDevices.FirstOrDefault(qq => qq.ViewModelType == type);
                    if (def == null)
                    {
                        var model = ModelName(type);
                        var setting = saved.FirstOrDefault(qq => qq.LibraryName == model);
                        def = new DeviceViewModelDef
                        {
                            Model = model,
                            ViewModelType = type,
                            LibraryName = Path.GetFileName(dllPath),
                            AutoScan = setting?.AutoScan ?? true,
                            Protocol = ProtocolType.Modbus_RTU,
                            CommParams = DefaultCommParams(),
                            ImagePath = string.IsNullOrEmpty(setting?.ImagePath) ? defaultImage : setting.ImagePath
                        };
                        AllDevices.Add(def);
                    }
                    defs.Add(def);
                }
            }
            return defs;
        }

        /// <summary>
        /// Saves each model's auto-scan choice.
        /// </summary>
        public void UpdateAllDevicesAutoScan()
        {
            Directory.CreateDirectory(LibraryFolder);
            List<DeviceLibrary> list;
            lock (_lock)
            {
                list = AllDevices.Select(ss => new DeviceLibrary { LibraryName = ss.Model, AutoScan = ss.AutoScan, ImagePath = ss.ImagePath }).ToList();
            }
            JsonUtil.SaveToJsonFile(list, LibraryFilePath);
        }

        /// <summary>
        /// The DeviceViewModel types of an assembly the Device Manager can create: concrete, with (DeviceSettings, IUILogger).
        /// </summary>
        public static IList<Type> FindDeviceViewModelTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that cannot load here (views of a UI library not present) are skipped.
                types = ex.Types.Where(t => t != null).ToArray();
            }

            return types.Where(t => IsDeviceViewModel(t)).ToList();
        }

        private static bool IsDeviceViewModel(Type t)
        {
            try
            {
                return t.IsClass && !t.IsAbstract && typeof(DeviceViewModel).IsAssignableFrom(t)
                       && t.GetConstructor(new[] { typeof(DeviceSettings), typeof(IUILogger) }) != null;
            }
            catch (TypeLoadException)
            {
                // A type whose fields cannot load here (Mono reports it only when the type is used) is skipped too.
                return false;
            }
        }

        private static string ModelName(Type type)
        {
            const string suffix = "DeviceViewModel";
            return type.Name.EndsWith(suffix) && type.Name.Length > suffix.Length ? type.Name.Substring(0, type.Name.Length - suffix.Length) : type.Name;
        }

        private static Dictionary<ConnectionType, CommParams> DefaultCommParams()
        {
            return new Dictionary<ConnectionType, CommParams>
            {
                { ConnectionType.RS485, DeviceManagement.SerialDefaultCommParams },
                { ConnectionType.RS232, DeviceManagement.SerialDefaultCommParams },
                { ConnectionType.USB, new UsbParams { CommandTimeout = 2000, EndPointAddress = 1 } },
                { ConnectionType.IP, new TCPCommParams { CommandTimeout = 2000, EndPointAddress = 1, Port = 502 } }
            };
        }

        private static List<DeviceLibrary> LoadLibrarySettings()
        {
            try
            {
                if (File.Exists(LibraryFilePath))
                    return JsonUtil.LoadFromJsonFile<List<DeviceLibrary>>(LibraryFilePath) ?? new List<DeviceLibrary>();
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error("Device library settings: " + ex.Message);
            }
            return new List<DeviceLibrary>();
        }
    }
}
