/*
 * Connects to a Platinum controller over Modbus TCP, Modbus RTU on a serial port, or a port that
 * first receives a fixed command sequence, and shows its state through view models.
 * CreateCommunicationProxy picks the transport from the runtime type of the communication
 * parameters and leaves the result in Proxy. IsMe checks the link by reading the device ID
 * register, and rebuilds the proxy once when the transport is TCP. Init builds the display, status
 * and configuration view models and the attribute list, and it must run before RefreshData, which
 * uses DisplayVM and the "Inputs" view model. RefreshData polls status registers, refreshes the
 * view models on a background task and rebuilds DeviceInputData for live recording.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.IO.Ports;
using System.Threading.Tasks;

using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Logger;
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    public class PlatinumDeviceViewModel : DeviceViewModel
    {
        /// <summary>
        /// Set when the proxy was built for Modbus TCP. IsMe then tries to reconnect a disconnected
        /// proxy instead of failing at once.
        /// </summary>
        private bool _isModbusTCP = false;
        public DisplayViewModel DisplayVM
        {
            get { return _displayVM; }
            set { SetProperty(ref _displayVM, value); }
        }
        public SystemViewModel SystemVM
        {
            get { return _systemVM; }
            set { SetProperty(ref _systemVM, value); }
        }

        /// <summary>
        /// While true, RefreshData returns at once without touching the device.
        /// </summary>
        internal bool RefreshPause;
        /// <summary>
        /// Built in Init. It supplies Model and the version attributes that ReadDeviceAttributes
        /// reads.
        /// </summary>
        internal DeviceHardwareConfigurations HwConfiguration;
        private DisplayViewModel _displayVM;
        private SystemViewModel _systemVM;

        /// <summary>
        /// IniModel reads Proxy.IsConnected, so Proxy must be non-null by the time it runs.
        /// </summary>
        public PlatinumDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds)
        {
            Model = "Platinum";
            IniModel(iLog);
        }

        /// <summary>
        /// Assigns the given proxy before IniModel reads its connection state. GlobalSettingOption
        /// then clears the global display-unit option.
        /// </summary>
        public PlatinumDeviceViewModel(CommunicationProxy proxy, ProtocolType protocolType, IUILogger iLog) : base(proxy)
        {
            Proxy = proxy;
            IniModel(iLog);
            GlobalSettingOption();
        }
        /// <summary>
        /// Shared by both constructors. It sets live data on, data extraction off and device
        /// refresh on.
        /// </summary>
        private void IniModel(IUILogger iLog)
        {
            UILogger = iLog;
            SupportLiveData = true;
            SupportDataExtract = false;
            ImageSource = @"/Peldenor.DeviceManager;component/images/cnpt_s.jpg";
            IsConnected = Proxy.IsConnected;
            IsSupportedDeviceRefresh = true;
        }

        /// <summary>
        /// Chooses the transport by the runtime type of ds.CommParams. TCP parameters give a Modbus
        /// TCP proxy, serial parameters give a Modbus RTU proxy at the configured bus address, and
        /// any other type takes the USB path. Every path returns true, so only IsMe tells the
        /// caller whether the device answers.
        /// </summary>
        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            // Reset first so an earlier TCP selection does not carry over to a serial or USB
            // proxy.
            _isModbusTCP = false;
            if (ds.CommParams is TCPCommParams)
            {
                var tcpParams = ds.CommParams as TCPCommParams;
                TryModbusTCPCommunication(tcpParams);
            }
            else if (ds.CommParams is SerialCommParams)
            {
                Proxy = new CommunicationProxy(ds.CommParams as SerialCommParams);
                Proxy.SetEncoder(new ModbusRTUEncoder());
                Proxy.SetAssembler(new ModbusRTUFrameAssembler());
                Proxy.BusAddress = ds.CommParams.EndPointAddress;
            }
            else
            {
                // A Read result of 0 means the device ID read succeeded on the USB-primed proxy.
                TryUSBCommunication(ds);
                uint val;
                if(Proxy.Read(PlatinumRegisters.DEVICE_ID, out val) == 0)
                {
                    return true;
                }
                else if (!ds.CommParams.UserDefined)
                {
                    // Reached only when parameters are not user-defined. It retries the same port
                    // with fixed settings, and the result of this second read is not checked.
                    TrySerialCommunication(ds.CommParams.DeviceAddress);
                    Proxy.Read(PlatinumRegisters.DEVICE_ID, out val);
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a Modbus TCP proxy from the given parameters or, when none are given, from the
        /// current proxy's channel parameters. It returns false when neither is available or when
        /// construction throws, and it sets _isModbusTCP only on success.
        /// </summary>
        private bool TryModbusTCPCommunication(TCPCommParams tcpParams = null)
        {
            
            try
            {
                if (tcpParams == null)
                {
                    tcpParams = Proxy?.CommChannel.CommParams as TCPCommParams;
                }

                if (tcpParams == null)
                {
                    return false;
                }

                Proxy = new CommunicationProxy(tcpParams);
                Proxy.SetEncoder(new ModbusTCPIPEncoder());
                // Pairs the TCP encoder with the RTU frame assembler, the same assembler the
                // serial paths use.
                Proxy.SetAssembler(new ModbusRTUFrameAssembler());
                _isModbusTCP = true;
                return true;
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Returns true only when a device ID read returns 0. A disconnected proxy fails at once
        /// unless the transport is TCP, in which case the proxy is rebuilt first. A failed TCP read
        /// disposes the proxy, rebuilds it and reads once more.
        /// </summary>
        public override bool IsMe()
        {
            if (Proxy == null || (!Proxy.IsConnected && !(_isModbusTCP)))
            {
                return false;
            }

            if(_isModbusTCP && !Proxy.IsConnected)
            {
                TryModbusTCPCommunication();
            }

            uint val;
            var res = Proxy.Read(PlatinumRegisters.DEVICE_ID, out val);
            if(res != 0 && _isModbusTCP)
            {
                Proxy.Dispose();
                TryModbusTCPCommunication();
                res = Proxy.Read(PlatinumRegisters.DEVICE_ID, out val);
            }
            return res == 0;
        }

        /// <summary>
        /// The display view model is created first because Status and every configuration view
        /// model except Annunciators take its DecimalPoint. HwConfiguration must exist before
        /// ReadDeviceAttributes runs and before Model is read from it. Any exception is logged with
        /// its message and stack trace, and the method returns false.
        /// </summary>
        public override bool Init()
        {
            try
            {
                _displayVM = new DisplayViewModel(this);

                Status = new PlatinumStatusViewModel(this, _displayVM.DecimalPoint);
                IsConnected = Proxy.IsConnected;

                // A new list on every call, so RefreshDevice rebuilds every tab. Later code finds
                // tabs by Name, for example "Inputs".
                DeviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();
                DeviceConfigurableViewModels.Add(new InputConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Inputs" });
                DeviceConfigurableViewModels.Add(new OutputConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Outputs" });
                DeviceConfigurableViewModels.Add(new AnnunciatorConfigureViewModel(this) { Name = "Annunciators" });
                DeviceConfigurableViewModels.Add(new SetPointConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Setpoints" });
                DeviceConfigurableViewModels.Add(new ControlConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "PID" });
                DeviceConfigurableViewModels.Add(new RampSoakConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Ramp & Soak" });
                DeviceConfigurableViewModels.Add(new AlarmConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Alarms" });
                HwConfiguration = new DeviceHardwareConfigurations(this);
                DeviceConfigurableViewModels.Add(new OtherConfigureViewModel(this, _displayVM.DecimalPoint) { Name = "Device Settings" });
                Model = HwConfiguration.ManufactureConfiguration;
                ModelName = "Platinum";
                
                ReadDeviceAttributes();
                SwitchViewModel("Inputs");
                PeldenorSFGlobalSettings.Instance.DisplayUnitOptions = true;

                return true;

            }
            catch (Exception e)
            {
                UILogger.LogError("Init", "Platinum (" + Model + " - " + DeviceID + ") Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Refreshing reruns the whole Init sequence, including the attribute reads.
        /// </summary>
        public override bool RefreshDevice()
        {
            return Init();
        }

        public override void SwitchViewModel(string viewModelName)
        {
            base.SwitchViewModel(viewModelName);
        }

        /// <summary>
        /// Clears the option on GlobalSettings. Init sets the display-unit option on
        /// PeldenorSFGlobalSettings to true.
        /// </summary>
        public override void GlobalSettingOption()
        {
            GlobalSettings.Instance.DisplayUnitOptions = false;
        }

        /// <summary>
        /// Fills the attribute list during Init. It adds the version fields from HwConfiguration,
        /// system status as eight hex digits (status 0x1A shows as "0000001A"), run mode as text,
        /// serial settings when the transport is serial, and then the port or IP and bus address.
        /// Read results are not checked.
        /// </summary>
        private void ReadDeviceAttributes()
        {
            uint sys_status = 0;
            ushort run_mode = 0;
            AddAttributes("Device ID", HwConfiguration.DeviceID);
            AddAttributes("Firmware version", HwConfiguration.Version);
            AddAttributes("Bootloader version", HwConfiguration.BootloaderVersion);
            AddAttributes("Base Output version", HwConfiguration.BaseOutputVersion);
            
            Proxy.Read(PlatinumRegisters.SYSTEM_STATUS, out sys_status);
            AddAttributes("System Status", sys_status.ToString("X8"));
            Proxy.Read(PlatinumRegisters.RUN_MODE, out run_mode);
            AddAttributes("Run Mode", PlatinumUIHelper.RunModeDisplay(run_mode));

            // SetAttribute is used here so that an existing entry with the same name is
            // overwritten rather than duplicated.
            var serComm = Proxy.CommunicationParams as SerialCommParams;
            if (serComm != null)
            {
                SetAttribute("Baud Rate", serComm.BaudRate.ToString());
                SetAttribute("Parity", serComm.Parity.ToString());
                SetAttribute("Stop Bits", serComm.StopBits.ToString());
                SetAttribute("Data Bits", serComm.DataBits.ToString());
            }
            AddAttributes("Port/IP Address", Proxy?.CommunicationParams?.DeviceAddress);
            AddAttributes("Bus Address", Proxy?.CommunicationParams?.EndPointAddress.ToString());
        }

        /// <summary>
        /// Polling entry point. It is skipped while RefreshPause is set, when Proxy is null, or
        /// when IsMe cannot read the device ID. The display, status and process-input view models
        /// refresh on a thread-pool task that is not awaited, and DeviceInputData is rebuilt on the
        /// calling thread, so the two can overlap.
        /// </summary>
        public override void RefreshData()
        {
            if(RefreshPause)
            {
                return;
            }

            if(Proxy == null)
            {
                UILogger.LogInformation("Platinum", "Proxy is null" );
                return;
            }
            if (!IsMe())
            {
                return;
            }
            IsConnected = Proxy.IsConnected;

            RefreshAttributes();
            IsSupportedDeviceRefresh = true;

            Task.Run(() =>
            {                
                DisplayVM.Refresh();
                Status?.Refresh();
                (DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Inputs")).FirstOrDefault() as InputConfigureViewModel)?.Inputs?.ProcessInput?.Refresh();
            });

            SetDeviceInputData();

            // Recording handlers run on the UI dispatcher. When Application.Current is null the
            // call is skipped.
            if (RecordingLive)
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    HandleChannelDataReceived(DeviceInputData);
                });
        }

        public override void RefreshStatus()
        {}

        /// <summary>
        /// Updates only the two attributes that change during operation. A run mode value of 10 is
        /// stored with flag -1, and any other value with flag 0.
        /// </summary>
        private void RefreshAttributes()
        {
            uint status;
            Proxy.Read(PlatinumRegisters.SYSTEM_STATUS, out status);
            UpdateAttribute("System Status", status.ToString("X8"));

            ushort modeVal;
            Proxy.Read(PlatinumRegisters.RUN_MODE, out modeVal);
            if (modeVal == 10)
            {
                UpdateAttribute("Run Mode", PlatinumUIHelper.RunModeDisplay(modeVal), -1);
            }
            else
            {
                UpdateAttribute("Run Mode", PlatinumUIHelper.RunModeDisplay(modeVal), 0);
            }
        }

        /// <summary>
        /// Sets the value and flag of the first attribute with this name, or appends a new one. A
        /// new item gets the flag only when it is -1, and otherwise keeps the item's default Flag.
        /// </summary>
        public void UpdateAttribute(string attributeName, string value, int flag = 0)
        {
            var dava = DeviceAttributes.Where(qq => qq.Name.Equals(attributeName)).FirstOrDefault();
            if (dava != null)
            {
                dava.Value = value;
                dava.Flag = flag;
            }
            else
            {
                if (flag == -1)
                {
                    DeviceAttributes.Add(new DeviceAttributeItemViewModel() { Name = attributeName, Value = value, Flag = flag });
                }
                else
                {
                    DeviceAttributes.Add(new DeviceAttributeItemViewModel() { Name = attributeName, Value = value });
                }
            }
        }

        /// <summary>
        /// Rebuilds DeviceInputData with six channels in fixed order: process value, control
        /// setpoint, setpoints 1 and 2, then the two PID outputs. Temperature channels use °C when
        /// UnitsIdx is 1 and °F otherwise, unless the input type is Process, in which case the
        /// input's own measurement unit is used.
        /// </summary>
        private void SetDeviceInputData()
        {
            var _inputVM = (DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Inputs")).FirstOrDefault() as InputConfigureViewModel);
            var tmprUnits = DisplayVM.UnitsIdx == 1 ? "°C" : "°F";
            if (_inputVM?.Inputs?.ProcessInput != null)
            {
                if (_inputVM.Inputs.ProcessInputType.Equals(ProcessInputTypes.Process.ToString()))
                {
                    tmprUnits = _inputVM?.Inputs?.ProcessInput.MeasurementUnit;
                }
            }

            DeviceInputData.Clear();
            // One variable is reused for every read, and no read result is checked.
            float value = float.NaN;
            Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out value);
            var channel = GetChannelData("Process Value", value, tmprUnits);
            DeviceInputData.Add(channel);

            Proxy.Read(PlatinumRegisters.CONTROL_SETPOINT, out value);
            channel = GetChannelData("Process Setpoint", value, tmprUnits);
            DeviceInputData.Add(channel);

            Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_1, out value);
            channel = GetChannelData("Setpoint 1", value, tmprUnits);
            DeviceInputData.Add(channel);

            Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_2, out value);
            channel = GetChannelData("Setpoint 2", value, tmprUnits);
            DeviceInputData.Add(channel);

            Proxy.Read(PlatinumRegisters.PID_OUTPUT, out value);
            // PID values pass through ToFloat with the display decimal point, while the other
            // channels keep the raw read value.
            ChannelData pidChannel = new ChannelData() { Name = "PID 1", Value = value.ToFloat(DisplayVM.DecimalPoint), Units = "PID (%)" };
            DeviceInputData.Add(pidChannel);

            Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out value);
            pidChannel = new ChannelData() { Name = "PID 2", Value = value.ToFloat(DisplayVM.DecimalPoint), Units = "PID (%)" };
            DeviceInputData.Add(pidChannel);
        }

        /// <summary>
        /// Builds the same two PID channels as the end of SetDeviceInputData, but into a new
        /// collection that it returns.
        /// </summary>
        private ObservableCollection<ChannelData> SetPIDInputData()
        {
            var pidchannelData = new ObservableCollection<ChannelData>();

            float value = float.NaN;
            Proxy.Read(PlatinumRegisters.PID_OUTPUT, out value);
            ChannelData pidChannel = new ChannelData() { Name = "PID 1", Value = value.ToFloat(DisplayVM.DecimalPoint), Units = "PID (%)" };
            pidchannelData.Add(pidChannel);

            Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out value);
            pidChannel = new ChannelData() { Name = "PID 2", Value = value.ToFloat(DisplayVM.DecimalPoint), Units = "PID (%)" };
            pidchannelData.Add(pidChannel);

            return pidchannelData;
        }

        private ChannelData GetChannelData(string channelName, float fval, string unit)
        {
            return new ChannelData() { Name = channelName, Value = fval, Units = unit};
        }

        /// <summary>
        /// Opens the port named by DeviceAddress, writes two fixed command strings and closes the
        /// port, swallowing any open or write error. It then builds a Modbus RTU proxy from the
        /// original parameters whether or not the writes succeeded.
        /// </summary>
        private void TryUSBCommunication(DeviceSettings ds)
        {
            string cmdString = "*W320 10000\r\n";
            string pidString = ":0106060E0000E5...";
            SerialPort port = new SerialPort(ds.CommParams.DeviceAddress);
            try
            {
                port.Open();
                port.Write(cmdString);
                port.Write(pidString);
            } catch{}

            // The port must be released here, before the proxy is built on the same port name.
            if (port.IsOpen)
            {
                port.Close(); 
            }

            Proxy = new CommunicationProxy(ds.CommParams);
            Proxy.SetEncoder(new ModbusRTUEncoder());
            Proxy.SetAssembler(new ModbusRTUFrameAssembler());
            Proxy.BusAddress = ds.CommParams.EndPointAddress;

        }

        /// <summary>
        /// Closes the current channel and replaces the proxy with Modbus RTU on the given port at
        /// 115200 baud, 8 data bits, no parity, one stop bit, bus address 1 and a command timeout
        /// of 500.
        /// </summary>
        private void TrySerialCommunication(string comport)
        {
            Proxy?.CommChannel?.Close();
            SerialCommParams serialParams = new SerialCommParams()
            {
                BaudRate = 115200,
                DataBits = 8,
                CommandTimeout = 500,
                Parity = Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                EndPointAddress = 1,
                DeviceAddress = comport
            };
            Proxy = new CommunicationProxy(serialParams);
            Proxy.SetEncoder(new ModbusRTUEncoder());
            Proxy.SetAssembler(new ModbusRTUFrameAssembler());
            Proxy.BusAddress = serialParams.EndPointAddress;

        }

        /// <summary>
        /// Works like UpdateAttribute but leaves Flag alone. It overwrites the first matching
        /// attribute's value or appends the attribute through AddAttributes.
        /// </summary>
        private void SetAttribute(string attributeName, string value)
        {
            var dava = DeviceAttributes.Where(qq => qq.Name.Equals(attributeName)).FirstOrDefault();
            if (dava != null)
            {
                dava.Value = value;
            }
            else
            {
                AddAttributes(attributeName, value);
            }
        }
    }
}
