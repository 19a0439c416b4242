/*
 * Holds the pieces for devices that push text packets to a server, plus a catalogue of descriptors
 * for device models. DeviceNtfReceiver owns a UDP or TCP server channel. Each packet goes through
 * PassiveDeviceEncoder.Decode into a register-to-string dictionary, is answered on the same
 * channel with a discovery reply, a sequence echo or an update command, and then creates or
 * refreshes a PassiveDevice kept in ConnectedDevices under its MAC. Nothing is processed until
 * IsReady is set, and OnDeviceAdded can fire once a new device reports status END.
 * DeviceMetaProvider keeps one list of DeviceDescripter objects, filled from a virtual method at
 * construction, which its lookups and edits share and which it can save as JSON.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;
using Peldenor.Sensor.CommLib;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.Concurrent;
using Peldenor.Sensor.Utils;
using System.Collections;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Keeps one descriptor list per provider, and every lookup and edit below works on that same
    /// list, matching entries by Model or by Identifier.
    /// </summary>
    public abstract class DeviceMetaProvider
    {
        public List<DeviceDescripter> DeviceDescripters
        {
            get
            {
                return _deviceDescripters;
            }
        }

        /// <summary>
        /// Null unless a subclass overrides GetSupportedDeviceDescripters; of the members here only
        /// GetRegisterDescripters checks for null, and the others expect a list.
        /// </summary>
        protected List<DeviceDescripter> _deviceDescripters;

        protected DeviceMetaProvider()
        {
            // A virtual call made from the base constructor runs the override before the subclass
            // constructor body, so the override cannot rely on fields that body sets.
            _deviceDescripters = GetSupportedDeviceDescripters();
        }

        public virtual IList<int> GetSupportedProtocols()
        {
            var list = new List<int> { };
            return list;
        }

        public virtual string GetDeviceModel()
        {
            return "";
        }

        public virtual string GetLogoImgName()
        {
            return "peldenor.jpg";
        }

        public string LogoImageSource
        {
            get;
            set;
        }

        public string HelpURL
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new dictionary on every call, so callers can edit the returned defaults without
        /// affecting later calls. TCP defaults to port 502 with a 3000 command timeout. Both serial
        /// types default to 115200 baud, 8 data bits, no parity and one stop bit. Both USB types
        /// default to device address COM3.
        /// </summary>
        public virtual Dictionary<ConnectionType, CommParams> GetSupportedInterfaces()
        {
            var comparams = new Dictionary<ConnectionType, CommParams>()
            { 
                {ConnectionType.TCP,  new TCPCommParams(){
                        DeviceAddress = "192.168.1.200",
                        CommandTimeout = 3000,
                        EndPointAddress = 1,
                        TransactionTimeout = 500,
                        Port = 502
                     } }, 
                 {ConnectionType.RS232,  new SerialCommParams(){
                        BaudRate = 115200,
                        DataBits = 8,
                        CommandTimeout = 500,
                        Parity= Parity.None,
                        StopBits = StopBits.One,
                        EndPointAddress = 1
                     } }, 
                 {ConnectionType.RS485,  new SerialCommParams(){
                        BaudRate = 115200,
                       DataBits = 8,
                        CommandTimeout = 500,
                        Parity= Parity.None,
                        StopBits = StopBits.One,
                        EndPointAddress = 1
                     } }, 
                 {ConnectionType.USB,  new UsbParams(){
                        DeviceAddress = "COM3",
                        EndPointAddress = 1,
                        CommandTimeout = 500,
                        TransactionTimeout = 500,
                     } },
                 {ConnectionType.USBSerial,  new UsbParams(){
                        DeviceAddress = "COM3",
                        EndPointAddress = 1,
                        CommandTimeout = 500,
                        TransactionTimeout = 500,
                     } },
             };
            return comparams;
        }

        /// <summary>
        /// The base returns null; a subclass overrides this to supply the list that the constructor
        /// stores.
        /// </summary>
        public virtual List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            return null;
        }

        /// <summary>
        /// Uses the first descriptor whose Model matches, then the first entry in it with the given
        /// register number; returns null when the model is unknown, its register list is null, or
        /// no entry matches.
        /// </summary>
        public virtual RegisterDescripter GetRegisterDescripter(string model, int register)
        {
            var device = _deviceDescripters.FirstOrDefault(o => o.Model == model);
            if (device == null)
            {
                return null;
            }
            if (device.RegisterDescripters == null)
            {
                return null;
            }
            return device.RegisterDescripters.FirstOrDefault(o => o.Register == register);
        }

        /// <summary>
        /// Returns the stored list object itself, so any change a caller makes to it also changes
        /// the provider's data.
        /// </summary>
        public virtual List<RegisterDescripter> GetRegisterDescripters(string model)
        {
            if (_deviceDescripters == null)
            {
                return null;
            }
            var descripter = _deviceDescripters.FirstOrDefault(o => o.Model == model);
            if (descripter == null)
            {
                return null;
            }
            return descripter.RegisterDescripters;
        }

        /// <summary>
        /// Adds or replaces one register for a model and always returns true without saving to
        /// file. An unknown model gets a new descriptor holding only this register. For a known
        /// model, an entry with the same Register number is replaced in place; if there is none,
        /// the register is appended.
        /// </summary>
        public virtual bool UpdateRegister(string model, RegisterDescripter reg)
        {
            var index = _deviceDescripters.FindIndex(o => o.Model == model);
            if (index < 0)
            {
                // The first stored descriptor serves as the template, so this branch needs at
                // least one descriptor in the list; the fresh register list set next keeps the
                // template's registers out of the new model.
                var deviceDescriptor = ObjectUtil.Clone<DeviceDescripter>(_deviceDescripters[0]);
                deviceDescriptor.Model = model;
                deviceDescriptor.RegisterDescripters = new List<RegisterDescripter>();
                deviceDescriptor.RegisterDescripters.Add(reg);
                _deviceDescripters.Add(deviceDescriptor);
            }
            else
            {
                var index1 = _deviceDescripters[index].RegisterDescripters.FindIndex(o => o.Register == reg.Register);
                if (index1 >= 0)
                {
                    _deviceDescripters[index].RegisterDescripters[index1] = reg;
                }
                else
                {
                    _deviceDescripters[index].RegisterDescripters.Add(reg);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the entry with the same Register number and then saves the whole list. An
        /// unknown model returns true without saving. A known model with no matching entry is still
        /// saved.
        /// </summary>
        public bool RemoveRegister(string model, RegisterDescripter reg)
        {
            var index = _deviceDescripters.FindIndex(o => o.Model == model);
            if (index < 0)
            {
                return true;
            }
            var index1 = _deviceDescripters[index].RegisterDescripters.FindIndex(o => o.Register == reg.Register);
            if (index1 >= 0)
            {
                _deviceDescripters[index].RegisterDescripters.RemoveAt(index1);
            }
            SaveDeviceRegisters();
            return true;
        }

        /// <summary>
        /// Adds the descriptor only when no stored one has the same Identifier (Family.Model); a
        /// duplicate is ignored rather than replacing the stored entry, and nothing is saved.
        /// </summary>
        public void AddDeviceRegisters(DeviceDescripter desc)
        {
            var index = _deviceDescripters.FindIndex(o => o.Identifier == desc.Identifier);
            if (index < 0)
            {
                _deviceDescripters.Add(desc);
            }
        }

        /// <summary>
        /// Path used by SaveDeviceRegisters; while it is null or empty, saving does nothing.
        /// </summary>
        public string RegisterFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the entire descriptor list as JSON, not only the register entries; RemoveRegister
        /// calls this after each removal.
        /// </summary>
        public virtual void SaveDeviceRegisters()
        {
            if (!string.IsNullOrEmpty(RegisterFileName))
            {
                Peldenor.Sensor.Utils.JsonUtil.SaveToJsonFile(
                    _deviceDescripters, RegisterFileName);
            }
        }
    }

    /// <summary>
    /// Server side for devices that push data: each packet is decoded, answered on the same
    /// channel, and used to create or refresh the PassiveDevice stored under the packet's MAC.
    /// </summary>
    public class DeviceNtfReceiver : IDisposable
    {
        private CommunicationChannel _comChannel;
        private ProtocolEncoder _encoder;
        /// <summary>
        /// Advertised as otaport in discovery replies; it is 9001 unless the settings constructor
        /// supplies another value.
        /// </summary>
        private int _oat_Port;
        /// <summary>
        /// Keyed by the MAC as Decode produces it, with colons turned into dashes; this class adds
        /// entries but never removes them.
        /// </summary>
        public ConcurrentDictionary<string, Device> ConnectedDevices;
        /// <summary>
        /// Looked up by MAC when a device is created or regains a proxy, and applied to that device
        /// through ObjectUtil.Clone.
        /// </summary>
        public ConcurrentDictionary<string, DeviceAlarmSetting> SavedDeviceAlarmSettings;
        /// <summary>
        /// Backing field for WWEDFirmware; while it is non-empty, newly seen devices are flagged
        /// PendingUpdate.
        /// </summary>
        private string _wwedFirmware;

        public event DeviceAddHandler OnDeviceAdded;

        public event DeviceDeleteHandler OnDeviceDeleted;

        /// <summary>
        /// Packets are dropped until this is true, and neither constructor sets it, so the owner
        /// must set it once the events are wired.
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// used for wifi device data receiver
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="encoder"></param>
        public DeviceNtfReceiver(CommunicationChannel channel, ProtocolEncoder encoder)
        {
            // Unlike the settings constructor, this one neither subscribes to the channel's data
            // event nor opens the channel; the OTA port is fixed at 9001.
            _comChannel = channel;
            _encoder = encoder;
            ConnectedDevices = new ConcurrentDictionary<string, Device>();
            SavedDeviceAlarmSettings = new ConcurrentDictionary<string, DeviceAlarmSetting>();
            _oat_Port = 9001;
        }

        /// <summary>
        /// used for starting server
        /// </summary>
        /// <param name="settings"></param>
        public DeviceNtfReceiver(PassiveDataReceiverSettings settings)
        {
            // One encoder with no device attached, shared through proxies by every PassiveDevice
            // this receiver creates.
            _encoder = new PassiveDeviceEncoder(null);
            _oat_Port = settings.OTA_Port;
            // Only UDP and TCP assign a channel; any other Type leaves _comChannel null, and the
            // SetCommParams call below would then throw NullReferenceException.
            switch (settings.Type)
            {
                case PassiveConnectionType.UDP:
                    _comChannel = new CommServerUdp();
                    break;
                case PassiveConnectionType.TCP:
                    _comChannel = new CommServerTcp();
                    break;
            }

            // The listening port travels in EndPointAddress, and ReplyServerRequest reads it back
            // as the serverport it advertises.
            _comChannel.SetCommParams(new CommParams { EndPointAddress = settings.Port });
            ConnectedDevices = new ConcurrentDictionary<string, Device>();
            // Subscribing before Open means the handler is already attached when the channel
            // starts listening.
            _comChannel.OnDataReceivedEvent += _comChannel_OnDataReceivedEvent;
            try
            {
                _comChannel.Open();
            }
            catch (Exception ex)
            {
                // An Open failure is only logged, so construction still succeeds and callers
                // cannot assume the port is listening.
                SDKLogger.Instance.Error(ex.Message);
            }
            // Created after Open, which is harmless because the handler ignores every packet until
            // IsReady is set.
            SavedDeviceAlarmSettings = new ConcurrentDictionary<string, DeviceAlarmSetting>();
        }

        private void _comChannel_OnDataReceivedEvent(object sender, byte[] data)
        {
            if (IsReady == false)
            {
                return;
            }
            Dictionary<PassiveDeviceRegisters, string> dic = null;
            // For a packet with no non-empty line, Decode returns -1 and leaves dic null, and the
            // check below drops the packet.
            _encoder.Decode(data, ref dic);
            if (dic == null)
            {
                return;
            }
            // A discovery packet decodes to SERVER_REQUEST alone, so it gets this server's address
            // in reply and is not treated as device data.
            if (dic.Count > 0 && dic.ContainsKey(PassiveDeviceRegisters.SERVER_REQUEST))
            {
                ReplyServerRequest(sender);
                return;
            }

            PassiveDevice dev = null;
            // Decode adds MAC for every packet that is not a discovery packet, so this key is
            // present.
            string deviceID = dic[PassiveDeviceRegisters.MAC];
            // Echo runs before the device is added, so on a first packet with a sequence number
            // above 6 it sees an unknown MAC and asks the device to update.
            Echo(dic, sender, deviceID);
            if (ConnectedDevices.ContainsKey(deviceID) == false)
            {
                // First packet from this MAC: the device is bound to the shared channel and
                // encoder, gets any saved alarm settings, and is marked for update if firmware is
                // set.
                dev = new PassiveDevice();
                dev.Settings.CommParams.DeviceAddress = deviceID;
                dev.SetDeviceState(DeviceStatus.Active);
                dev.Proxy = new CommunicationProxy { CommChannel = _comChannel, Encoder = _encoder };
                if (SavedDeviceAlarmSettings.ContainsKey(deviceID))
                {
                    dev.Settings.AlarmSettings = ObjectUtil.Clone(SavedDeviceAlarmSettings[deviceID]);
                }
                dev.UpdateDevice(dic, true);
                if (!String.IsNullOrEmpty(WWEDFirmware))
                {
                    dev.PendingUpdate = true;
                }

                // The update delegate returns the existing value, so a device already stored under
                // this MAC is kept rather than replaced.
                ConnectedDevices.AddOrUpdate(deviceID, dev,
                    (k, d) => d);
            }
            else
            {
                dev = ConnectedDevices[deviceID] as PassiveDevice;
                dev.UpdateDevice(dic, false);
                // A stored device without a proxy gets the same activation, proxy, alarm settings
                // and pending-update flag as a new one.
                if (dev.Proxy == null)
                {
                    dev.SetDeviceState(DeviceStatus.Active);
                    dev.Proxy = new CommunicationProxy { CommChannel = _comChannel, Encoder = _encoder };
                    if (SavedDeviceAlarmSettings.ContainsKey(deviceID))
                    {
                        dev.Settings.AlarmSettings = ObjectUtil.Clone(SavedDeviceAlarmSettings[deviceID]);
                    }
                    if (!String.IsNullOrEmpty(WWEDFirmware))
                    {
                        dev.PendingUpdate = true;
                    }
                }
            }
            // Registration completes when an unregistered device's entries carry status END. The
            // device is then named after its DEVICE_ID entry, given the model wSeries, and
            // announced through OnDeviceAdded.
            if (dev.DeviceEntries.ContainsKey(PassiveDeviceRegisters.STATUS)
                && dev.Registered == false
                && dev.DeviceEntries[PassiveDeviceRegisters.STATUS] == "END")
            {
                dev.DeviceEntries.Remove(PassiveDeviceRegisters.STATUS);
                if (OnDeviceAdded != null)
                {
                    dev.Name = dev.DeviceEntries[PassiveDeviceRegisters.DEVICE_ID];
                    dev.Settings.Model = "wSeries";
                    OnDeviceAdded(this, dev);
                    // Registered is set only when a subscriber exists, so with no handler attached
                    // a later END status can still announce the device.
                    dev.Registered = true;
                }
            }
            // STATUS is removed whether or not registration happened, so a status value does not
            // stay in DeviceEntries for later packets.
            dev.DeviceEntries.Remove(PassiveDeviceRegisters.STATUS);
        }

        /// <summary>
        /// Returns the first local IPv4 address whose text contains the remote address up to and
        /// including its last dot. For example, remote A.B.C.D gives the prefix "A.B.C.", which
        /// matches a local A.B.C.E. An address with no dot gives an empty prefix that matches the
        /// first IPv4 address. Returns an empty string when nothing matches.
        /// </summary>
        private string FindLocalIPAddress(string remoteIP)
        {
            var idx = remoteIP.LastIndexOf(".");
            var rootIP = remoteIP.Substring(0, idx + 1);
            // Resolves this host's own name, so the candidates are whatever addresses DNS lists
            // for the host.
            foreach (var ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                    && ip.ToString().Contains(rootIP))
                {
                    return ip.ToString();
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Tells a discovering device where to send data: this host's address on the device's
        /// subnet, the listening port and _oat_Port, all in one ASCII COMMAND string.
        /// </summary>
        private void ReplyServerRequest(object sender)
        {
            string reply = String.Empty;

            if (_comChannel is CommServerUdp)
            {
                // For UDP the sender object is a UdpState, and both the subnet lookup and the
                // reply use its ep.
                var remoteIP = (sender as UdpState).ep.Address.ToString();
                var localIP = FindLocalIPAddress(remoteIP);
                reply = String.Format("COMMAND:serverIP={0}&serverport={1}&otaport={2}&",
                    localIP, _comChannel.CommParams.EndPointAddress, _oat_Port);
                (_comChannel as CommServerUdp).Send(Encoding.ASCII.GetBytes(reply), (sender as UdpState).ep);
                return;
            }
            var client = sender as TcpClient;
            // For TCP the subnet comes from the accepted socket's local endpoint, which is already
            // an address of this host.
            var remoteIP1 = (client.Client.LocalEndPoint as IPEndPoint).Address.ToString();
            var localIP1 = FindLocalIPAddress(remoteIP1);
            reply = String.Format("COMMAND:serverIP={0}&serverport={1}&otaport={2}&",
                localIP1, _comChannel.CommParams.EndPointAddress, _oat_Port);
            (_comChannel as CommServerTcp).Send(Encoding.ASCII.GetBytes(reply), client.GetStream());
        }

        /// <summary>
        /// Chooses the reply to a data packet from its sequence number. For 6 or less, the sequence
        /// field is echoed. Above 6, an unknown MAC gets "seq:COMMAND:update=1&amp;", so seq 12
        /// yields "12:COMMAND:update=1&amp;". A known device with PendingUpdate may get the
        /// non-empty string from GetUpdatedParameters instead. Any other case falls back to the
        /// echo.
        /// </summary>
        private void Echo(Dictionary<PassiveDeviceRegisters, string> deviceDic, object sender, string deviceID)
        {
            byte[] reply = null;
            // NumberStyles.Any with the invariant culture accepts forms such as " 12" or "1,000";
            // a non-numeric field throws FormatException out of the data handler.
            int seq = int.Parse(deviceDic[PassiveDeviceRegisters.SEQ_NUM],
                NumberStyles.Any, CultureInfo.InvariantCulture);
            //ignore first packet during registration.
            if (seq > 6 && ConnectedDevices.ContainsKey(deviceID) &&
                !(ConnectedDevices[deviceID] as PassiveDevice).DeviceEntries.ContainsKey(PassiveDeviceRegisters.DEVICE_ID))
            {
                // No reply at all is sent in this case.
                return;
            }
            if (!ConnectedDevices.ContainsKey(deviceID) && seq > 6)
            {
                string reply1 = String.Format("{0}:COMMAND:update=1&", seq);
                reply = System.Text.Encoding.ASCII.GetBytes(reply1);
            }
            if (ConnectedDevices.ContainsKey(deviceID) && seq > 6)
            {
                var dev = ConnectedDevices[deviceID] as PassiveDevice;
                if (dev.PendingUpdate == true)
                {
                    string update = dev.GetUpdatedParameters(deviceDic[PassiveDeviceRegisters.SEQ_NUM],
                        WWEDFirmware);
                    if (!String.IsNullOrEmpty(update))
                    {
                        reply = System.Text.Encoding.ASCII.GetBytes(update);
                    }
                }
            }
            if (reply == null)
            {
                // The fallback echoes the sequence field exactly as received, not the parsed
                // number.
                reply = System.Text.Encoding.ASCII.GetBytes(deviceDic[PassiveDeviceRegisters.SEQ_NUM]);
            }
            if (_comChannel is CommServerUdp)
            {
                (_comChannel as CommServerUdp).Send(reply, (sender as UdpState).ep);
            }
            else
            {
                (_comChannel as CommServerTcp).Send(reply, (sender as TcpClient).GetStream());
            }
        }

        /// <summary>
        /// The handler is detached before the channel closes, then OnDeviceDeleted is raised for
        /// every tracked device; ConnectedDevices itself stays populated.
        /// </summary>
        public void Dispose()
        {
            if (_comChannel != null)
            {
                _comChannel.OnDataReceivedEvent -= _comChannel_OnDataReceivedEvent;
                _comChannel.Close();
                foreach (var dev in ConnectedDevices.Values)
                {
                    if (OnDeviceDeleted != null)
                    {
                        OnDeviceDeleted(this, dev as PassiveDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Any assignment, even null or empty, flags every connected device PendingUpdate and
        /// resets its UpgradeAttempts; only the new-device paths in the handler check that the
        /// value is non-empty.
        /// </summary>
        public string WWEDFirmware
        {
            get { return _wwedFirmware; }
            set
            {
                _wwedFirmware = value;
                foreach (PassiveDevice dev in ConnectedDevices.Values)
                {
                    if (dev != null)
                    {
                        dev.PendingUpdate = true;
                        dev.UpgradeAttempts = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns push-device text packets into a dictionary keyed by PassiveDeviceRegisters; Encode and
    /// GetRegiserDescripters only forward to ProtocolEncoder.
    /// </summary>
    public class PassiveDeviceEncoder : ProtocolEncoder
    {
        /// <summary>
        /// Keys are lower case and Decode lower-cases each field name before lookup, so names match
        /// regardless of case; unknown names fall through to the reading check.
        /// </summary>
        private static Dictionary<string, PassiveDeviceRegisters> DecodingTable = new Dictionary<string, PassiveDeviceRegisters>()
        {
            { "mac", PassiveDeviceRegisters.MAC },
            { "battery", PassiveDeviceRegisters.BATTERY_LEVEL },
            { "acadaptor", PassiveDeviceRegisters.POWER },
            { "device", PassiveDeviceRegisters.DEVICE_TYPE },
            { "rssi", PassiveDeviceRegisters.RSSI },
            { "sucrate", PassiveDeviceRegisters.SUCCESS_RATE },
            { "period", PassiveDeviceRegisters.PERIOD },
            { "status", PassiveDeviceRegisters.STATUS },
            { "version", PassiveDeviceRegisters.VERSION },
            { "ssid", PassiveDeviceRegisters.SSID },
            { "authentication", PassiveDeviceRegisters.AUTHENTICATION },
            { "powersave", PassiveDeviceRegisters.POWER_SAVE },
            { "deviceid", PassiveDeviceRegisters.DEVICE_ID },
            { "dhcp", PassiveDeviceRegisters.DHCP },
            { "staticip", PassiveDeviceRegisters.STATIC_IP },
            { "netmask", PassiveDeviceRegisters.NETMASK },
            { "gateway", PassiveDeviceRegisters.GATEWAY },
            { "serverip", PassiveDeviceRegisters.SERVER_IP },
            { "serverport", PassiveDeviceRegisters.SERVER_PORT },
            { "otaport", PassiveDeviceRegisters.OTA_PORT },
            { "sensortc", PassiveDeviceRegisters.SENSOR_TC },
            { "foffset1", PassiveDeviceRegisters.OFFSET1 },
            { "foffset2", PassiveDeviceRegisters.OFFSET2 },
            { "foffset3", PassiveDeviceRegisters.OFFSET3 },
            { "foffset4", PassiveDeviceRegisters.OFFSET4 },
            { "fscale1", PassiveDeviceRegisters.SCALE1 },
            { "fscale2", PassiveDeviceRegisters.SCALE2 },
            { "fscale3", PassiveDeviceRegisters.SCALE3 },
            { "fscale4", PassiveDeviceRegisters.SCALE4 },
            { "uctempunit", PassiveDeviceRegisters.TEMP_UNIT },
            { "ucbartunit", PassiveDeviceRegisters.PRESSURE_UNIT },
            { "ucdocjcomp", PassiveDeviceRegisters.CJ_COMPENSATION },
            { "pressunit", PassiveDeviceRegisters.PRESSUREUNIT },
            { "tc_type1", PassiveDeviceRegisters.TC_TYPE1 },
            { "tc_type2", PassiveDeviceRegisters.TC_TYPE2 },
            { "vi_type1", PassiveDeviceRegisters.VI_TYPE1 },
            { "vi_type2", PassiveDeviceRegisters.VI_TYPE2 },
            { "cviunit1", PassiveDeviceRegisters.VI_UNIT1 },
            { "cviunit2", PassiveDeviceRegisters.VI_UNIT2 },
            { "cviunit3", PassiveDeviceRegisters.VI_UNIT3 },
            { "cviunit4", PassiveDeviceRegisters.VI_UNIT4 },
            { "passphrase", PassiveDeviceRegisters.PASSWORD },
            { "protocol", PassiveDeviceRegisters.PROTOCOL }
        };

        public PassiveDeviceEncoder(IDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Parses only the first non-empty line, laid out as seq;mac;field;field and so on. A field
        /// is a "name value" or "name:value" pair, a reading with a unit, or a lone "status" whose
        /// value sits in the next field. For example, "7;AA:BB;battery 80;+21.5 C" gives SEQ_NUM 7,
        /// MAC AA-BB, BATTERY_LEVEL 80 and READING1 "+21.5 C". A line with fewer than two fields
        /// throws IndexOutOfRangeException.
        /// </summary>
        public override int Decode<T>(byte[] data, ref T output)
        {
            // Set first so that on the -1 return the caller's variable holds the default, which is
            // null for a dictionary.
            output = default(T);
            var entries = new Dictionary<PassiveDeviceRegisters, string>();
            var lines = Encoding.ASCII.GetString(data).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var firstLine = lines.Length != 0 ? lines[0] : null;
            if (firstLine == null)
            {
                return -1;
            }
            // Exact, case-sensitive match of the whole first line marks a discovery request.
            if (firstLine == "WW-ED server")
            {
                AddOrUpdateDeviceEntry(entries, PassiveDeviceRegisters.SERVER_REQUEST, "");
                output = ConvertUtil.ConvertType<T>(entries);
                return 0;
            }

            var fields = firstLine.Split(';');
            var seqNum = fields[0].Trim();
            // Colons become dashes, so "AA:BB" becomes "AA-BB", the form used as the
            // ConnectedDevices key.
            var mac = fields[1].Trim().Replace(":", "-");
            AddOrUpdateDeviceEntry(entries, PassiveDeviceRegisters.SEQ_NUM, seqNum);
            AddOrUpdateDeviceEntry(entries, PassiveDeviceRegisters.MAC, mac);

            int readingIndex = 0;
            var readings = new PassiveDeviceRegisters[]
            {
                PassiveDeviceRegisters.READING1,
                PassiveDeviceRegisters.READING2,
                PassiveDeviceRegisters.READING3,
                PassiveDeviceRegisters.READING4
            };
            for (int i = 2; i < fields.Length; i++)
            {
                // Splitting on space, colon and NUL handles both pair forms and drops NUL padding.
                var tokens = fields[i].Split(new char[] { ' ', ':', '\0' }, StringSplitOptions.RemoveEmptyEntries);
                // A field that yields a single token, such as a bare "21.5", is ignored unless it
                // is the word status.
                if (tokens.Length > 1)
                {
                    var key = tokens[0].Trim().ToLower();
                    // A "mac" field is skipped so it cannot overwrite the MAC taken from the
                    // second position.
                    if (DecodingTable.ContainsKey(key) && key != "mac")
                    {
                        var value = tokens[1];
                        AddOrUpdateDeviceEntry(entries, DecodingTable[key], value.Trim());
                    }
                    else if (fields[i][0] >= '+' && fields[i][0] <= '9')
                    {
                        // Reached for a multi-token field whose first token is not a known name
                        // and whose first character lies between '+' and '9' (the signs, comma,
                        // dot, slash and digits); the whole field becomes the next reading.
                        string reading = String.Empty;
                        // Only one trailing NUL is cut here.
                        if (fields[i][fields[i].Length - 1] == '\0')
                        {
                            reading = fields[i].Substring(0, fields[i].Length - 1);
                        }
                        else
                        {
                            reading = fields[i];
                        }
                        AddOrUpdateDeviceEntry(entries, readings[readingIndex], reading.Trim());
                        readingIndex++;
                        // After four readings the index stays at 3, so each further reading
                        // overwrites READING4.
                        if (readingIndex > 3)
                        {
                            readingIndex = 3;
                        }
                    }
                }
                else if (fields[i].Trim().ToLower() == "status")
                {
                    // The value comes from the next field, which the i++ then skips; "status" as
                    // the last field would read past the array and throw.
                    AddOrUpdateDeviceEntry(entries, PassiveDeviceRegisters.STATUS, fields[i + 1].Trim());
                    i++;
                }
            }
            output = ConvertUtil.ConvertType<T>(entries);
            return 0;
        }

        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            return base.Encode<T>(register, data, length, offset);
        }

        public override List<RegisterDescripter> GetRegiserDescripters()
        {
            return base.GetRegiserDescripters();
        }

        /// <summary>
        /// Adds the key or overwrites it, so the last value wins when a field repeats.
        /// </summary>
        public void AddOrUpdateDeviceEntry(Dictionary<PassiveDeviceRegisters, string> dic, PassiveDeviceRegisters reg, string value)
        {
            if (dic.ContainsKey(reg))
            {
                dic[reg] = value;
            }
            else
            {
                dic.Add(reg, value);
            }
        }
    }

    [DataContractFormat]
    public class PassiveDataReceiverSettings
    {
        public int Port;
        public PassiveConnectionType Type;
        public ProtocolType Protocol;
        public int OTA_Port;

        /// <summary>
        /// Defaults to a UDP listener on port 5001 with OTA port 9001.
        /// </summary>
        public PassiveDataReceiverSettings()
        {
            Port = 5001;
            OTA_Port = 9001;
            Type = PassiveConnectionType.UDP;
            Protocol = ProtocolType.DataReceiver;
        }
    }

    /// <summary>
    /// Class that defines geographycal location
    /// </summary>
    [Serializable]
    [DataContract]
    public class GeoLocation
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public string Description { get; set; }

        public GeoLocation() { }
    }


    [Serializable]
    [DataContract]
    public class DeviceDescripter
    {
        /// <summary>
        /// Computed as "Family.Model"; for example, Family "a" and Model "b" give "a.b".
        /// AddDeviceRegisters uses it to detect duplicates, and it has no DataMember attribute, so
        /// it is not serialized.
        /// </summary>
        public string Identifier
        {
            get
            {
                return String.Format("{0}.{1}", Family, Model);
            }
        }

        [DataMember]
        public string Family { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Protocol { get; set; } = "Private";

        [DataMember]
        public Dictionary<string, string> DescriptiveAttr { get; set; }

        [DataMember]
        public Dictionary<string, int> FeaturesAttr { get; set; }

        [DataMember]
        public List<RegisterDescripter> RegisterDescripters { get; set; }

        /// <summary>
        /// It has no DataMember attribute, so data-contract serialization leaves it out.
        /// </summary>
        public bool IsCoordinator { get; set; }



        [DataMember]
        public string Type { get; set; }


        [DataMember]
        public string OPCNodeType { get; set; }


        [DataMember]
        public string AssemblyName { get; set; }

        [DataMember]
        public string OPCAssemblyName { get; set; }

        /// <summary>
        /// tcp, rs232, rs485, usb
        /// </summary>
        [DataMember]
        public string CommType { get; set; }

        [DataMember]
        public string DefaultTCPPort { get; set; }

        [DataMember]
        public bool Customizable { get; set; }

        [DataMember]
        public SensorDeviceMetaDirectReadWrite SensorDeviceMetaDirectReadWrite { get; set; }

        [DataMember]
        public Dictionary<string, CommParams> SupportedCommInterfaces { get; set; }

        /// <summary>
        /// All collections start empty rather than null, so the upsert methods and register edits
        /// need no null checks on a newly constructed descriptor.
        /// </summary>
        public DeviceDescripter()
        {
            DescriptiveAttr = new Dictionary<string, string>();
            FeaturesAttr = new Dictionary<string, int>();
            RegisterDescripters = new List<RegisterDescripter>();
            SupportedCommInterfaces = new Dictionary<string, CommParams>();
            IsCoordinator = false;
            Customizable = false;
            SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.None;
        }


        /// <summary>
        /// Adds the name or overwrites its value, so repeated calls keep only the latest value.
        /// </summary>
        public void UpdateDescAttr(string name, string value)
        {
            if (DescriptiveAttr.ContainsKey(name))
            {
                DescriptiveAttr[name] = value;
            }
            else
            {
                DescriptiveAttr.Add(name, value);
            }
        }

        /// <summary>
        /// Same add-or-overwrite rule as UpdateDescAttr, applied to integer feature values.
        /// </summary>
        public void UpdateFeatures(string name, int value)
        {
            if (FeaturesAttr.ContainsKey(name))
            {
                FeaturesAttr[name] = value;
            }
            else
            {
                FeaturesAttr.Add(name, value);
            }
        }


    }

    public class DataExtractionSetting
    {
        public DataExtractType Type { get; set; }

        /// <summary>
        /// Nullable, so either bound can be left unset.
        /// </summary>
        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        public int Step { get; set; }
    }
}
