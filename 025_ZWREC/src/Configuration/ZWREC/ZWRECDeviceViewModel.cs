/*
 * Drives one device over Modbus from the configuration UI. CreateVM reads the firmware and address
 * attributes, then a 2 s timer keeps calling AttachedEndDevices, which probes end-device addresses
 * 0–127 through the control register and publishes the resulting ConnectedDevices list through the
 * registered aggregator. The finished flag gates that polling: a tick starts a scan only when it
 * is true, a scan that reads no IP address leaves it false, RefreshData clears it when the proxy
 * or firmware version is missing, and Init sets it true again. lockObj guards ConnectedDevices and
 * the probe traffic against Dispose. Init builds the settings view model and may first rewrite the
 * device's IP address to match a local adapter.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.UISupport;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Peldenor.ZWRec;

namespace Peldenor.Configuration.ZWREC
{
    public class ZWRECDeviceViewModel : DeviceViewModel
    {
        #region Private Fields
        /// <summary>
        /// Name of the single settings view model; Init registers it under this string and
        /// UpdateDeviceName and RefreshDevice look it up by the same string, so all three must
        /// match.
        /// </summary>
        private const string deviceViewModelNameSettings = "Device Settings";
        /// <summary>
        /// Offset removed from the raw PAN ID register value in ReadPanId.
        /// </summary>
        private const int panIdOffset = 13106;
        private int disconnectWarningCounter = 0;
        /// <summary>
        /// True when no background scan is pending; see _timer_Elapsed for how it is cleared and
        /// Init for where it is set true again.
        /// </summary>
        private bool finished = true;
        /// <summary>
        /// Serialises changes to ConnectedDevices and each control-register write/read pair in
        /// AttachedEndDevices with the blanking done in Dispose.
        /// </summary>
        private readonly object lockObj = new object();
        #endregion

        #region Constructor
        public ZWRECDeviceViewModel(DeviceSettings ds)
            : base(ds)
        {
            CreateVM(ds);
        }

        public ZWRECDeviceViewModel(DeviceSettings ds, Logger.IUILogger iLog)
            : base(ds)
        {
            UILogger = iLog;
            CreateVM(ds);
        }

        /// <summary>
        /// Wraps an existing proxy; a DeviceSettings is built from its parameters and the given
        /// protocol, so CreateVM gets the same kind of input as with the other constructors.
        /// </summary>
        public ZWRECDeviceViewModel(CommunicationProxy proxy, ProtocolType protocolType, Logger.IUILogger iLog)
            : base(proxy)
        {
            UILogger = iLog;
            CreateVM(new DeviceSettings() { CommParams = proxy.CommunicationParams, Protocol = protocolType });
        }

        /// <summary>
        /// Order matters here: Proxy must already be set because the firmware register is read
        /// directly, and Children and ConnectedDevices must exist before StartTimer and
        /// AttachedEndDevices, which both fill ConnectedDevices.
        /// </summary>
        private void CreateVM(DeviceSettings ds)
        {
            this.AddAttributes("Connection", "ZW-REC");
            _deviceID = ds.GetDeviceID();
            this.Model = "ZWREC";

            ImageSource = string.Format("/Peldenor.DeviceManager;component/images/ZW-REC_s.jpg");
            HelpURL = string.Format(@"https://www.vendor.example/Manuals/manualpdf/M5546.pdf");
            SetUserManualAttribute("");

            GlobalSettingOption();

            // Read into a uint and converted by VersionManager for both the Firmware attribute and
            // DeviceVersion, which RefreshData later checks for null.
            uint appVersion;
            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_SYS_MAIN_APP_FW_VER, out appVersion);
            DeviceVersion = VersionManager.ConvertToVersion(appVersion);
            AddAttributes("Firmware", DeviceVersion.ToString());

            // The null-conditional chain leaves these attributes null instead of throwing when
            // there are no communication parameters.
            AddAttributes("Port/IP Address", this.Proxy?.CommunicationParams?.DeviceAddress);
            AddAttributes("Bus Address", this.Proxy?.CommunicationParams?.EndPointAddress.ToString());

            Children = new ObservableCollection<DeviceViewModel>();
            ConnectedDevices = new ConnectedDeviceCollection();
            StartTimer();
            // Starts the first scan right away instead of waiting for the first 2 s tick; the task
            // is not awaited, so CreateVM returns before the scan ends.
            AttachedEndDevices();
        }

        private System.Timers.Timer _timer;
        /// <summary>
        /// Each tick fires on a thread-pool thread every 2000 ms until StopTimer runs in Dispose.
        /// </summary>
        private void StartTimer()
        {
            _timer = new System.Timers.Timer();
            _timer.Interval = 2000d;
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }
        private void StopTimer()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }

        /// <summary>
        /// Picks Modbus TCP framing for TCPCommParams and Modbus RTU framing for every other
        /// parameter type; the result is always true.
        /// </summary>
        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            this.Proxy = new CommunicationProxy(ds.CommParams);
            this.Proxy.BusAddress = ds.CommParams.EndPointAddress;

            if (ds.CommParams is TCPCommParams)
            {
                this.Proxy.SetEncoder(new ModbusTCPIPEncoder());
                this.Proxy.SetAssembler(new ModbusTCPFrameAssembler());
            }
            else
            {
                this.Proxy.SetEncoder(new ModbusRTUEncoder());
                this.Proxy.SetAssembler(new ModbusRTUFrameAssembler());
            }

            return true;
        }

        /// <summary>
        /// Task.Run unwraps the Task&lt;bool&gt; from AttachedEndDevices, so finished becomes that
        /// scan's result. True lets the next tick scan again; false (no IP address read) stops
        /// polling until Init resets it. finished is cleared inside the task, so later ticks skip
        /// while the scan runs.
        /// </summary>
        private async void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (finished)
            {
                finished = await Task.Run(() =>
                {
                    finished = false;
                    return AttachedEndDevices();
                });
            }
        }

        private void KeepAlive()
        {
            ushort controlValue;
            Proxy.Read(ZWRECModbusRegisters.CONTROL_REGISTER, out controlValue);
        }

        /// <summary>
        /// Probes addresses 0–127 the same way AttachedEndDevices does. For each address that
        /// reports bit 0x80 or 0x200 and has no child yet, it creates an end-device view model by
        /// reflection and adds it to Children.
        /// </summary>
        public void EnumerateEndDevices()
        {
            for (int i = 0; i < 128; i++)
            {
                // The probe writes i + 256 and reads the control register back; for address 5 the
                // value written is 261 (0x105). If either call fails, that address is skipped.
                if (Proxy.Write(ZWRECModbusRegisters.CONTROL_REGISTER, (ushort)(i + 256)) == (int)ProtocolError.ERR_NONE &&
                    Proxy.Read(ZWRECModbusRegisters.CONTROL_REGISTER, out ushort res) == (int)ProtocolError.ERR_NONE)
                {
                    if ((res & 0x80) > 0 || (res & 0x200) > 0)
                    {
                        if (Children != null)
                        {
                            // Children are matched by DeviceID, which holds the address as a
                            // decimal string.
                            if (Children.FirstOrDefault(vm => vm.DeviceID == i.ToString()) == null)
                            {
                                try
                                {
                                    // The path is three directories above the application base
                                    // directory plus build and the DLL name; a base of C:\a\b\c\d\
                                    // resolves to the file in C:\a\build\.
                                    string mPath = System.IO.Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\")) + @"build\Peldenor.SmartSensor.dll";
                                    var assembly = Assembly.LoadFile(mPath);

                                    // The first type whose name contains DeviceViewModel is used;
                                    // First throws when there is none, and the catch below logs
                                    // that.
                                    Type endDeviceConfVMType = assembly
                                        .GetTypes()
                                        .First(t => t.Name.Contains("DeviceViewModel"));

                                    // The loaded type needs a constructor that takes this view
                                    // model and the logger, in that order.
                                    DeviceViewModel endDeviceViewModel = Activator.CreateInstance(endDeviceConfVMType, args: new object[] { this, UILogger}) as DeviceViewModel;
                                    endDeviceViewModel.Model = "End Device";
                                    endDeviceViewModel.ImageSource = string.Format("/Peldenor.DeviceManager;component/images/ZW-ED_s.jpg");
                                    endDeviceViewModel.DeviceID = i.ToString();

                                    // Children is bound to the UI, so the connected flag and the
                                    // add run on the dispatcher thread; BeginInvoke only queues
                                    // them, so the child appears after this loop has moved on.
                                    Application.Current.Dispatcher.BeginInvoke(
                                        new Action(() =>
                                        {
                                            endDeviceViewModel.IsConnected = true;
                                            Children.Add(endDeviceViewModel);
                                            UILogger.LogInformation("EnumerateEndDevices", $"{Model}({this.DeviceID}) connected end device: Model ({endDeviceViewModel.Model}), end address ({endDeviceViewModel.DeviceID})");
                                        }));
                                }
                                catch (Exception ex)
                                {
                                    // A failure for one address is logged and the loop goes on
                                    // with the next one.
                                    UILogger.LogError("EnumerateEndDevices", $"\r\n{ex?.Message}\r\n{ex?.StackTrace}");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ConnectedDevices from scratch: first a host entry with DeviceId -1, then one
        /// entry named [Taken] per address 0–127 whose control-register probe shows bit 0x80 or
        /// 0x200. It returns false without touching the list when no IP address can be read, and
        /// through finished that also stops the timer polling.
        /// </summary>
        public async Task<bool> AttachedEndDevices()
        {
            return await Task.Run(() =>
            {
                string ip = ReadIPAddress();
                if (string.IsNullOrEmpty(ip))
                    return false;

                int panId = ReadPanId();

                // Clearing and adding the host entry happen under one lock, so Dispose cannot run
                // between them.
                lock (lockObj)
                {
                    ConnectedDevices.Clear();
                    ConnectedDevices.Add(new ConnectedDevices()
                    {
                        Host = true,
                        IPAddress = ip ?? "",
                        PanId = panId,
                        DeviceId = (-1),
                    });
                }

                // Connected to host by default
                for (int i = 0; i < 128; i++)
                {
                    // The lock is taken once per address and covers the probe write/read pair and
                    // the add, so Dispose waits for at most one address, not all 128.
                    lock (lockObj)
                    {
                        if (Proxy.Write(ZWRECModbusRegisters.CONTROL_REGISTER, (ushort)(i + 256)) == (int)ProtocolError.ERR_NONE &&
                            Proxy.Read(ZWRECModbusRegisters.CONTROL_REGISTER, out ushort res) == (int)ProtocolError.ERR_NONE)
                        {
                            if ((res & 0x80) > 0 || (res & 0x200) > 0)
                            {
                                // Entries are matched by DeviceId; the host entry's -1 never
                                // matches an address in 0–127.
                                if (ConnectedDevices.Where(qq => qq.DeviceId.Equals(i)).Select(ss => ss).FirstOrDefault() == null)
                                {
                                    {
                                        try
                                        {
                                            ConnectedDevices.Add(new ConnectedDevices()
                                            {
                                                Host = true,
                                                IPAddress = ip,
                                                PanId = panId,
                                                DeviceId = i,
                                                DeviceName = "[Taken]",
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            UILogger.LogError("AttachedEndDevices", $"\r\n{ex?.Message}\r\n{ex?.StackTrace}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Subscribers receive the whole rebuilt collection; nothing is published until
                // RegisterMessageEventAggregator sets the aggregator.
                messageAggregator?.Publish(ConnectedDevices);
                return true;
            });
        }

        /// <summary>
        /// Reads four bytes and formats them in array order as dotted decimal, so {192,168,1,200}
        /// gives 192.168.1.200. A null read gives an empty string, which AttachedEndDevices treats
        /// as no device address.
        /// </summary>
        public string ReadIPAddress()
        {
            byte[] addr;
            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_ENET_IP_ADDR, out addr, 4);
            if (addr == null) return string.Empty;
            return string.Format("{0}.{1}.{2}.{3}", addr[0], addr[1], addr[2], addr[3]);
        }

        /// <summary>
        /// Same four-byte read and formatting as ReadIPAddress, taken from the subnet mask
        /// register.
        /// </summary>
        public string ReadSubNetMask()
        {
            byte[] addr;
            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_ENET_SUBNET_ADDR, out addr, 4);
            if (addr == null) return string.Empty;
            return string.Format("{0}.{1}.{2}.{3}", addr[0], addr[1], addr[2], addr[3]);
        }

        /// <summary>
        /// Same four-byte read and formatting as ReadIPAddress, taken from the gateway register.
        /// </summary>
        public string ReadGateWay()
        {
            byte[] addr;
            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_ENET_GATEWAY_ADDR, out addr, 4);
            if (addr == null) return string.Empty;
            return string.Format("{0}.{1}.{2}.{3}", addr[0], addr[1], addr[2], addr[3]);
        }

        /// <summary>
        /// Returns the raw register minus panIdOffset, so a raw 13110 gives 4; a raw value below
        /// the offset gives a negative PAN ID.
        /// </summary>
        public int ReadPanId()
        {
            ushort panId;
            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_JENNIC_PANID, out panId);
            return panId - panIdOffset;
        }

        /// <summary>
        /// Returns false when the proxy is not connected. Otherwise it may rewrite the device
        /// address and reboot the device, then replaces DeviceConfigurableViewModels with a new
        /// list holding one settings view model and shows it. That view model's constructor reads
        /// the IP address, mask, gateway and PAN ID from the device.
        /// </summary>
        public override bool Init()
        {
            if (!Proxy.IsConnected) return false;

            DeviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();

            IsConnected = true;

            SetAPIPAAddress();

            DeviceConfigurableViewModels.Add(new ZWRECSettingViewModel(this)
            {
                Name = deviceViewModelNameSettings,
            });

            SwitchViewModel(deviceViewModelNameSettings);

            // Re-enables the timer polling that a failed scan or RefreshData may have stopped.
            finished = true;

            PeldenorSFGlobalSettings.Instance.DisplayUnitOptions = false;

            return true;
        }

        /// <summary>
        /// Handles each IP-enabled adapter whose description contains one of two fixed strings. It
        /// compares the first three octets of the adapter's first IP address with the device's IP;
        /// when they differ, it writes a device IP on the adapter's subnet with 100 as the last
        /// octet and requests a reboot.
        /// </summary>
        private void SetAPIPAAddress()
        {
            ManagementClass networkClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection instances = networkClass.GetInstances();

            try
            {
                foreach (var iter in instances)
                {
                    if ((bool)iter["IPEnabled"] == true)
                    {
                        string name = iter["Description"].ToString();
                        if (name.Contains("ASIX AX88179") || name.Contains("Realtek USB GBE"))
                        {
                            // Only the adapter's first address is used, and it must be dotted IPv4
                            // text for the byte parsing below.
                            string[] ipAddr1 = (string[])iter["IPAddress"];

                            string[] lhs = ipAddr1[0].Split('.');
                            byte byte1 = byte.Parse(lhs[0]);
                            byte byte2 = byte.Parse(lhs[1]);
                            byte byte3 = byte.Parse(lhs[2]);

                            byte[] user;
                            Proxy.Read(ZWRECModbusRegisters.MODBUS_REG_ENET_IP_ADDR, out user, 4);

                            if (ipAddr1 == null)
                                return;

                            // The device already shares the adapter's first three octets, so
                            // nothing is changed.
                            if (user[0] == byte1 && user[1] == byte2 && user[2] == byte3) return;

                            byte[] bytesAP = new byte[] {
                                100,
                                byte3,
                                byte2,
                                byte1
                            };
                            // The reboot is requested only after the address write succeeds, by
                            // writing 1 to the reset register as UpdateNetwork also does.
                            if (Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_ENET_IP_ADDR, bytesAP) == (int)ProtocolError.ERR_NONE)
                            {
                                uint rebootDevice = 0x01;
                                Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_SYS_ZWREC_RESET, rebootDevice);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during adapter enumeration or parsing is shown in a message box,
                // and the remaining adapters are not processed.
                MessageBox.Show(string.Format("Failed to set IP address for ZWREC. Reason: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes 0x80 plus the end-device address to the control register; address 3 gives 0x83.
        /// </summary>
        public void WakeUpDeviceForConfig(ushort deviceID)
        {
            ushort wakeUpDevice = (ushort)(0x80 + deviceID);
            Proxy.Write(ZWRECModbusRegisters.CONTROL_REGISTER, wakeUpDevice);
        }
        /// <summary>
        /// True when bit 0x80 is set in the control register read back; the raw value is logged on
        /// each call.
        /// </summary>
        public bool QueryWakeUpStatus(ushort deviceID)
        {
            ushort deviceRegister;
            Proxy.Read(ZWRECModbusRegisters.CONTROL_REGISTER, out deviceRegister);
            UILogger.LogInformation("QueryWakeUpStatus", $"ZWRECModbusRegisters.CONTROL_REGISTER Status: {deviceRegister}");
            if ((deviceRegister & 0x80) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes 0x100 plus the address, the same value form the enumeration probes use; it
        /// returns true whatever the write returns.
        /// </summary>
        public bool TargetEndDevice(ushort deviceID)
        {
            Proxy.Write(ZWRECModbusRegisters.CONTROL_REGISTER, (ushort)(deviceID + 0x100));
            return true;
        }

        /// <summary>
        /// Besides updating IsConnected, this clears finished when there is no proxy or no firmware
        /// version, which halts timer scans until Init runs.
        /// </summary>
        public override void RefreshData()
        {
            if (this.Proxy == null)
            {
                UILogger.LogInformation("ZWREC", "Proxy is null");
                finished = false;
                return;
            }

            IsConnected = this.Proxy.IsConnected;
            if (this.DeviceVersion == null)
            {
                finished = false;
                return;
            }
        }

        /// <summary>
        /// Before Init, DeviceConfigurableViewModels is null, so only ModelName changes.
        /// </summary>
        public override void UpdateDeviceName(string name)
        {
            ModelName = name;
            ZWRECSettingViewModel cvm = DeviceConfigurableViewModels?
                .Where(qq => qq.Name.Equals(deviceViewModelNameSettings)).FirstOrDefault() as ZWRECSettingViewModel;

            if (cvm != null)
            {
                cvm.Title = name;
            }
        }

        /// <summary>
        /// Identifies the device by a successful control-register read on a connected proxy.
        /// </summary>
        public override bool IsMe()
        {
            if (this.Proxy == null || !this.Proxy.IsConnected)
                return false;

            ushort rg;
            return (Proxy.Read(ZWRECModbusRegisters.CONTROL_REGISTER, out rg) == (int)ProtocolError.ERR_NONE);
        }

        /// <summary>
        /// Marks the settings view model busy around Init and clears the flag on both outcomes.
        /// </summary>
        public override bool RefreshDevice()
        {
            var item = DeviceConfigurableViewModels
                .Where(qq => qq.Name.Equals(deviceViewModelNameSettings))
                .Select(ss => ss)
                .FirstOrDefault() as ZWRECSettingViewModel;

            if (item != null) item.IsBusy = true;

            if (Init())
            {
                if (item != null) item.IsBusy = false;
                return true;
            }

            if (item != null) item.IsBusy = false;

            return false;
        }

        /// <summary>
        /// Deselects the children and blanks the IP address of every ConnectedDevices entry under
        /// the lock. It publishes that list before it stops the timer and disposes the base.
        /// </summary>
        public override void Dispose()
        {
            foreach (var vm in Children)
            {
                vm.HandleDeselectEvent();
            }
            lock (lockObj)
            {
                foreach (var d in ConnectedDevices)
                {
                    d.IPAddress = string.Empty;
                }
            }
            messageAggregator?.Publish(ConnectedDevices);

            StopTimer();
            base.Dispose();
        }

        /// <summary>
        /// Null until RegisterMessageEventAggregator is called; every publish uses ?., so
        /// publishing is skipped until then.
        /// </summary>
        private MessageEventAggregator<ConnectedDeviceCollection> messageAggregator;
        public override void RegisterMessageEventAggregator(MessageEventAggregator<ConnectedDeviceCollection> aggregator)
        {
            messageAggregator = aggregator;
        }
        #endregion
    }
}
