/*
 * A single process-wide object that loads and checks the licence, holds the gateway's named
 * services and forwards device commands to the default device service. Init loads the licence,
 * initialises DataStore and starts a timer that records the connected and failed device counts
 * every minute. The OPC UA, OPC DA, MQTT and reporting service types are created only while
 * ValidateLicense passes for Professional, and TryCreateLicensedServices creates and starts any
 * that are missing. Service calls go through Apply and device calls through OnDevice, and both
 * turn exceptions into a PeldenorServiceResult with a Reason instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Peldenor.LicensePack;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// The registry of the gateway's services, its users and its licence.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class PeldenorCoreService : IServicesManager
    {
        public const string DefaultDeviceServiceName = "DeviceService";
        public const string SoftwareName = "Peldenor Enterprise Gateway";
        public const string SoftwareVersion = "1.0";

        /// <summary>
        /// Created on first use by Instance under _lock; the constructor is private, so Instance is
        /// the only way to get one.
        /// </summary>
        private static PeldenorCoreService _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Services by name; the default comparer of ConcurrentDictionary is ordinal and
        /// case-sensitive. Licensed services are stored under their type name, for example
        /// "OPCService".
        /// </summary>
        private readonly ConcurrentDictionary<string, PeldenorServiceBase> _services = new ConcurrentDictionary<string, PeldenorServiceBase>();
        private PeldenorLicense _license;
        /// <summary>
        /// Holding the timer in this field keeps it reachable; a System.Threading.Timer with no
        /// references left can be collected and stop firing.
        /// </summary>
        private Timer _usageTimer;

        /// <summary>
        /// How often the connected and failed device counts are recorded for GetSystemUsage (ms).
        /// </summary>
        public const int UsageInterval = 60000;

        public static PeldenorCoreService Instance
        {
            get
            {
                lock (_lock)
                {
                    // The lock makes sure only one instance is created, even when several threads
                    // ask for it at the same time.
                    return _instance ?? (_instance = new PeldenorCoreService());
                }
            }
        }

        private PeldenorCoreService()
        {
            // UserMan reads users.json in its own constructor, so that file is read the first time
            // Instance is used.
            UserMan = new UserMan();
            LicenceEdition = "None";
        }

        public UserMan UserMan { get; private set; }

        public string LicenceEdition { get; private set; }

        public string HostID { get; private set; }

        public bool IsTrialExpired { get; private set; }

        public int TrialRemains { get; private set; }

        /// <summary>
        /// Why the licence is not valid, or the registration message.
        /// </summary>
        public string LicenseMessage { get; private set; }

        /// <summary>
        /// Loads the licence, connects the data store and starts recording the system usage.
        /// </summary>
        public void Init()
        {
            LoadLicense();
            DataStore.Instance.Init();
            // The first record is written after 60000 ms and then every 60000 ms, on a thread-pool
            // thread; both counts are 0 while no device service exists.
            _usageTimer = new Timer(o => DataStore.Instance.SaveSystemUsage(GetConnectedDeviceCount(), GetFailedDeviceCount()), null, UsageInterval, UsageInterval);
        }

        #region Licence
        /// <summary>
        /// Registers &lt;exe&gt;/license.lic (as the upload route writes it) and validates the stored licence.
        /// </summary>
        public void LoadLicense()
        {
            var input = Path.Combine(EnvUtil.GetCurrentExePath(), "license.lic");
            var manager = new PeldenorLicenseManager(new PeldenorDesktopLicenseStoreManager(input));
            // The first non-empty MAC address; null when there is none.
            HostID = PeldenorLicenseManager.GetAllMacAddress().FirstOrDefault(mac => !string.IsNullOrEmpty(mac));
            LicenseResult registration = null;
            try
            {
                // license.lic is registered only when it exists; without it only the licence
                // already stored is validated.
                if (File.Exists(input))
                {
                    registration = manager.RegisterLicense();
                    LicenseMessage = registration.Message;
                }
                _license = manager.ValidateAndReturnLicenseInfo(SoftwareName, SoftwareVersion);
                LicenceEdition = _license.LicType.ToString();
                IsTrialExpired = false;
                // For a Basic licence TrialRemains takes the licence's Random value; every other
                // edition gets 0.
                TrialRemains = _license.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic ? _license.Random : 0;
            }
            catch (Exception ex)
            {
                _license = null;
                LicenceEdition = "None";
                // An error message from the registration step is kept in preference to the
                // exception's message.
                LicenseMessage = registration?.MessageType == ENUM_MessageType.Error ? registration.Message : ex.Message;
                // Expiry is recognised only from this message prefix, so it depends on the exact
                // text the licence manager throws.
                IsTrialExpired = ex.Message.StartsWith("Trial license expired");
                TrialRemains = 0;
            }
        }

        /// <summary>
        /// True when a valid licence of the edition (or an Enterprise licence, or an unexpired trial) is loaded.
        /// </summary>
        public bool ValidateLicense(PeldenorLicense.ENUM_LicenseEdition edition)
        {
            // Example: a Professional licence passes for Professional but fails for Enterprise; an
            // Enterprise licence passes for every edition; a Basic licence passes for every
            // edition until DateTime.Now is later than ExpirationDate, and after that it fails.
            return _license != null && !IsTrialExpired
                && (_license.LicType != PeldenorLicense.ENUM_LicenseEdition.Basic || DateTime.Now <= _license.ExpirationDate)
                && (_license.LicType == edition
                    || _license.LicType == PeldenorLicense.ENUM_LicenseEdition.Enterprise
                    || _license.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic);
        }

        /// <summary>
        /// Flexera activation needs the outside licence service, which this build can't reach: it always refuses.
        /// </summary>
        public bool ActivateFlexeraLicense(string code, out string activationID)
        {
            // Nothing is activated and the loaded licence stays as it is; only LicenseMessage
            // changes.
            activationID = null;
            LicenseMessage = "The licence activation service is not available.";
            return false;
        }

        /// <summary>
        /// Creates and starts the services that need a licence, only when the licence validates.
        /// </summary>
        public void TryCreateLicensedServices()
        {
            // Enterprise licences and unexpired Basic licences also pass this check, according to
            // ValidateLicense.
            if (!ValidateLicense(PeldenorLicense.ENUM_LicenseEdition.Professional))
            {
                PeldenorLogger.Instance.Warn("Licensed services (OPC UA, OPC DA, MQTT, reporting) were not created: " + LicenseMessage);
                return;
            }
            foreach (var type in LicensedServices)
            {
                // A type whose name is already a key is skipped, so calling this again adds no
                // duplicates; a service is started only when its creation succeeded, and
                // CreateService checks the licence again.
                if (!_services.ContainsKey(type.ToString()) && CreateService(type.ToString(), type).Result)
                {
                    StartService(type.ToString());
                }
            }
        }
        #endregion

        #region Services
        /// <summary>
        /// The one list that decides which types need a licence, both here and in CreateService.
        /// </summary>
        private static readonly ServiceTypes[] LicensedServices =
        {
            ServiceTypes.OPCService, ServiceTypes.OPCDAService, ServiceTypes.MQTTService, ServiceTypes.ReportingService
        };

        /// <summary>
        /// Builds a service of the type (null for a type it does not build).
        /// </summary>
        private PeldenorServiceBase NewService(string name, ServiceTypes type)
        {
            // Types that are not listed give null, which CreateService reports as not supported.
            switch (type)
            {
                case ServiceTypes.DeviceService:
                    return new DeviceService(name);
                case ServiceTypes.OPCService:
                    return new OPCService(name);
                case ServiceTypes.OPCDAService:
                    return new OPCDAService(name);
                case ServiceTypes.MQTTService:
                    return new MQTTService(name);
                case ServiceTypes.ReportingService:
                    return new ReportingService(name);
                default:
                    return null;
            }
        }

        public PeldenorServiceResult CreateService(string name, ServiceTypes type)
        {
            // A null or empty name is refused with the same reason as a name that is already
            // taken.
            if (string.IsNullOrEmpty(name) || _services.ContainsKey(name))
            {
                return new PeldenorServiceResult { Result = false, Reason = "A service with this name exists." };
            }
            if (LicensedServices.Contains(type) && !ValidateLicense(PeldenorLicense.ENUM_LicenseEdition.Professional))
            {
                return new PeldenorServiceResult { Result = false, Reason = LicenseMessage };
            }
            try
            {
                var service = NewService(name, type);
                if (service == null)
                {
                    return new PeldenorServiceResult { Result = false, Reason = "Service type not supported." };
                }
                _services[name] = service;
                // Every service that is not a device service subscribes to the first device
                // service, if one already exists; otherwise no subscription is made at this point.
                if (type != ServiceTypes.DeviceService && GetDeviceService() != null)
                {
                    service.SubscribeTo(GetDeviceService().UniqueName);
                }
                PeldenorLogger.Instance.Info(string.Format("Service {0} ({1}) created.", name, type));
                return new PeldenorServiceResult { Result = true };
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return new PeldenorServiceResult { Result = false, Reason = ex.Message };
            }
        }

        /// <summary>
        /// Looks up the service by name and returns the action's bool as Result. The null check is
        /// needed because ConcurrentDictionary throws ArgumentNullException on a null key.
        /// </summary>
        private PeldenorServiceResult Apply(string name, Func<PeldenorServiceBase, bool> action)
        {
            PeldenorServiceBase service;
            if (name == null || !_services.TryGetValue(name, out service))
            {
                return new PeldenorServiceResult { Result = false, Reason = "Service not found." };
            }
            try
            {
                return new PeldenorServiceResult { Result = action(service) };
            }
            catch (Exception ex)
            {
                return new PeldenorServiceResult { Result = false, Reason = ex.Message };
            }
        }

        public PeldenorServiceResult StartService(string name)
        {
            return Apply(name, s => s.Start());
        }

        public PeldenorServiceResult StopService(string name)
        {
            return Apply(name, s => s.Stop());
        }

        public PeldenorServiceResult DeleteService(string name)
        {
            // The service is stopped and disposed before it is removed; if Stop or Dispose throws,
            // the service stays registered and Result is false.
            return Apply(name, s =>
            {
                PeldenorServiceBase removed;
                s.Stop();
                s.Dispose();
                return _services.TryRemove(name, out removed);
            });
        }

        public ServiceStates GetServiceState(string name)
        {
            PeldenorServiceBase service;
            // Returns UNKNOWN for a null name or a name that is not registered.
            return name != null && _services.TryGetValue(name, out service) ? service.State : ServiceStates.UNKNOWN;
        }

        public string[] GetServices()
        {
            return _services.Keys.ToArray();
        }

        public int GetServiceCount()
        {
            return _services.Count;
        }

        public PeldenorServiceBase GetService(string name)
        {
            PeldenorServiceBase service;
            _services.TryGetValue(name, out service);
            // Null when no service has that name.
            return service;
        }

        /// <summary>
        /// The device service of that name; null or empty means the first one.
        /// </summary>
        public DeviceService GetDeviceService(string serviceName = null)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                // Takes whichever DeviceService the dictionary's enumeration yields first;
                // ConcurrentDictionary does not promise insertion order.
                return _services.Values.OfType<DeviceService>().FirstOrDefault();
            }
            // Null when the name is missing or the service under it is not a DeviceService.
            return GetService(serviceName) as DeviceService;
        }
        #endregion

        #region Devices of the default device service
        /// <summary>
        /// Runs the action on the default device service; Result is true unless the action throws,
        /// and the exception is logged.
        /// </summary>
        private PeldenorServiceResult OnDevice(Action<DeviceService> action)
        {
            var ds = GetDeviceService();
            if (ds == null)
            {
                return new PeldenorServiceResult { Result = false, Reason = "No device service." };
            }
            try
            {
                action(ds);
                return new PeldenorServiceResult { Result = true };
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return new PeldenorServiceResult { Result = false, Reason = ex.Message };
            }
        }

        public PeldenorServiceResult AddDevice(DeviceSettings settings)
        {
            // The device is keyed by the id that settings.GetDeviceID returns.
            return OnDevice(ds => ds.AddDevice(settings.GetDeviceID(), settings, true));
        }

        public PeldenorServiceResult DeleteDevice(string id)
        {
            return OnDevice(ds => ds.DeleteDevice(id));
        }

        public PeldenorServiceResult DeleteAllDevice()
        {
            return OnDevice(ds =>
            {
                // The keys are copied first, so deleting devices does not change the collection
                // being looped over.
                foreach (var id in ds.Devices.Keys.ToList())
                {
                    ds.DeleteDevice(id);
                }
            });
        }

        public PeldenorServiceResult ConnectDevice(string id)
        {
            // Whatever the id lookup or Connect throws is caught by OnDevice and returned as the
            // Reason.
            return OnDevice(ds => ds.Devices[id].Connect());
        }

        public PeldenorServiceResult StartDevice(string id)
        {
            return OnDevice(ds => ds.Devices[id].Start());
        }

        public PeldenorServiceResult StopDevice(string id)
        {
            return OnDevice(ds => ds.Devices[id].Stop());
        }

        /// <summary>
        /// Returns 0 without a device service; the usage timer started in Init calls this method.
        /// </summary>
        public int GetConnectedDeviceCount()
        {
            var ds = GetDeviceService();
            return ds == null ? 0 : ds.GetConnectedDeviceCount();
        }

        public int GetFailedDeviceCount()
        {
            var ds = GetDeviceService();
            return ds == null ? 0 : ds.GetFailedDeviceCount();
        }
        #endregion
    }
}
