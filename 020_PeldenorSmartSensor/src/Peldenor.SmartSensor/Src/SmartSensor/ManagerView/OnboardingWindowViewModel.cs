/*
 * Backs an onboarding wizard that picks a network ID (0–15) and a device ID (0–127) for a device
 * and writes them to it. From construction, a timer ticks every 2 s and rebuilds both ID lists on
 * the UI dispatcher from the device view model's connected devices. Polling stops when a network
 * with an IP address is found, after 60 s, or when Next is called. Selecting a network rebuilds
 * the device list and selects its first entry. FinishWizard packs the two IDs into the switches
 * register, renames the device and triggers a power reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

namespace Peldenor.Configuration.SmartSensor
{
    public class OnboardingWindowViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// Sizes of the two ID lists; they match the 4-bit and 7-bit masks used when the IDs are
        /// packed in WriteDeviceSwitchInfo.
        /// </summary>
        private const int nidSize = 16;
        private const int deviceIdSize = 128;

        /// <summary>
        /// The timer drives polling, and the stopwatch, started alongside it, bounds polling to 60
        /// s.
        /// </summary>
        private System.Timers.Timer _timer;
        System.Diagnostics.Stopwatch watch;

        private string _imagePath;
        private string _deviceName;
        private string _model;
        private bool _newChanged;

        private bool _autoPanIDAssigned;
        private bool _showFoundZWREC;
        private bool _showTimeoutZWREC;

        private SortableObservableCollection<NetworkIDInfo> _netWorkIds;
        private NetworkIDInfo _selectedNetworkId;

        private SortableObservableCollection<DeviceIDInfo> _deviceIds;
        private DeviceIDInfo _selectedDeviceId;

        private bool _nidIsOpen;
        private bool _didIsOpen;

        public string ImagePath
        {
            get { return _imagePath; }
            set { SetProperty(ref _imagePath, value); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }

        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public bool NewChanged
        {
            get { return _newChanged; }
            set { SetProperty(ref _newChanged, value); }
        }

        /// <summary>
        /// Backed by _autoPanIDAssigned; set true when a network is found, on timeout, or by Next.
        /// </summary>
        public bool FoundZWREC
        {
            get { return _autoPanIDAssigned; }
            set { SetProperty(ref _autoPanIDAssigned, value); }
        }

        public bool ShowFoundZWREC
        {
            get { return _showFoundZWREC; }
            set { SetProperty(ref _showFoundZWREC, value); }
        }

        public bool ShowTimeoutZWREC
        {
            get { return _showTimeoutZWREC; }
            set { SetProperty(ref _showTimeoutZWREC, value); }
        }

        public SortableObservableCollection<NetworkIDInfo> NetworkIds
        {
            get { return _netWorkIds; }
            set { SetProperty(ref _netWorkIds, value); }
        }

        public NetworkIDInfo SelectedNetworkId
        {
            get { return _selectedNetworkId; }
            // Besides storing the value, closes the network drop-down and rebuilds DeviceIds,
            // which also replaces SelectedDeviceId with the new list's first entry.
            set { SetProperty(ref _selectedNetworkId, value); NidIsOpen = false; PopulateDeviceIds(); }
        }

        public SortableObservableCollection<DeviceIDInfo> DeviceIds
        {
            get { return _deviceIds; }
            set { SetProperty(ref _deviceIds, value); }
        }

        public DeviceIDInfo SelectedDeviceId
        {
            get { return _selectedDeviceId; }
            set { SetProperty(ref _selectedDeviceId, value); DidIsOpen = false; }
        }

        public bool NidIsOpen
        {
            get { return _nidIsOpen; }
            set { SetProperty(ref _nidIsOpen, value); }
        }

        public bool DidIsOpen
        {
            get { return _didIsOpen; }
            set { SetProperty(ref _didIsOpen, value); }
        }

        public string Title
        {
            get { return "Device (" + DeviceName + ") Onboarding Wizard"; }
        }

        public bool IsWizardFinished { get; set; }
        public OnboardingWindowViewModel(DeviceViewModel dvm) : base(dvm)
        {
            ImagePath = "/Peldenor.DeviceManager;component/images/refId.png";

            DeviceName = dvm.ModelName;
            Model = dvm.Model;

            if (!FoundZWREC)
            {
                _timer = new System.Timers.Timer();
                _timer.Interval = 2000;
                _timer.Elapsed += _timer_Elapsed;
                _timer.Start();
            }

            watch = System.Diagnostics.Stopwatch.StartNew();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The timeout flags are set
        /// there, but the list rebuild, which replaces bound collections, is sent to the UI
        /// dispatcher.
        /// </summary>
        private async void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (watch.ElapsedMilliseconds > 60000)
            {
                _timer.Stop();

                ShowTimeoutZWREC = true;
                FoundZWREC = true;
                return;
            }

            // Every tick rebuilds both lists and reselects their first entries, so the user's
            // choice is replaced until polling stops.
            await System.Windows.Application.Current?.Dispatcher.BeginInvoke(new EventHandler((o, a) =>
            {
                PopulateNetworkIds();
                PopulateDeviceIds();
            }), null, null);
        }

        /// <summary>
        /// Ends polling: marks the search as done, hides both banners, and stops and disposes the
        /// timer. Errors from stopping or disposing are ignored.
        /// </summary>
        public void Next()
        {
            FoundZWREC = true;
            ShowFoundZWREC = false;
            ShowTimeoutZWREC = false;

            if (_timer != null)
            {
                try
                {
                    _timer.Stop();
                    _timer.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds one entry per device ID for the selected network and names the IDs already used
        /// by a connected device on that network. Free IDs get the lowest positions, then used
        /// ones, each group in ascending ID order. Example: with IDs 0 and 3 used, IDs 1, 2 and
        /// 4–127 get positions 0–125, and IDs 0 and 3 get 126 and 127.
        /// </summary>
        private void PopulateDeviceIds()
        {
            // With no network selected, the old device list is left as it is.
            if (SelectedNetworkId == null)
            {
                IsWizardFinished = false;
                return;
            }

            DeviceIds = new SortableObservableCollection<DeviceIDInfo>();

            // If DeviceVM or its device list is null, this stays null and every ID is shown as
            // free.
            List<ConnectedDevices> connDeviceList = base.DeviceVM?.ConnectedDevices?.Where(qq => qq.PanId.Equals(SelectedNetworkId?.ID)).Select(ss => ss)?.ToList();

            int existPos = 0;
            for (int i = 0; i < deviceIdSize; i++)
            {
                // Only the first device with this ID is used.
                ConnectedDevices conn = connDeviceList?.Where(qq => qq.DeviceId.Equals(i)).Select(ss => ss)?.FirstOrDefault();
                
                if (conn == null)
                {
                    DeviceIds.Add(new DeviceIDInfo() { ID = i, DeviceName = string.Empty });
                }
                else
                {
                    DeviceIds.Add(new DeviceIDInfo() { ID = conn.DeviceId, DeviceName = conn.DeviceName});
                }
                
            }

            DeviceIds.Where(qq => string.IsNullOrEmpty(qq.DeviceName))?.Select(ss => ss)?.ToList().ForEach(ee => ee.Position = existPos++);
            DeviceIds.Where(qq => !string.IsNullOrEmpty(qq.DeviceName))?.Select(ss => ss)?.ToList().ForEach(ee => ee.Position = existPos++);
            
            DeviceIds.Sort(dd => dd.Position);
            SelectedDeviceId = DeviceIds[0];
        }

        /// <summary>
        /// Builds 16 entries, one per network ID. IDs with a connected device that has an IP
        /// address get the lowest positions in ascending order, and the rest follow. Finding such a
        /// device marks the search found, shows the found banner and stops the timer. Example: if
        /// only PAN 5 has an IP, it gets position 0, and IDs 0–4 and 6–15 get positions 1–15.
        /// </summary>
        private void PopulateNetworkIds()
        {
            NetworkIds = new SortableObservableCollection<NetworkIDInfo>();

            int existPos = 0;
            for (int i = 0; i < nidSize; i++)
            {
                ConnectedDevices connected = DeviceVM?.ConnectedDevices?.Where(qq => !string.IsNullOrEmpty(qq.IPAddress) && qq.PanId == i).Select(ss => ss)?.FirstOrDefault();
                if (connected != null)
                {
                    NetworkIds.Add(new NetworkIDInfo() { Position = existPos++, ID = connected.PanId, IP = connected.IPAddress});
                    FoundZWREC = true;
                    ShowFoundZWREC = true;
                    _timer.Stop();
                }
                else
                {
                    NetworkIds.Add(new NetworkIDInfo() { ID = i, IP = string.Empty });
                }                    
            }

            NetworkIds.Where(qq => string.IsNullOrEmpty(qq.IP))?.Select(ss => ss)?.ToList().ForEach(ee => ee.Position = existPos++);
            NetworkIds.Sort(ss => ss.Position);
            // The setter also rebuilds DeviceIds for this network.
            SelectedNetworkId = NetworkIds[0];
        }

        public void FinishWizard()
        {
            // Set before the write; WriteDeviceSwitchInfo clears it again when no network is
            // selected.
            IsWizardFinished = true;
            WriteDeviceSwitchInfo();
        }

        private void WriteDeviceSwitchInfo()
        {
            if (SelectedNetworkId == null)
            {
                IsWizardFinished = false;
                return;
            }

            // The network ID goes in bits 8–11 and the device ID in bits 0–6, and the
            // BitFieldUInt16.Bit9 flag is ORed in. Example: network 3 and device 5 give 0x300 |
            // 0x005 = 0x305 before the flag.
            ushort nwIDdevIDSwitch = (ushort)((SelectedNetworkId.ID & 0xf) << 8);
            nwIDdevIDSwitch |= (ushort)(SelectedDeviceId.ID & 0x7f);
            nwIDdevIDSwitch |= BitFieldUInt16.Bit9;

            DeviceVM.UILogger.LogInformation("WriteDeviceSwitchInfo", string.Format("Switch Info: {0}", nwIDdevIDSwitch));
            // The register is written before the rename and before the power reset that ends this
            // method.
            DeviceVM.Proxy.Write(SS_Modbus_ZW_Extension_Register.SWITCHES, nwIDdevIDSwitch);

            DeviceVM.UpdateDeviceName(DeviceName);
            DeviceVM.ModelName = DeviceName;

            (DeviceVM as SmartSensorDeviceViewModel).ResetAndRefresh(SmartSensor_Triggers.POWER_RESET);
        }

        /// <summary>
        /// Does the same rebuild as a timer tick, but on the caller's thread and without the 60 s
        /// check.
        /// </summary>
        public void RefreshConnectedDevices()
        {
            PopulateNetworkIds();
            PopulateDeviceIds();
        }
    }

    /// <summary>
    /// One selectable network ID; Position is the sort key set by PopulateNetworkIds.
    /// </summary>
    public class NetworkIDInfo : ViewModel
    {
        private int _position;
        private int _id;
        private string _ip;
        private string _itemDisplay;

        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        public int ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string IP
        {
            get { return _ip; }
            set { SetProperty(ref _ip, value); }
        }

        public string ItemDisplay
        {
            // Recomputed from ToString on every read, giving "ID - IP" when an IP is known and the
            // bare ID otherwise.
            get { return _itemDisplay = ToString(); }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(IP))
                return string.Format("{0} - {1}", ID, IP);
            else
                return ID.ToString();
        }
    }

    /// <summary>
    /// One selectable device ID; DeviceName is filled only when a connected device already uses the
    /// ID on the selected network.
    /// </summary>
    public class DeviceIDInfo : ViewModel
    {
        private int _position;
        private int _id;
        private string _deviceName;
        private string _itemDisplay;

        public bool Enabled
        {
            // True only for IDs with no device name, that is, IDs not yet used on the selected
            // network.
            get
            {
                if (!string.IsNullOrEmpty(DeviceName))
                    return false;
                else
                    return true;
            }
        }

        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        public int ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }

        public string ItemDisplay
        {
            get { return _itemDisplay = ToString(); }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DeviceName))
                return string.Format("{0} - {1}", ID, DeviceName);
            else
                return ID.ToString();
        }
    }
}
