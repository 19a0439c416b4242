/*
 * Keeps a registry of live devices keyed by string, wires each device's measurement, metadata,
 * event, measurement-meta and alias events to handlers that persist the data through singleton
 * stores and re-raise it to this service's own subscribers, and sends email and local pop-up
 * notices for device events. Start builds the notification receiver and then, on a background
 * task, loads device definitions from JSON files in a devices folder beside the executable. Polled
 * devices are created through AddDevice and passive ones are registered directly; the receiver is
 * flagged ready only after loading finishes. A per-address count in _sharedConnections lets
 * several devices share one physical connection, and DeleteDevice releases that share before
 * disconnecting. Query methods turn each device's last measurements into SensingData records or
 * JSON.
 */
using Newtonsoft.Json;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using Peldenor.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF serve every call from one instance, so the dictionaries
    /// below are shared by all callers for the life of the host.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class DeviceService : PeldenorServiceBase, IDeviceService, IDisposable
    {
        #region Properites
        /// <summary>
        /// Live devices. AddDevice keys them by its name argument, while passive and
        /// receiver-reported devices are keyed by their ID. Dispose clears the map and sets it to
        /// null.
        /// </summary>
        private ConcurrentDictionary<string, IDevice> _devices;
        private DeviceNtfReceiver _deviceNtfReceiver;
        /// <summary>
        /// Holds human-readable alarm texts until GetLastAlarms drains them; the constructor sets
        /// its Limit to 10.
        /// </summary>
        private FixedSizedQueue<string> _currentAlarms;
        /// <summary>
        /// Maps a device ID to the JSON file that failed during LoadDevices. The file name itself
        /// is the key when the settings could not be read. Exposed through LoadFailedDevices.
        /// </summary>
        private ConcurrentDictionary<string, string> _loadDevicesFailedOnStart;
        /// <summary>
        /// Counts how many registered devices use each CommParams.DeviceAddress. AddDevice creates
        /// or increments the entry, and DeleteDevice decrements it and disconnects only when it
        /// reaches zero. It is a plain Dictionary, not a concurrent one.
        /// </summary>
        public Dictionary<string, int> _sharedConnections;


        /// <summary>
        /// Events support
        /// </summary>
        public event EventHandler<IDevice> OnDeviceAdded;


        /// <summary>
        /// Raised by DeleteDevice after the device is removed from Devices, with this service as
        /// sender. OnDeviceAdded above is raised with Settings.ServiceName as the sender instead.
        /// </summary>
        public event EventHandler<IDevice> OnDeviceDeleted;


        /// <summary>
        /// Settings
        /// </summary>
        public DeviceServiceSettings Settings { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Loads persisted settings, creating and saving defaults when none load, then stamps the
        /// service name into them. Devices are not loaded here but in Start.
        /// </summary>
        public DeviceService(String serviceName) : base(serviceName)
        {
            _devices = new ConcurrentDictionary<string, IDevice>();
            _sharedConnections = new Dictionary<string, int>();
            _loadDevicesFailedOnStart = new ConcurrentDictionary<string, string>();

            PeldenorLogger.Instance.Info("Load device services settings.");

            LoadSettings();
            // If DeviceServiceSettings.Load returned null, the port assignment inside LoadSettings
            // throws and is caught, so execution reaches here with Settings still null and
            // defaults are created and written.
            if(this.Settings == null)
            {
                Settings = new DeviceServiceSettings();
                Settings.Save();
            }

            Settings.ServiceName = serviceName;

            PeldenorLogger.Instance.Info("Load supported device definitions");

            _currentAlarms = new FixedSizedQueue<string>();
            _currentAlarms.Limit = 10;
        }

        /// <summary>
        /// Events of device service
        /// </summary>
        public event DeviceEventHandler OnDeviceEventReceived;
        public event MeasurementHandler OnMeasurementsReceived;
        public event MetaDataHandler OnMetaDataUpdated;
        public event Peldenor.Sensor.MeasurementMetaHandler OnMeasurementMetaUpdate;
        public event Peldenor.Sensor.DeviceAliasHandler OnDeviceAliasChanged;

        /// <summary>
        /// Registers a device reported by the notification receiver, or a passive device from
        /// LoadDevices. It subscribes this service's forwarding handlers to the device's five
        /// events, makes sure an alias record exists, then notifies OnDeviceAdded subscribers.
        /// </summary>
        private void _deviceDataReceiver_OnDeviceAdded(object sender, IDevice e)
        {
            // If the ID is already present, the update lambda returns the stored value, so the
            // first instance stays registered; the handlers below are still attached to e.
            this.Devices.AddOrUpdate(e.ID, e, (key, value) => { return value; });

            e.OnMeasurementsReceived += device_OnMeasurementsReceived;
            e.OnMetaDataUpdated += device_OnMetaDataUpdated;
            e.OnDeviceEventReceived += device_OnDeviceEventReceived;
            e.OnMeasurementMetaUpdate += Device_OnMeasurementMetaUpdate;
            e.OnDeviceAliasChanged += Device_OnDeviceAliasChanged;

            // Create device alias if not defined
            var alias = DeviceManagement.Instance.GetDeviceAlias(e.ID);
            // A new alias takes the device name and has no channel aliases; an existing alias is
            // left untouched.
            if (alias == null)
            {
                alias = new DeviceAlias
                {
                    AliasChannels = new List<DeviceAlias.ChannelAlias>(),
                    AliasName = e.Name,
                    DeviceID = e.ID
                };
                DeviceManagement.Instance.SaveDeviceAlias(alias);
            }

            if (OnDeviceAdded != null)
            {
                // A subscriber's exception is logged and swallowed, so the device stays
                // registered.
                try
                {
                    this.OnDeviceAdded(this.Settings.ServiceName, e);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                }
            }

        }

        #endregion

        #region Methods
        /// <summary>
        /// Disconnects every device, then clears and nulls the map. Unlike DeleteDevice, it does
        /// not call Stop, detach handlers or touch _sharedConnections.
        /// </summary>
        public override void Dispose()
        {
            foreach (IDevice device in _devices.Values)
            {
                device.Disconnect();
            }

            _devices.Clear();
            _devices = null;

            
        }

        /// <summary>
        /// Exposes the live map itself, so entries added or removed through it skip handler wiring
        /// and shared-connection counting.
        /// </summary>
        public ConcurrentDictionary<string, IDevice> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                _devices = value;
            }
        }

        public ConcurrentDictionary<string, string> LoadFailedDevices
        {
            get
            {
                return _loadDevicesFailedOnStart;
            }
        }

        /// <summary>
        /// Reads every *.json file in the devices folder under the executable path, creating the
        /// folder if missing, and registers each one. Polled protocols go through AddDevice without
        /// re-saving. DataReceiver ones become PassiveDevice objects fed to the add handler and the
        /// receiver's tables. A failure on one file is logged and recorded in
        /// _loadDevicesFailedOnStart, and the loop continues with the next file.
        /// </summary>
        private void LoadDevices()
        {
            var devicePath = EnvUtil.GetCurrentExePath();
            devicePath = Path.Combine(devicePath, "devices");
            if (!Directory.Exists(devicePath))
            {
                Directory.CreateDirectory(devicePath);
            }

            string[] fileEntries = Directory.GetFiles(devicePath, "*.json");
            DeviceSettings settings = null;
            foreach (string fileName in fileEntries)
            {
                try
                {
                    // Reset for each file so that, when Load itself throws, the catch block keys
                    // the failure by file name instead of by the previous file's device ID.
                    settings = null;
                    settings = DeviceSettings.Load(fileName);
                    // DataReceiver devices are not created through DeviceFactory and get no
                    // shared-connection entry.
                    if (settings.Protocol != ProtocolType.DataReceiver)
                    {
                        AddDevice(settings.GetDeviceID(), settings, false);
                    }
                    else
                    {
                        PassiveDevice dev = new PassiveDevice();
                        dev.Settings = settings;
                        dev.Name = settings.DeviceName;

                        if (!string.IsNullOrEmpty(settings.AdditionalSettings))
                        {
                            // Parse the json additional settings
                            var jsonDef = JsonConvert.DeserializeObject<List<KeyValuePair<int, String>>>(settings.AdditionalSettings);
                            foreach (var pair in jsonDef)
                            {
                                dev.DeviceEntries.Add((PassiveDeviceRegisters)pair.Key, pair.Value);
                            }
                        }

                        // Goes through the same handler as receiver-reported devices, so event
                        // wiring and alias creation are shared.
                        _deviceDataReceiver_OnDeviceAdded(this, dev);

                        // Registers the device with the receiver as well, keeping an existing
                        // entry on a repeated ID. Start must have created _deviceNtfReceiver
                        // before LoadDevices runs.
                        _deviceNtfReceiver.ConnectedDevices.AddOrUpdate(dev.ID, dev, (k, d) =>
                        {
                            return d;
                        });

                        // Alarm settings are stored by device name, not ID, and the first value is
                        // kept on repeats.
                        _deviceNtfReceiver.SavedDeviceAlarmSettings.AddOrUpdate(settings.DeviceName, settings.AlarmSettings,
                            (key, value) => { return value; });
                    }

                    // Pauses 740 ms after each file that loads; a file that throws skips the
                    // pause.
                    Thread.Sleep(740);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                    // GetOrAdd keeps the first file recorded for a key, so two failing files with
                    // the same device ID list only the first.
                    _loadDevicesFailedOnStart.GetOrAdd(settings != null ? settings.GetDeviceID() : fileName, fileName);
                }
            }
        }

        /// <summary>
        /// Creates 100 VirtualDevice instances numbered 0 to 99 and starts each one. Each is
        /// registered and wired like AddDevice does it, but without settings files, alias records
        /// or shared-connection counting.
        /// </summary>
        private void AddVirtualDeviceForTest()
        {
            for (int i = 0; i < 100; i++)
            {
                Device dev = new VirtualDevice(i);

                this.Devices.AddOrUpdate(dev.Settings.GetDeviceID(), dev, (key, value) => { return value; }); // Avoid double loading from somewhere

                dev.OnMeasurementsReceived += device_OnMeasurementsReceived;
                dev.OnMetaDataUpdated += device_OnMetaDataUpdated;
                dev.OnDeviceEventReceived += device_OnDeviceEventReceived;
                dev.OnMeasurementMetaUpdate += Device_OnMeasurementMetaUpdate;
                dev.OnDeviceAliasChanged += Device_OnDeviceAliasChanged;


                PeldenorLogger.Instance.Info(String.Format("Device {0} is added.", dev.Settings.GetDeviceID()));

                if (this.OnDeviceAdded != null)
                {
                    try
                    {
                        this.OnDeviceAdded(this.Settings.ServiceName, dev);
                    }
                    catch (Exception ex)
                    {
                        PeldenorLogger.Instance.Error(String.Format("Failed device {0} added event to OPC or MQTT service, Error: {1}", dev.Settings.GetDeviceID(), ex.Message));
                    }
                }


                dev.Start();
            }
        }

        #region OverWrite
        /// <summary>
        /// Returns true at once. Device loading and the STARTED state happen on a background task,
        /// so devices may not exist yet when Start returns.
        /// </summary>
        public override bool Start()
        {
            PeldenorLogger.Instance.Info("Start Device Service");

            // When receiver settings exist, the OTA port comes from
            // GlobalParameters.FirmwareUpdatePort, with a fallback to 9001 when that is empty or
            // does not parse. For example, "9100" gives 9100 and "abc" gives 9001.
            if (Settings.DataReceiverSettings!= null)
            {
                int port = 9001;
                if (!string.IsNullOrEmpty(GlobalParameters.Instance.FirmwareUpdatePort))
                {
                    try
                    {
                        port = Int32.Parse(GlobalParameters.Instance.FirmwareUpdatePort);
                    }
                    catch
                    {
                        port = 9001;
                    }
                }
                Settings.DataReceiverSettings.OTA_Port = port;

            }
            // The receiver is built even when DataReceiverSettings is null. Its add and delete
            // events are hooked before LoadDevices starts, so receiver reports and file loading
            // can both reach the add handler.
            _deviceNtfReceiver = new DeviceNtfReceiver(Settings.DataReceiverSettings);
            _deviceNtfReceiver.OnDeviceAdded += _deviceDataReceiver_OnDeviceAdded;
            _deviceNtfReceiver.OnDeviceDeleted += _deviceNtfReceiver_OnDeviceDeleted;

            TaskFactory myTaskFactory = new TaskFactory();
            myTaskFactory.StartNew(() =>
            {
                PeldenorLogger.Instance.Info("Connect to previously added devices.");
                LoadDevices();

                // IsReady is set only after every saved file has been processed.
                _deviceNtfReceiver.IsReady = true;
                PeldenorLogger.Instance.Info(String.Format("Total {0} devices connected", Devices.Count));

                SetState(ServiceStates.STARTED);
            });
            return true;
        }

        private void _deviceNtfReceiver_OnDeviceDeleted(object sender, IDevice e)
        {

            // The lookup is by device ID, so only devices whose map key equals their ID can be
            // removed this way.
            this.DeleteDevice(e.ID);
        }

        /// <summary>
        /// Stops all devices concurrently, but leaves them in Devices with their handlers and
        /// connections in place, then sets STOPPED.
        /// </summary>
        public override bool Stop()
        {
            Parallel.ForEach(_devices.Values, (device) =>
            {
                device.Stop();
            });

            SetState(ServiceStates.STOPPED);

            return true;
        }

        /// <summary>
        /// Does nothing and reports success.
        /// </summary>
        public override bool Reset()
        {
            return true;
        }

        #endregion

        #region Implement IService Interfaces
        public PeldenorServiceResult SetPullingInterval(String identity, UInt32 interval)
        {
            // Returns a failed result with a reason when identity differs from UniqueName, and
            // success otherwise.
            if (this.UniqueName != identity)
            {
                return new PeldenorServiceResult() { Reason = "Not a valid service", Result = false };
            }

            return new PeldenorServiceResult() { Result = true };
        }



        #endregion

        /// <summary>
        /// Creates a polled device from settings, reusing an open connection when another device
        /// has the same DeviceAddress. It then registers the device under name, wires its events,
        /// saves its settings and alias, notifies OnDeviceAdded and starts it. It throws when no
        /// device can be created, when the address is shared and already serves the same
        /// EndPointAddress, or when the device has no Proxy.
        /// </summary>
        public void AddDevice(String name, DeviceSettings settings, bool saveSettings = false)
        {
            Device dev = null;

            // Look up the device
            var descripter = DeviceRegistrationHelper.Instance.DeviceDescripters.Values.FirstOrDefault(o => ((o.Family == settings.Family) && (o.Model == settings.Model)));
            // When settings carry no register list, a deep clone of the matching descriptor's list
            // is filled in, so edits to this device's list do not reach the shared descriptor.
            // With no descriptor, the list stays as it was.
            if ((settings.DevicePullDefs.RegisterRequestList == null) || (settings.DevicePullDefs.RegisterRequestList.Count == 0))
            {
                // Sometimes user input is IP address, they don't have register request list, we correct it here.
                if (descripter != null)
                {
                    // Make sure it's a brand new object
                    settings.DevicePullDefs.RegisterRequestList = ObjectUtil.Clone<List<RegisterDescripter>>(descripter.RegisterDescripters);
                }
            }
            // Shared-connection path: the first device found with the same DeviceAddress supplies
            // the connection, and the count goes up by one. For example, adding endpoints 1 and 2
            // at one address leaves the count at 2, while adding endpoint 1 a second time throws.
            if (_sharedConnections.ContainsKey(settings.CommParams.DeviceAddress))
            {
                // Old connection available.
                var connectedDevice = Devices.Values.FirstOrDefault(o => o.Settings.CommParams.DeviceAddress == settings.CommParams.DeviceAddress);

                if (connectedDevice.Settings.CommParams.EndPointAddress == settings.CommParams.EndPointAddress)
                {
                    throw new Exception("Device with same ID exists");
                }

                // Wait until connected.
                Thread.Sleep(2800);
                dev = DeviceFactory.CreateDeviceFromExisted(connectedDevice, settings);

                _sharedConnections[settings.CommParams.DeviceAddress]++;

            }
            else
            {
                // A new address gets its own connection and a count of 1. A null device throws
                // before any count is recorded.
                dev = DeviceFactory.CreateDevice(settings);
                if (dev == null)
                {
                    throw new Exception("Unable to connect to specified device.");
                }
                if (dev != null)
                {
                    _sharedConnections.Add(settings.CommParams.DeviceAddress, 1);
                }
            }

            if (dev == null)
            {
                throw new Exception("Unable to connect to specified device.");
            }

            // On a duplicate name the stored device is kept; the handlers below are attached to
            // the new dev either way.
            this.Devices.AddOrUpdate(name, dev, (key, value) => { return value; }); // Avoid double loading from somewhere

            dev.OnMeasurementsReceived += device_OnMeasurementsReceived;
            dev.OnMetaDataUpdated += device_OnMetaDataUpdated;
            dev.OnDeviceEventReceived += device_OnDeviceEventReceived;
            dev.OnMeasurementMetaUpdate += Device_OnMeasurementMetaUpdate;
            dev.OnDeviceAliasChanged += Device_OnDeviceAliasChanged;


            // Get user defined alias first
            var userAlias = dev.AliasPopulatedFromDeviceAtRuntime(settings);

            // LoadDevices passes saveSettings false because the settings came from the file
            // already on disk, so only the alias store is written.
            SaveDeviceSettings(dev.ID, dev.Name, userAlias, settings, saveSettings);
            PeldenorLogger.Instance.Info(string.Format("Device {0} is added.", settings.GetDeviceID()));

            if (this.OnDeviceAdded != null)
            {
                try
                {
                    this.OnDeviceAdded(this.Settings.ServiceName, dev);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(string.Format("Failed device {0} added event to OPC or MQTT service, Error: {1}", settings.GetDeviceID(), ex.Message));
                }
            }

            // Start runs only when the device has a Proxy. Otherwise the exception comes after the
            // device has already been registered, saved and announced.
            if (dev.Proxy != null)
            {
                dev.Start();
            }
            else
            {
                throw new Exception("Unable to connect to specified device.");
            }
        }

        /// <summary>
        /// When saveSettings is set, writes settings as JSON to the devices folder beside the
        /// executable. Path.GetFileName keeps only the last part of the ID, so an ID like "a/b" is
        /// saved as b.json. The alias store is updated in every case.
        /// </summary>
        private static void SaveDeviceSettings(String deviceId, String deviceName, DeviceAlias deviceAlias, DeviceSettings settings, bool saveSettings)
        {
            // Save the device configuration to local drive
            if (saveSettings)
            {
                var exePath = EnvUtil.GetCurrentExePath();
                exePath = Path.Combine(exePath, "devices", Path.GetFileName(settings.GetDeviceID()) + ".json");
                JsonUtil.SaveToJsonFile<DeviceSettings>(settings, exePath);
            }

            SaveDeviceAliasDB(deviceId, deviceName, deviceAlias);
        }

        private static void SaveDeviceAliasDB(String deviceId, String deviceName, DeviceAlias deviceAlias)
        {
            bool updateRequired = false;
            var alias = DeviceManagement.Instance.GetDeviceAlias(deviceId);
            if (alias == null)
            {
                alias = new DeviceAlias
                {
                    AliasChannels = new List<DeviceAlias.ChannelAlias>(),
                    AliasName = deviceName,
                    DeviceID = deviceId
                };

                updateRequired = true;
            }

            // Aliases are compared by their ToString output. On a difference, the name and a new
            // copy of the channel list are taken from the runtime alias, so later changes to that
            // list do not affect the stored one.
            if ((deviceAlias != null) && (!alias.ToString().Equals(deviceAlias.ToString())))
            {
                alias.AliasName = deviceAlias.AliasName;
                alias.AliasChannels = new List<DeviceAlias.ChannelAlias>(deviceAlias.AliasChannels);
                updateRequired = true;
            }

            // The store is written only when a record was created or changed.
            if (updateRequired)
            {
                DeviceManagement.Instance.SaveDeviceAlias(alias);
            }
        }

        /// <summary>
        /// Resolves a display name and source label from the alias store, then persists and mails
        /// the event by type and forwards it to OnDeviceEventReceived. When enabled, it also writes
        /// alarm and offline events to a memory-mapped file and starts a local pop-up process.
        /// </summary>
        private void device_OnDeviceEventReceived(IDevice device, IPeldenorEvent peldenorEvent)
        {
            var evt = peldenorEvent.ToHumanString();

         
            var devName = device.Name;
            var alias = DeviceManagement.Instance.GetDeviceAlias(device.ID);
            if (alias != null)
            {
                devName = alias.AliasName;
            }
            // eveSource stays empty when the device has no alias record. With one, the channel
            // alias whose Channel equals the event Source is used, or the raw source if none
            // matches.
            var eveSource = String.Empty;
            if (alias != null)
            {
                var channelAlias = alias.AliasChannels.FirstOrDefault(o => o.Channel == peldenorEvent.Source);
                if (channelAlias != null)
                {
                    eveSource = channelAlias.Alias;
                }
                else
                {
                    eveSource = peldenorEvent.Source;
                }
            }

            // EventType is matched case-sensitively against upper-case names. Types other than
            // these four are not saved or mailed, only forwarded below.
            switch (peldenorEvent.EventType)
            {
                case "ALARM":

                    MeasurementAlarmEvent evntAlarm = peldenorEvent as MeasurementAlarmEvent;

                    // The alarm text is queued for GetLastAlarms and saved, then an alarm mail is
                    // sent. Wait blocks the calling thread until SendNtf finishes, including any
                    // SMTP send.
                    _currentAlarms.Enqueue(evt);
                    DeviceEvents.Instance.SaveDeviceAlarm(device, evntAlarm);
                    SendNtf(evt,
                        $"ZALVATIA Message: {evntAlarm.Event} - Device: {devName} | Source: {eveSource}", device.ID, true).Wait();

                    break;

                case "EXCEPTION":
                    PeldenorDeviceExceptionEvent evt_exception = peldenorEvent as PeldenorDeviceExceptionEvent; 

                    // Exception events are only stored; no mail is sent.
                    DeviceEvents.Instance.SaveDeviceExceptions(device, evt_exception);
                    break;
                case "STATUS":
                    PeldenorDeviceEvent evt_ = peldenorEvent as PeldenorDeviceEvent;
                    DeviceEvents.Instance.SaveDeviceEvents(device, evt_);

                    // STATUS and RUNTIME mails go to users whose EventNtf flag is set; only ALARM
                    // uses the AlarmNtf preference.
                    SendNtf(evt,
                        $"ZALVATIA Message: {"Event"} - Device: {devName} | Source:  {eveSource}", device.ID).Wait();
                    break;
                case "RUNTIME":
                    PeldenorDeviceEvent evt2_ = peldenorEvent as PeldenorDeviceEvent ;
                    DeviceEvents.Instance.SaveDeviceEvents(device, evt2_);

                    SendNtf(evt,
                        $"ZALVATIA Message: {"Runtime Update"} - Device: {devName} | Source:  {eveSource}", device.ID).Wait();
                    break;
            }

            // Subscriber failures are logged, so the local pop-up step still runs.
            try
            {
                if(OnDeviceEventReceived!=null)
                OnDeviceEventReceived(device, peldenorEvent);
            }
            catch(Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
            }

            if (GlobalParameters.Instance.EnableLocalAlarmPopup)
            {
                // Populate message to MemoryMapped file, so the message can be pop up locally.
                try
                {
                    PeldenorBaseEvent evt_ = peldenorEvent as PeldenorBaseEvent;

                    // This check is case-insensitive and also accepts Offline, which the switch
                    // above does not handle.
                    if ((evt_ != null) && (string.Equals(evt_.EventType, "Alarm", StringComparison.OrdinalIgnoreCase) || string.Equals(evt_.EventType, "Offline", StringComparison.OrdinalIgnoreCase)))
                    {
                        string curPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // The mapping named SharedDeviceEvent is backed by event.data beside the
                        // assembly and is sized 1024 bytes. The event's UTF-8 text is written at
                        // offset 0 with no length prefix.
                        using (var mmf = MemoryMappedFile.CreateFromFile(Path.Combine(curPath, "event.data"), FileMode.OpenOrCreate, "SharedDeviceEvent", 1024))
                        {
                            using (var accessor = mmf.CreateViewAccessor(0, 0))
                            {
                                byte[] msg = System.Text.Encoding.UTF8.GetBytes(evt_.ToString());
                                accessor.WriteArray(0, msg, 0, msg.Length);
                            }
                        }
                        // Start error pop up windows process.
                        Process.Start(Path.Combine(curPath, "Peldenor.Alarm.Window.exe"));
                    }
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                }
            }
        }

        private void device_OnMetaDataUpdated(IDevice device, Dictionary<String, Dictionary<String, String>> deviceMetas)
        {
            // Metadata is forwarded first, with subscriber errors logged, and then persisted by
            // device ID whatever the subscribers did.
            if (OnMetaDataUpdated != null)
            {
                try
                {
                    this.OnMetaDataUpdated(device, deviceMetas);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                }
            }

            DeviceProperties.Instance.SaveDeviceAttributes(device.ID, deviceMetas);
        }

        private void device_OnMeasurementsReceived(IDevice device, Dictionary<string, List<MeasuredValue>> measurements)
        {
            // Subscriber exceptions are discarded without logging here. The measurements are saved
            // afterwards either way.
            if (OnMeasurementsReceived != null)
            {
                try
                {
                    this.OnMeasurementsReceived(device, measurements);
                }
                catch (Exception)
                {

                }
            }
            DeviceMeasurements.Instance.SaveMeasurements(device, measurements);
        }


        private void Device_OnMeasurementMetaUpdate(IDevice device, Dictionary<string, List<MeasurementMetaExt>> mmeta)
        {
            // Unlike the measurement path, the meta is stored before subscribers are told.
            DeviceMeasurements.Instance.UpdateMeasurementsMetaData(device, mmeta);

            if (OnMeasurementMetaUpdate != null)
            {
                try
                {
                    OnMeasurementMetaUpdate(device, mmeta);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                }
            }
        }

        private void Device_OnDeviceAliasChanged(IDevice device, DeviceAlias deviceAlias)
        {
            try
            {
                // An alias change reported by the device is stored only when its Meta marks direct
                // read/write as ReadOnly or ReadWrite. Any other value leaves the store unchanged,
                // and an exception, such as one from a null Meta, is logged.
                if ((device.Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadOnly) ||
                    ((device.Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite)))
                {
                    SaveDeviceAliasDB(device.ID, deviceAlias.AliasName, deviceAlias);
                }
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// Disconnects only when the proxy reports a connection. Any exception, including one from
        /// a null Proxy, is ignored.
        /// </summary>
        private void DisconnectDevice(IDevice device)
        {
            try
            {
                if (device.Proxy.IsConnected)
                {
                    device.Disconnect();
                }
            }
            catch
            {
                // Ignore error, unable to disconnect for some reason.
            }
        }

        /// <param name="name"></param>
        public void DeleteDevice(String name)
        {
            // Unknown names return silently. Otherwise the device is detached from all five
            // forwarders and stopped, its JSON file is deleted, its share of the connection is
            // released, and it is removed and announced.
            if (!this.Devices.ContainsKey(name))
            {
                return;
            }

            var device = this.Devices[name];
            device.OnMeasurementsReceived -= device_OnMeasurementsReceived;
            device.OnMetaDataUpdated -= device_OnMetaDataUpdated;
            device.OnDeviceEventReceived -= device_OnDeviceEventReceived;
            device.OnMeasurementMetaUpdate -= Device_OnMeasurementMetaUpdate;
            device.OnDeviceAliasChanged -= Device_OnDeviceAliasChanged;
            device.Stop();
            // Remove ID from Json

            var exePath = EnvUtil.GetCurrentExePath();
            // Passive devices' files are looked up by device name. Other devices use the file-name
            // part of the ID, the same name SaveDeviceSettings writes.
            if (device is PassiveDevice)
            {
                exePath = Path.Combine(exePath, "devices", device.Name + ".json");
            }
            else
            {
                exePath = Path.Combine(exePath, "devices", Path.GetFileName(device.ID) + ".json");
            }

            try
            {
                // File.Delete does not throw for a missing file; other errors are logged and
                // removal continues.
                File.Delete(exePath);
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
            }


            // A shared address is decremented, and the physical disconnect happens only when the
            // last user leaves. For example, a count of 2 becomes 1 and the connection stays open.
            // Addresses without an entry, such as those of passive devices, are disconnected
            // directly.
            if ((_sharedConnections != null) && (_sharedConnections.ContainsKey(device.Settings.CommParams.DeviceAddress)))
            {
                _sharedConnections[device.Settings.CommParams.DeviceAddress]--;
                if (_sharedConnections[device.Settings.CommParams.DeviceAddress] <= 0)
                {
                    _sharedConnections.Remove(device.Settings.CommParams.DeviceAddress);
                    DisconnectDevice(device);
                }
            }
            else
            {
                DisconnectDevice(device);
            }

            // TryRemove writes the removed instance back into device, and that instance is then
            // passed to OnDeviceDeleted.
            this.Devices.TryRemove(name, out device);

            if (this.OnDeviceDeleted != null)
            {
                this.OnDeviceDeleted(this, device);
            }

            device = null;

            PeldenorLogger.Instance.Info(String.Format("Device {0} is removed.", name));
        }

        public void SetDeviceEndPointAddress(String name, int endPointAddress)
        {
            // The indexer throws KeyNotFoundException for an unknown name; the same holds for
            // SetProtocol, SetDeviceMeta and GetDeviceMeta.
            this.Devices[name].SetEndPointAddr(endPointAddress);
        }

        /// <summary>
        /// Runtime parameters received over MQTT on devices/&lt;ClientID&gt;/.../&lt;device id&gt;.
        /// </summary>
        public void RuntimeMQTTMsgReceived(string topic, string msg)
        {
            // The device key is the last path segment that is a key in Devices. For topic
            // devices/c1/rt/dev7, it is dev7 when registered, otherwise an earlier segment that
            // matches.
            var id = topic.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault(o => Devices.ContainsKey(o));
            if (id == null)
            {
                PeldenorLogger.Instance.Warn("MQTT runtime message for no known device: " + topic);
                return;
            }
            // The message body is deserialized as DeviceRuntimeParams and handed to that device.
            Devices[id].SetRuntimeParams(JsonConvert.DeserializeObject<DeviceRuntimeParams>(msg));
        }

        public void SetProtocol(String name, ProtocolType protocol)
        {
            this.Devices[name].Settings.Protocol = protocol;
        }

        public void SetDeviceMeta(String name, DeviceDescripter meta)
        {
            // Stores a deep clone, so later changes to the caller's descriptor do not reach the
            // device.
            this.Devices[name].Meta = ObjectUtil.Clone<DeviceDescripter>(meta);
        }

        public DeviceDescripter GetDeviceMeta(String name)
        {
            return this.Devices[name].Meta;
        }

        public int GetConnectedDeviceCount()
        {
            int count = 0;

            foreach (var device in _devices.Values)
            {
                // Any Status string other than the name of DeviceStatus.Offline counts as
                // connected.
                if (device.GetDeviceState().Status != DeviceStatus.Offline.ToString())
                {
                    count++;
                }
            }

            return count;
        }

        public int GetFailedDeviceCount()
        {
            int count = 0;

            foreach (var device in _devices.Values)
            {
                // Counts devices whose Status string equals the name of DeviceStatus.Offline
                // exactly.
                if (device.GetDeviceState().Status == DeviceStatus.Offline.ToString())
                {
                    count++;
                }
            }

            return count;
        }

        /// <param name="deviceID">Null stands for all the devices</param>
        public String GetCurrentReadings(String deviceID)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            // A null or empty ID serializes every device as an object keyed by map key, each
            // holding that device's readings array. A specific ID serializes just its array, which
            // is empty for an unknown ID.
            if (String.IsNullOrEmpty(deviceID))
            {
                var allReadings = new Dictionary<string, IEnumerable<SensingData>>();
                foreach (var key in _devices.Keys)
                {
                    allReadings.Add(key, GetCurrentReadingsObj(key));
                }

                return jsonSerializer.Serialize(allReadings);
            }
            else
            {
                var jsonResList = GetCurrentReadingsObj(deviceID);
                return jsonSerializer.Serialize(jsonResList);
            }
        }

        /// <summary>
        /// Flattens every source's channels into keys of the form "source.index", so source T with
        /// two values yields T.0 and T.1. Values use the invariant culture, and Unit comes from the
        /// global unit selection for the measurement type rather than from the measurement meta.
        /// Returns null for an unknown ID.
        /// </summary>
        public Dictionary<string, SensingData> GetCurrentMeasurements(String deviceID)
        {
            if (!_devices.ContainsKey(deviceID))
            {
                return null;
            }
            var lastMeasurements = (_devices[deviceID] as Device).LastMeasurements;
            Dictionary<string, SensingData> sensingDatas = new Dictionary<string, SensingData>();
            foreach (var source in lastMeasurements.Keys)
            {
                for (int i = 0; i < lastMeasurements[source].Count; i++)
                {
                    var channelKey = string.Format("{0}.{1}", source, i);
                    sensingDatas.Add(channelKey, new SensingData
                    {
                        DeviceID = deviceID,
                        Source = source,
                        Channel = i.ToString(),
                        Timestamp = lastMeasurements[source][i].Timestamp,
                        Value = lastMeasurements[source][i].Value.ToString(CultureInfo.InvariantCulture),
                        Type = lastMeasurements[source][i].Meta.Type,
                        IsValid = lastMeasurements[source][i].IsValid,
                        Unit = PeldenorSFGlobalSettings.Instance.UnitSelections[lastMeasurements[source][i].Meta.Type]
                    });
                }
            }

            return sensingDatas;
        }

        /// <summary>
        /// Builds the reading records for one device and marks them Alarmed from the device's
        /// Alarms map, keyed "ID+source+channel". An unknown ID or null measurements give an empty
        /// list.
        /// </summary>
        private IEnumerable<SensingData> GetCurrentReadingsObj(String deviceID)
        {
            List<SensingData> sensingDataObjects; ;
            sensingDataObjects = sensingDataObjects = new List<SensingData>();
            if (!_devices.ContainsKey(deviceID))
            {
                return sensingDataObjects;
            }

            var lastMeasurements = (_devices[deviceID] as Device).LastMeasurements;
            var currentAlarms = (_devices[deviceID] as Device).Alarms;

            if (lastMeasurements == null)
            {
                return sensingDataObjects;
            }

            foreach (string key in lastMeasurements.Keys)
            {
                bool alarmed = false;
                // For a multi-channel source, one alarmed channel flags every channel of that
                // source. If source P has channels 0 to 2 and only channel 1 has an Alarm-category
                // entry, all three records get Alarmed true.
                if (lastMeasurements[key].Count > 1)
                {
                    string channelKey = String.Empty;
                    // Check if any channe has error, if yes we will set the flag.
                    for (int i = 0; i < lastMeasurements[key].Count; i++)
                    {
                        channelKey = string.Format("{0}+{1}+{2}", _devices[deviceID].ID, key, i);
                        if (currentAlarms.ContainsKey(channelKey))
                        {
                            if (currentAlarms[channelKey]?.AlarmCategory == AlarmCategory.Alarm)
                            {
                                alarmed = true;
                                break;
                            }
                        }
                    }


                    for (int i = 0; i < lastMeasurements[key].Count; i++)
                    {
                        channelKey = string.Format("{0}.{1}", key, i);
                        // Multi-channel values use current-culture ToString, while the
                        // single-channel branch below uses the invariant culture.
                        sensingDataObjects.Add(new SensingData
                        {
                            DeviceID = _devices[deviceID].ID,
                            Source = key,
                            Channel = i.ToString(),
                            Value = lastMeasurements[key][i].Value.ToString(),
                            Type = lastMeasurements[key][i].Meta.Type,
                            Unit = lastMeasurements[key][i].Meta.Units,
                            IsValid = lastMeasurements[key][i].IsValid,
                            Timestamp = lastMeasurements[key][i].Timestamp,
                            Alarmed = alarmed
                        });
                    }
                }
                else if (lastMeasurements[key].Count == 1)
                {
                    // A single-channel source produces one record with no Channel set, and its
                    // alarm state is read from key ID+source+0. A source with zero values produces
                    // no record.
                    string channelKey = String.Format("{0}+{1}+{2}", _devices[deviceID].ID, key, 0);
                    if ((currentAlarms != null) && (currentAlarms.ContainsKey(channelKey)))
                    {
                        alarmed = currentAlarms[channelKey].AlarmCategory == AlarmCategory.Alarm;
                    }


                    SensingData sensingDataObj = new SensingData
                    {
                        DeviceID = _devices[deviceID].ID,
                        Source = key,
                        Value = lastMeasurements[key].First().Value.ToString(CultureInfo.InvariantCulture),
                        Type = lastMeasurements[key].First().Meta.Type.ToString(),
                        Unit = lastMeasurements[key].First().Meta.Units.ToString(),
                        IsValid = lastMeasurements[key].First().IsValid,
                        Timestamp = lastMeasurements[key].First().Timestamp,
                        Alarmed = alarmed
                    };
                    sensingDataObjects.Add(sensingDataObj);
                }
            }
            return sensingDataObjects;
        }

        /// <summary>
        /// Returns null when the device, its measurements, the source or the channel index is
        /// missing. Channel must be below the value count, so 2 values allow channels 0 and 1.
        /// </summary>
        public SensingData GetSingleLastReading(String deviceID, String Source, Int32 Channel)
        {
            if (!_devices.ContainsKey(deviceID))
            {
                return null;
            }
            var lastMeasurements = (_devices[deviceID] as Device).LastMeasurements;
            if (lastMeasurements == null)
            {
                return null;
            }

            if (!lastMeasurements.ContainsKey(Source))
            {
                return null;
            }

            if (lastMeasurements[Source].Count <= Channel)
            {
                return null;
            }


            SensingData sensingDataObj = new SensingData
            {
                DeviceID = _devices[deviceID].ID,
                Source = Source,
                Channel = Channel.ToString(),
                Value = lastMeasurements[Source][Channel].Value.ToString(),
                Type = lastMeasurements[Source][Channel].Meta.Type,
                Unit = lastMeasurements[Source][Channel].Meta.Units,
                IsValid = lastMeasurements[Source][Channel].IsValid,
                Timestamp = lastMeasurements[Source][Channel].Timestamp,
            };

            return sensingDataObj;
        }

        /// <summary>
        /// Each entry is the invariant-culture value, a space and MeasurementUtil's display text
        /// for the unit, followed by a comma; the final comma is then removed.
        /// </summary>
        private String GetMeasurementValueString(List<MeasuredValue> measurements)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var measurement in measurements)
            {
                sb.Append(string.Format("{0} {1},", measurement.Value.ToString(CultureInfo.InvariantCulture), MeasurementUtil.GetDisplayText(measurement.Meta.Units)));
            }

            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Loads settings through DeviceServiceSettings.Load(null), then overrides the receiver
        /// port from GlobalParameters.PassiveReceiverPort when that parses. A missing or bad value,
        /// or null settings, is swallowed and the loaded port is kept.
        /// </summary>
        internal void LoadSettings()
        {
            Settings = DeviceServiceSettings.Load(null);

            try
            {
                Settings.DataReceiverSettings.Port = Int32.Parse(GlobalParameters.Instance.PassiveReceiverPort);
            }
            catch (Exception)
            {
                // Port setting not available, continue to use default value
            }
        }

        /// <summary>
        /// Collects recipients from users who are admin (any case) or have device in their Assigned
        /// list, and whose AlarmNtf or EventNtf flag matches isAlarm. The addresses are then sent
        /// either as one JSON POST to the cloud endpoint or as one SMTP message. The method has no
        /// await, so it runs synchronously and the callers' Wait returns after sending.
        /// </summary>
        private async Task SendNtf(string body, string subject, string device = null, bool isAlarm = false)
        {
            List<string> mailAddresses = new List<string>();
            foreach (string user in PeldenorCoreService.Instance.UserMan.Users.Keys)
            {
                if ((user.ToLower() == "admin")
                    || ((PeldenorCoreService.Instance.UserMan.Users[user].Assigned != null)
                        && PeldenorCoreService.Instance.UserMan.Users[user].Assigned.Contains(device)))
                {
                    if (isAlarm ? PeldenorCoreService.Instance.UserMan.Users[user].Settings.AlarmNtf : PeldenorCoreService.Instance.UserMan.Users[user].Settings.EventNtf)
                    {
                        // Support ; and , seperated email address format.
                        foreach (var addr in PeldenorCoreService.Instance.UserMan.Users[user].Email.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct(System.StringComparer.OrdinalIgnoreCase).ToArray())
                        {
                            var email = addr.Trim();
                            if (Regex.IsMatch(email, @"^\S+@\S+$"))
                            {
                                mailAddresses.Add(email);
                            }
                        }
                    }
                }
            }

            if (mailAddresses.Count > 0)
            {
                // Addresses are de-duplicated case-insensitively across all users and joined with
                // semicolons; both send paths use this string.
                var mailAddressesStr = String.Join(";", mailAddresses.Distinct(System.StringComparer.OrdinalIgnoreCase).ToArray());
                try
                {
                    if (Settings.NtfServerSettings.UseCloudEmail)
                    {
                        var emailServiceData = new
                        {
                            From = "zalvatia-message@mailer.example",
                            To = mailAddressesStr,
                            Subject = subject,
                            Text = body,
                            OnBehalfOf = "no-reply@mailer.example"
                        };
                        var endpoint = SecureZone.Instance.EmailURL;

                        var client = new System.Net.Http.HttpClient();

                        // TLS 1.0, 1.1 and 1.2 are enabled process-wide through
                        // ServicePointManager before the request.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;


                        // The POST and the reply read block on Result. The reply must be JSON with
                        // Code and Result members, or the dynamic access throws into the outer
                        // catch, which logs it.
                        var response = client.PostAsJsonAsync(endpoint, emailServiceData).Result;

                        dynamic responseMessage = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                        var responseCode = responseMessage["Code"].Value;
                        var responseResult = responseMessage["Result"].Value;
                    }

                    else
                    {
                        try
                        {
                            using (var emailClient = new System.Net.Mail.SmtpClient(Settings.NtfServerSettings.Server, Settings.NtfServerSettings.Port))
                            {
                                emailClient.EnableSsl = Settings.NtfServerSettings.UseSSL;
                                emailClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                                emailClient.UseDefaultCredentials = false;
                                // Credentials are set only when a password is configured. The
                                // sender is the configured UserName, so a value that is not an
                                // address makes MailAddress throw into the logged catch.
                                if (!String.IsNullOrEmpty(Settings.NtfServerSettings.Password) && Settings.NtfServerSettings.Password.Length >= 0)
                                {
                                    System.Net.NetworkCredential basicCredential =
                                       new System.Net.NetworkCredential(Settings.NtfServerSettings.UserName, Settings.NtfServerSettings.Password);
                                    emailClient.Credentials = basicCredential;
                                }

                                // 5 * 60 * 1000 ms sets a five-minute SMTP timeout.
                                emailClient.Timeout = 5 * 60 * 1000;

                                MailMessage mail = new MailMessage();
                                mail.From = new MailAddress(Settings.NtfServerSettings.UserName);
                                mail.Subject = subject;
                                mail.Body = body;
                                // Recipients are split again from the joined string, and any part
                                // without @ is skipped.
                                foreach (string email in mailAddressesStr.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (email.Contains("@"))
                                    {
                                        mail.To.Add(email);
                                    }
                                }

                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                                emailClient.Send(mail);
                            }
                        }
                        catch (Exception ex)
                        {
                            PeldenorLogger.Instance.Error(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(ex.Message);
                }
            }
        }

        public bool SetDataReceiverSetttings(PassiveDataReceiverSettings request)
        {
            // Replaces the receiver settings, mirrors their type and port into GlobalParameters
            // and saves both stores. Any failure is logged and returns false, and steps that
            // already ran are not undone.
            try
            {
                Settings.DataReceiverSettings = request;

                GlobalParameters.Instance.PassiveReceiverProtocol = Settings.DataReceiverSettings.Type.ToString();
                GlobalParameters.Instance.PassiveReceiverPort = Settings.DataReceiverSettings.Port.ToString();

                GlobalParameters.Instance.Save();
                Settings.Save();
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return false;
            }
            return true;
        }

        public bool SetNtfServerSetttings(NotificationServerSettings request)
        {
            // Replaces the mail server settings used by SendNtf and saves them; a failure is
            // logged and returns false.
            try
            {
                Settings.NtfServerSettings = request;
                Settings.Save();
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return false;
            }
            return true;
        }

        public bool SetNtfSetttings(NotificationSettings request)
        {
            // Replaces the notification settings and saves them; a failure is logged and returns
            // false.
            try
            {
                Settings.NtfSettings = request;
                Settings.Save();
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return false;
            }
            return true;
        }

        public void FlagFirmUploaded(int type, string firmware)
        {
            // Only type 0 is handled, by setting the receiver's WWEDFirmware; other types are
            // ignored.
            if (type == 0)
            {
                _deviceNtfReceiver.WWEDFirmware = firmware;
            }
        }

        public List<string> GetLastAlarms()
        {
            List<string> lastAlarms = new List<string>();

            // Drains the queue, so the returned texts are removed and an immediate second call
            // returns an empty list.
            while (_currentAlarms.Count > 0)
            {
                string result;
                if (_currentAlarms.TryDequeue(out result))
                {
                    lastAlarms.Add(result);
                }
            }

            return lastAlarms;
        }

        /// <summary>
        /// Lists every measure point of every device as an anonymous object. Alias names fall back
        /// to the raw device ID and source, and Type and Unit come from a value conversion keyed
        /// "device-source-channel" when one matches.
        /// </summary>
        public List<Object> GetAliveMeasurementPoints()
        {
            List<Object> result = new List<Object>();
            foreach (var device in this.Devices.Values)
            {
                var points = device.GetMeasurePoints();
                var convertions = device.GetValueConversions();
                // Reset to null for each device. For a device that has conversions, it is looked
                // up again for every point.
                ValueConversion convertionEntry = null;
                var desc = DeviceManagement.Instance.GetDeviceAlias(device.ID);

                foreach (var p in points)
                {

                    // The channel alias is matched on the point's Source, so all channels of one
                    // source share the same alias name.
                    var chName = desc != null ? desc.AliasChannels.Where(o => o.Channel == p.Source).FirstOrDefault() : null;
                    var cKey = string.Format("{0}-{1}-{2}", p.Device, p.Source, p.Channel);
                    if (convertions != null && convertions.Count > 0)
                    {
                        convertionEntry = convertions.Where(c => c.Key == cKey).FirstOrDefault();
                    }

                    result.Add(new
                    {
                        DeviceID = p.Device,
                        Source = p.Source,
                        Channel = p.Channel,
                        DeviceAlias = desc != null ? desc.AliasName : p.Device,
                        ChannelAlias = chName != null ? chName.Alias : p.Source,
                        Type = convertionEntry != null ? convertionEntry.Type : p.Type,
                        Unit = convertionEntry != null ? convertionEntry.Unit : p.Unit,
                    });
                }
            }

            return result;
        }
    }
}
