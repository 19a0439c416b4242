/*
 * Backs the device's network settings page. The constructor reads the current IP address, subnet
 * mask, gateway and PAN ID through the device view model and lists the local Ethernet adapters.
 * Choosing an adapter suggests a device address on that adapter's subnet. UpdateNetwork writes the
 * address, mask and gateway to Modbus registers and then requests a reboot, and PingDeviceIP
 * checks whether the entered address answers. Editing any address field calls ResetStatus, which
 * clears the ping result, update message and busy flag left from an earlier value.
 */
using System;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;

using Peldenor.Sensor.CommLib;
using Peldenor.UISupport;
using Peldenor.ZWRec;

namespace Peldenor.Configuration.ZWREC
{
    public class ZWRECSettingViewModel : ConfigurableViewModel
    {
        #region Private Fields
        /// <summary>
        /// Values that ResetDefault fills in and writes to the device.
        /// </summary>
        string defaultRecIP = "192.168.1.200";
        string defaultRecNetworkMask = "255.255.255.0";
        string defaultRecGateway = "192.168.1.1";

        /// <summary>
        /// PingDeviceIP puts awesomeCheck or awesomeCross into PingStatus, and ResetStatus clears
        /// it.
        /// </summary>
        private const string awesomeRefresh = "\uf021";
        private const string awesomeCheck = "\uf00c";
        private const string awesomeCross = "\uf00d";
        #endregion

        #region Constructor
        public ZWRECSettingViewModel(DeviceViewModel vm)
            : base(vm)
        {
            var zwrecVM = vm as ZWRECDeviceViewModel;
            ZIPAddress = zwrecVM.ReadIPAddress();
            ZIPAddress.Split('.');
            URL = new Uri("http://" + ZIPAddress + "/readings.html");
            NetworkMask = zwrecVM.ReadSubNetMask();

            Gateway = zwrecVM.ReadGateWay();
            ResetStatus();

            // Already offset by ReadPanId.
            PanId = zwrecVM.ReadPanId();

            Title = vm.ModelName + " - Update Network Settings";

            // AvailableUserNetworks stays null until this runs.
            LocalIPNetwork();
        }
        #endregion

        #region UI Bindings`
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _ipAddress;
        /// <summary>
        /// Address of the chosen host adapter; only SelectedUserNetwork sets it.
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value); }
        }

        /// <summary>
        /// Address the device should get. Besides UI edits, it is set from the device, by
        /// SelectedUserNetwork and by ResetDefault, and each set goes through ResetStatus.
        /// </summary>
        private string _zipAddress;
        public string ZIPAddress
        {
            get => _zipAddress;
            set
            {
                SetProperty(ref _zipAddress, value);
                ResetStatus();
            }
        }

        private string _gateway;
        public string Gateway
        {
            get => _gateway;
            set {
                SetProperty(ref _gateway, value);
                ResetStatus();
            }
        }

        private string _updateStatus;
        public string UpdateStatus
        {
            get => _updateStatus;
            set => SetProperty(ref _updateStatus, value);
        }

        private Visibility _errorVisible = Visibility.Collapsed;
        public Visibility ErrorVisible
        {
            get => _errorVisible;
            set => SetProperty(ref _errorVisible, value);
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        private string _networkMask;
        public string NetworkMask
        {
            get { return _networkMask; }
            set
            {
                SetProperty(ref _networkMask, value);
                ResetStatus();
            }
        }

        private System.Uri _url;
        public System.Uri URL
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        private int _panId;
        public int PanId
        {
            get { return _panId; }
            set { SetProperty(ref _panId, value); }
        }

        public ObservableObjectCollection<NetworkInterfaceInformation> AvailableUserNetworks { get; set; }


        private NetworkInterfaceInformation _selectedUserNetwork;
        public NetworkInterfaceInformation SelectedUserNetwork
        {
            get => _selectedUserNetwork;
            set
            {
                SetProperty(ref _selectedUserNetwork, value);

                IPAddress = value.IPv4Address;

                string[] spiltIP = IPAddress.Split('.');

                int forthDigit = int.Parse(spiltIP[3]);
                forthDigit = (forthDigit == 200) ? forthDigit + 1 : 200;

                ZIPAddress = $"{spiltIP[0]}.{spiltIP[1]}.{spiltIP[2]}.{forthDigit}";
                NetworkMask = value.SubnetMask;

                // Without an adapter gateway, .1 on the suggested subnet is used, for example
                // 10.0.0.1.
                if (string.IsNullOrEmpty(value.Gateway))
                {
                    spiltIP = ZIPAddress.Split('.');
                    Gateway = $"{spiltIP[0]}.{spiltIP[1]}.{spiltIP[2]}" + ".1";
                }
                else
                    Gateway = value.Gateway;

                BackgroundColor = "White";
                ResetStatus();
            }
        }

        private string _backgroundColor;
        public string BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        private string _pingStatus;
        public string PingStatus
        {
            get => _pingStatus;
            set => SetProperty(ref _pingStatus, value);
        }

        private string _pingToolTip;
        public string PingToolTip
        {
            get => _pingToolTip;
            set => SetProperty(ref _pingToolTip, value);
        }

        private Visibility _homeVisible;
        public Visibility HomeVisible
        {
            get => _homeVisible;
            set => SetProperty(ref _homeVisible, value);
        }

        /// <summary>
        /// Lists only interfaces that are up, support IPv4 and are typed Ethernet, so wireless and
        /// loopback interfaces are left out.
        /// </summary>
        private void LocalIPNetwork()
        {
            NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();

            AvailableUserNetworks = new ObservableObjectCollection<NetworkInterfaceInformation>();

            foreach (NetworkInterface network in allNetworkInterfaces)
            {
                if (network.OperationalStatus == OperationalStatus.Up && network.Supports(NetworkInterfaceComponent.IPv4) && SupportedEthernetType(network.NetworkInterfaceType))
                {
                    AvailableUserNetworks.Add(new NetworkInterfaceInformation()
                    {
                        NetworkInterface = network
                    });
                }
            }
        }

        private bool SupportedEthernetType(NetworkInterfaceType type)
        {
            return type == NetworkInterfaceType.Ethernet;
        }

        #endregion

        #region UI Events Handler
        /// <summary>
        /// After an OK confirmation, writes the IP address, the mask and an optional gateway, then
        /// writes 1 to the reset register to reboot the device. A failed write or an unparsable
        /// octet lands in the catch and shows the failure message; Cancel changes nothing.
        /// </summary>
        public void UpdateNetwork()
        {
            ResetStatus();
            if (MessageBox.Show("Are you sure to change the ZW-Rec network settings?", "ZW-Rec network settings", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    UpdateStatus = string.Empty;

                    string[] addr = ZIPAddress.Split('.');
                    byte[] nadx;
                    nadx = new byte[4] { byte.Parse(addr[3]), byte.Parse(addr[2]), byte.Parse(addr[1]), byte.Parse(addr[0]) };
                    int err = DeviceVM.Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_ENET_IP_ADDR, nadx);
                    if (err != (int)Sensor.ProtocolError.ERR_NONE)
                        throw new Exception();

                    addr = NetworkMask.Split('.');
                    nadx = new byte[4] { byte.Parse(addr[3]), byte.Parse(addr[2]), byte.Parse(addr[1]), byte.Parse(addr[0]) };
                    err = DeviceVM.Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_ENET_SUBNET_ADDR, nadx);
                    if (err != (int)Sensor.ProtocolError.ERR_NONE)
                        throw new Exception();

                    // The gateway is written only when it is non-empty and accepted by
                    // NetworkRule; otherwise err still holds the mask write result and the update
                    // goes on without a gateway.
                    if (!string.IsNullOrEmpty(Gateway))
                    {
                        if ((new NetworkRule()).Validate(Gateway, null).IsValid == true)
                        {
                            addr = Gateway.Split('.');
                            nadx = new byte[4] { byte.Parse(addr[3]), byte.Parse(addr[2]), byte.Parse(addr[1]), byte.Parse(addr[0]) };
                            err = DeviceVM.Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_ENET_GATEWAY_ADDR, nadx);
                        }
                    }

                    if (err == (int)Sensor.ProtocolError.ERR_NONE)
                    {
                        UpdateStatus = "IP Address Changed.  Please wait for the device reboots.\r\nPress the Reconnections button to reconnect the device as needed...";
                        // IsBusy stays true until ResetStatus runs, for example on the next edit
                        // or ping.
                        IsBusy = true;
                    }
                    else
                        throw new Exception();

                    // Reached only after every address write succeeded, because any earlier
                    // exception jumps to the catch.
                    uint rebootDevice = 0x01;
                    DeviceVM.Proxy.Write(ZWRECModbusRegisters.MODBUS_REG_SYS_ZWREC_RESET, rebootDevice);
                }
                catch
                {
                    UpdateStatus = "Failed to Change IP Address.  Please reboot the device and try again.";
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Pings the entered address, not the one stored on the device, and sets the glyph,
        /// background colour, tooltip and home-button visibility from that single result.
        /// </summary>
        public async Task PingDeviceIP()
        {
            ResetStatus();

            bool testIP = await ZWRecPingAccessible(ZIPAddress);

            PingStatus = testIP ? awesomeCheck : awesomeCross;
            BackgroundColor = testIP ? "Green" : "Red";
            PingToolTip = testIP ? "Valid IP for ZW-Rec" : "Invalid IP for ZW-Rec";
            HomeVisible = testIP ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the fields with the defaults and then runs UpdateNetwork, so the confirmation
        /// still applies; on Cancel the fields show the defaults but the device is unchanged.
        /// </summary>
        public void ResetDefault()
        {
            ResetStatus();

            ZIPAddress = defaultRecIP;
            NetworkMask = defaultRecNetworkMask;
            Gateway = defaultRecGateway;
            UpdateNetwork();
        }

        public void HomePage()
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($@"http://{ZIPAddress}"));
            }
            catch { }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns true only for an IPStatus.Success reply within 1000 ms. An exception, such as
        /// one from malformed address text, gives false, and the Ping is disposed either way.
        /// </summary>
        private async Task<bool> ZWRecPingAccessible(string ipAddress)
        {
            bool accessibility = false;

            Ping pingAddress = new Ping();
            try
            {
                PingReply replyResult = await pingAddress.SendPingAsync(ipAddress, 1000);

                accessibility = replyResult.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                accessibility = false;
            }
            finally
            {
                pingAddress.Dispose();
            }

            return accessibility;
        }

        /// <summary>
        /// Returns the page to its neutral state: no ping glyph or update message, white
        /// background, not busy, and the home button hidden.
        /// </summary>
        private void ResetStatus()
        {
            PingStatus = string.Empty;
            UpdateStatus = string.Empty;

            BackgroundColor = "White";
            IsBusy = false;
            HomeVisible = Visibility.Collapsed;
        }
        #endregion
    }
}
