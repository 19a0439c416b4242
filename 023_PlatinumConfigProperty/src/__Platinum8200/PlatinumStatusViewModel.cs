/*
 * A view model that polls a Platinum controller over the device view model's proxy and exposes the
 * results to WPF bindings: the process value, setpoints, peak and valley, PID outputs, ramp/soak
 * progress, and alarm, output, annunciator and digital-input indicators. The constructor builds
 * the bound objects, then starts a background task that takes an initial reading and calls
 * Refresh. Refresh hands RefreshData, GetSystemState and RefreshCanChanged to the UI dispatcher in
 * that order. When the connection uses TCP parameters, reads go through Proxy and writes through
 * WriteProxy. Otherwise both go through _deviceVM.Proxy, with the choice made by _isTCPComm at
 * every call site.
 */
namespace Peldenor.Configuration.Platinum
{
    using Peldenor.UISupport;
    using System;
    using System.Windows;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Sensor.CommLib;

    /// <summary>
    /// The mode commands (Run, Stop, Idle, Pause, Wait, Standby) write RUN_MODE through the State
    /// setter and then raise the six Can...Changed events. The polling methods read registers and
    /// update bound properties, and they write back to the device only where a setter does so.
    /// </summary>
    public class PlatinumStatusViewModel : ViewModel
    {
        private DeviceViewModel _deviceVM;
        private float _fpeakValue;
        private float _fvalleyValue;
        private int   _precision;

        /// <summary>
        /// Both wrappers are built from _deviceVM.Proxy only when the channel's parameters are
        /// TCPCommParams; otherwise they stay null and every access is guarded by _isTCPComm.
        /// </summary>
        TCPCommunicationProxy Proxy ;
        TCPCommunicationProxy WriteProxy ;
        /// <summary>
        /// Set once in the constructor and never changed, so the proxy choice for reads and writes
        /// is fixed for the object's lifetime.
        /// </summary>
        bool _isTCPComm;

        /// <summary>
        /// While a flag is true, RefreshData skips polling that setpoint, so a value being written
        /// is not replaced by the device's current setpoint on the next refresh.
        /// </summary>
        internal bool SetpointOneWriting = false;
        internal bool SetpointTwoWriting = false;


        // Commands
        #region Commands and Enable/Disable Properties

        private bool _tareEnabled;
        public bool TareEnabled
        {
            get { return _tareEnabled; }
            set { SetProperty(ref _tareEnabled, value); }
        }

        private Setpoint_Modes _setpointOneMode;
        public Setpoint_Modes SetpointOneMode
        {
            get { return _setpointOneMode; }
            set { SetProperty(ref _setpointOneMode, value); }
        }

        private Setpoint_Modes _setpointTwoMode;
        public Setpoint_Modes SetpointTwoMode
        {
            get { return _setpointTwoMode; }
            set { SetProperty(ref _setpointTwoMode, value); }
        }

        private Run_Modes _state;
        public Run_Modes State
        {
            get { return _state; }
            // The setter writes the new mode to RUN_MODE before updating the cached field. Setting
            // State therefore always reaches the device, even when the value equals the cached
            // one.
            set
            {
                if (!_isTCPComm)
                    _deviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, (ushort)value);
                else
                    WriteProxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, (ushort)value);
                // Maps the mode to a display name that is passed as the third argument of
                // SetProperty; a value outside the six cases keeps "Idle".
                string state_name = "Idle";
                switch (value)
                {
                    case Run_Modes.SYSTEM_IDLE:
                        state_name = "Idle";
                        break;

                    case Run_Modes.SYSTEM_RUN:
                        state_name = "Run";
                        break;

                    case Run_Modes.SYSTEM_WAIT:
                        state_name = "Wait";
                        break;

                    case Run_Modes.SYSTEM_STOP:
                        state_name = "Stop";
                        break;

                    case Run_Modes.SYSTEM_STANDBY:
                        state_name = "Standby";
                        break;

                    case Run_Modes.SYSTEM_PAUSE:
                        state_name = "Pause";
                        break;
                }
                SetProperty(ref _state, value, state_name);
            }
        }

        /// <summary>
        /// Each event is raised with the Can...() result as the sender and EventArgs.Empty as the
        /// argument, so subscribers read the enable state from the sender.
        /// </summary>
        public event EventHandler CanIdleChanged;
        public event EventHandler CanStopChanged;
        public event EventHandler CanWaitChanged;
        public event EventHandler CanRunChanged;
        public event EventHandler CanStandbyChanged;
        public event EventHandler CanPauseChanged;

        #endregion

        #region S1, S2

        private ChannelData _setpointOne;
        public ChannelData SetpointOne
        {
            get { return _setpointOne; }
            set { SetProperty(ref _setpointOne, value); }
        }

        private string _setpointOneValue;
        public string SetpointOneValue
        {
            // The getter overwrites the backing field with SetpointOne.StrValue on every read, so
            // the displayed text always comes from the ChannelData rather than from the last value
            // set.
            get { return _setpointOneValue = SetpointOne.StrValue; }
            // The string is converted with the constructor's precision and written to SETPOINT_1.
            // A background refresh of the Setpoints configuration view is started next, and the
            // local ChannelData value is updated last.
            set
            {
                SetProperty(ref _setpointOneValue, value);
                if (!_isTCPComm)
                    _deviceVM.Proxy.Write<int, float>((int)PlatinumRegisters.SETPOINT_1, value.ToFloat(_precision));
                else
                    WriteProxy.Write<int, float>((int)PlatinumRegisters.SETPOINT_1, value.ToFloat(_precision));
                RefreshSetpointConfigurable();
                SetpointOne.Value = value.ToFloat(_precision);
            }
        }

        private ChannelData _setpointTwo;
        public ChannelData SetpointTwo
        {
            get { return _setpointTwo; }
            set { SetProperty(ref _setpointTwo, value); }
        }

        private string _setpointTwoValue;
        public string SetpointTwoValue
        {
            get { return _setpointTwoValue = SetpointTwo.StrValue; }
            set
            {
                SetProperty(ref _setpointTwoValue, value);
                if (!_isTCPComm)
                    _deviceVM.Proxy.Write<int, float>((int)PlatinumRegisters.SETPOINT_2, value.ToFloat(_precision));
                else
                    WriteProxy.Write<int, float>((int)PlatinumRegisters.SETPOINT_2, value.ToFloat(_precision));
                RefreshSetpointConfigurable();
                SetpointTwo.Value = value.ToFloat(_precision);
            }
        }

        #endregion

        #region UI Binding Properties

        private SystemData _systemData;
        public SystemData SystemData
        {
            get { return _systemData; }
            set { SetProperty(ref _systemData, value); }
        }

        private string _rampSoakCycle;
        public string RampSoakCycle
        {
            get { return _rampSoakCycle; }
            set { SetProperty(ref _rampSoakCycle, value); }
        }

        private string _rampSoakCycleColor = "White";
        public string RampSoakCycleColor
        {
            get { return _rampSoakCycleColor; }
            set { SetProperty(ref _rampSoakCycleColor, value); }
        }

        private string _rampSoakRemaining;
        public string RampSoakRemaining
        {
            get { return _rampSoakRemaining; }
            set { SetProperty(ref _rampSoakRemaining, value); }
        }

        private string _pidPercent1;
        public string PIDPercent1
        {
            get { return _pidPercent1; }
            set { SetProperty(ref _pidPercent1, value); }
        }

        private string _pidPercent2;
        public string PIDPercent2
        {
            get { return _pidPercent2; }
            set { SetProperty(ref _pidPercent2, value); }
        }

        private string _auxilliaryInput;
        public string AuxilliaryInput
        {
            get { return _auxilliaryInput; }
            set { SetProperty(ref _auxilliaryInput, value); }
        }

        public ObservableCollection<SystemStatus> AnnunicatorStates { get; set; }
        public ObservableCollection<SystemStatus> OutputStates { get; set; }
        public ObservableCollection<SystemStatus> AlarmStates { get; set; }
        public ObservableCollection<SystemStatus> DigitalInputStates { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// vm must be a PlatinumDeviceViewModel, because IniControl dereferences the cast result.
        /// When vm is null nothing is initialised, so SystemData and the status collections stay
        /// null.
        /// </summary>
        public PlatinumStatusViewModel(DeviceViewModel vm, int precision)
        {
            _precision = precision;
            if (vm != null)
            {
                _deviceVM = vm;
                var PVM = _deviceVM as PlatinumDeviceViewModel;
                IniControl(PVM, precision);
                // With TCP parameters, two separate wrappers are created, one for reads and one
                // for writes, and _isTCPComm is set; any other channel type uses _deviceVM.Proxy
                // directly.
                if (_deviceVM.Proxy.CommChannel.CommParams is Sensor.CommLib.TCPCommParams)
                {
                    Proxy = new TCPCommunicationProxy("PlatinumStatusViewModel", _deviceVM.Proxy);
                    WriteProxy = new TCPCommunicationProxy("PlatinumStatusViewModel", _deviceVM.Proxy);
                    _isTCPComm = true;
                }
                // The initial read runs on the thread pool so the constructor returns without
                // waiting on the device. It uses the precision passed to the constructor, whereas
                // RefreshData later uses DisplayVM.DecimalPoint.
                Task.Factory.StartNew(() =>
                {
                    float fVal;
                    if (!_isTCPComm)
                        _deviceVM.Proxy.Read(PlatinumRegisters.PEAK_VALUE, out fVal);
                    else
                        Proxy.Read(PlatinumRegisters.PEAK_VALUE, out fVal);
                    _fpeakValue = fVal;
                    SystemData.PeakValue = fVal.ToFloat(precision).ToString();
                    if (!_isTCPComm)
                        _deviceVM.Proxy.Read(PlatinumRegisters.VALLEY_VALUE, out fVal);
                    else
                        Proxy.Read(PlatinumRegisters.VALLEY_VALUE, out fVal);
                    _fvalleyValue = fVal;
                    SystemData.ValleyValue= fVal.ToFloat(precision).ToString();

                    if (!_isTCPComm)
                        _deviceVM.Proxy.Read(PlatinumRegisters.AUXILIARY_INPUT_VALUE, out fVal);
                    else
                        Proxy.Read(PlatinumRegisters.AUXILIARY_INPUT_VALUE, out fVal);
                    AuxilliaryInput = fVal.ToFloat(precision).ToString();

                    if (!_isTCPComm)
                        _deviceVM.Proxy.Read(PlatinumRegisters.PID_OUTPUT, out fVal);
                    else
                        Proxy.Read(PlatinumRegisters.PID_OUTPUT, out fVal);
                    // Formats as "PID 1:  N%" with two spaces. For example, a reading of 42.5 at
                    // one decimal gives "PID 1:  42.5%".
                    PIDPercent1 = string.Format("PID 1:  {0}%", fVal.ToFloat(precision));

                    if (!_isTCPComm)
                        _deviceVM.Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out fVal);
                    else
                        Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out fVal);
                    PIDPercent2 = string.Format("PID 2:  {0}%", fVal.ToFloat(precision));

                    // After the bound values are filled, the tare and ramp/soak state is read and
                    // a full UI-thread refresh is queued.
                    SetTareStatus();
                    ReadRampSoak();
                    Refresh();
                });
            }
        }

        /// <summary>
        /// Returns at once while the device view model has RefreshPause set. Otherwise the work is
        /// queued asynchronously on the UI dispatcher, so every device read inside it runs on the
        /// UI thread. When Application.Current is null, nothing is queued.
        /// </summary>
        public override void Refresh()
        {
            if ((_deviceVM as PlatinumDeviceViewModel).RefreshPause)
                return;
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshData();
                // RefreshData runs before GetSystemState, so the foreground colour it picks uses
                // the alarm states stored by the previous refresh cycle.
                GetSystemState();
                RefreshCanChanged();
            }));
        }

        public void RefreshData()
        {
            // Polling stops silently when there is no device view model or the device reports it
            // is not connected.
            if (_deviceVM == null || !_deviceVM.IsConnected)
                return;
            float fVal = 9999.0f;
            var pVM = _deviceVM as PlatinumDeviceViewModel;
            // The display view model is refreshed first so that DecimalPoint, UnitsIdx and
            // ColorIdx are current before they are used below.
            pVM.DisplayVM.Refresh();
            // Get the decimal precision and Units label
            int precision = pVM.DisplayVM.DecimalPoint;
            // UnitsIdx 0 gives no units, 1 gives "°C", and any other value gives "°F".
            SystemData.SystemValue.Units = (pVM.DisplayVM.UnitsIdx == 0) ? string.Empty : (pVM.DisplayVM.UnitsIdx == 1) ? "°C" : "°F";
            SystemData.SystemValue.Name = ReadInputType();
            // Both configuration view models are looked up by their Name; either may be null when
            // no entry has that name.
            var inVM = pVM.DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Inputs")).FirstOrDefault() as InputConfigureViewModel;
            var spVM = pVM.DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Setpoints")).FirstOrDefault() as SetPointConfigureViewModel;
            try
            {
                // A process input has no temperature units
                if (inVM != null)
                {
                    // When the input type name equals the Process member's name, the units are
                    // cleared even though UnitsIdx may have set °C or °F.
                    if (SystemData.SystemValue.Name.Equals(ProcessInputTypes.Process.ToString()))
                        SystemData.SystemValue.Units = string.Empty;
                }
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out fVal);
                else
                    Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out fVal);
                SystemData.SystemValue.Value = fVal.ToFloat(precision);
                // Alarm 1's colour wins when it is active, then alarm 2's. Only when neither alarm
                // is active is the display colour index used.
                SystemData.ForegroundColor = AlarmStates[0].Status ? AlarmStates[0].DisplayColor : AlarmStates[1].Status ? AlarmStates[1].DisplayColor : GetForeground(pVM.DisplayVM.ColorIdx);
            }
            catch
            {
                // If anything in the try block throws, the current input is read again and the
                // value is stored, but the units and foreground colour are left unchanged.
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out fVal);
                else
                    Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out fVal);
                SystemData.SystemValue.Value = fVal.ToFloat(precision);
            }

            // The device's current setpoint is stored through the backing field rather than the
            // SetpointOneValue setter. This avoids writing the polled value back to SETPOINT_1 and
            // starting a configuration refresh on every poll.
            if (!SetpointOneWriting) {
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_1, out fVal);
                else
                    Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_1, out fVal);
                SetpointOne.Value = fVal.ToFloat(precision);
                SetProperty(ref _setpointOneValue, SetpointOne.StrValue);
            }
            if (!SetpointTwoWriting) {
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_2, out fVal);
                else
                    Proxy.Read(PlatinumRegisters.CURRENT_SETPOINT_2, out fVal);
                SetpointTwo.Value = fVal.ToFloat(precision);
                SetProperty(ref _setpointTwoValue, SetpointTwo.StrValue);
            }
            ushort value;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read((int)PlatinumRegisters.SETPOINT_1_CFG, out value);
            else
                Proxy.Read((int)PlatinumRegisters.SETPOINT_1_CFG, out value);
            // Enum.TryParse on a numeric string succeeds for any ushort, so the mode takes the raw
            // register value even when no named member matches it.
            if (Enum.TryParse(value.ToString(), out Setpoint_Modes mode))
                SetpointOneMode = mode;

            if (!_isTCPComm)
                _deviceVM.Proxy.Read((int)PlatinumRegisters.SETPOINT_2_CFG, out value);
            else
                Proxy.Read((int)PlatinumRegisters.SETPOINT_2_CFG, out value);
            if (Enum.TryParse(value.ToString(), out mode))
                SetpointTwoMode = mode;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.PEAK_VALUE, out fVal);
            else
                Proxy.Read(PlatinumRegisters.PEAK_VALUE, out fVal);
            SystemData.PeakValue = fVal.ToFloat(precision).ToString();
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.VALLEY_VALUE, out fVal);
            else
                Proxy.Read(PlatinumRegisters.VALLEY_VALUE, out fVal);
            SystemData.ValleyValue = fVal.ToFloat(precision).ToString();

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.AUXILIARY_INPUT_VALUE, out fVal);
            else
                Proxy.Read(PlatinumRegisters.AUXILIARY_INPUT_VALUE, out fVal);
            if ((spVM?.SetpointOne.AuxiliaryInputs) != null)
                AuxilliaryInput = fVal.ToFloat(precision).ToString();
            else
                AuxilliaryInput = fVal.ToFloat(precision).ToString();

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.PID_OUTPUT, out fVal);
            else
                Proxy.Read(PlatinumRegisters.PID_OUTPUT, out fVal);
            PIDPercent1 = string.Format("PID 1:  {0}%", fVal.ToFloat(precision));

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out fVal);
            else
                Proxy.Read(PlatinumRegisters.PID_2_OUTPUT, out fVal);
            PIDPercent2 = string.Format("PID 2:  {0}%", fVal.ToFloat(precision));

            SetTareStatus();
            ReadRampSoak();
        }

        /// <summary>
        /// Reads the run mode, alarm, output, annunciator and digital-input registers and updates
        /// the bound status collections. It indexes those collections directly, so it relies on the
        /// 6/6/2/1 entries made by IniSystemStatusCollection.
        /// </summary>
        public void GetSystemState()
        {
            uint value;
            ushort shortValue;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.RUN_MODE, out shortValue);
            else
                Proxy.Read(PlatinumRegisters.RUN_MODE, out shortValue);
            // Stores the polled mode through the field, not the State setter, so polling never
            // writes RUN_MODE back to the device.
            SetProperty(ref _state, (Run_Modes)shortValue);
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.SYSTEM_STATUS, out value);
            else
                Proxy.Read(PlatinumRegisters.SYSTEM_STATUS, out value);

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.EnumAlarmConfiguration_Alarm_1.ALARM_STATE, out shortValue);
            else
                Proxy.Read(Peldenor.Configuration.Platinum.EnumAlarmConfiguration_Alarm_1.ALARM_STATE, out shortValue);
            // Alarm 1 is active when bit 0x01 of its ALARM_STATE register is set; alarm 2 below
            // tests bit 0x02 of its own register.
            AlarmStates[0].Status = (shortValue & 0x01) > 0;
            AlarmStates[0].Tip = "Alarm 1";
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.MB_Alarm_Registers.MB_ALM_INDICATION_1, out shortValue);
            
            else
                Proxy.Read(Peldenor.Configuration.Platinum.MB_Alarm_Registers.MB_ALM_INDICATION_1, out shortValue);
            // An active alarm takes its colour from its indication register through
            // GetAlarmStatusColor; an inactive one is shown in Silver.
            AlarmStates[0].DisplayColor = AlarmStates[0].Status ? GetAlarmStatusColor(shortValue) : "Silver";
            
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.EnumAlarmConfiguration_Alarm_2.ALARM_STATE, out shortValue);
            else
                Proxy.Read(Peldenor.Configuration.Platinum.EnumAlarmConfiguration_Alarm_2.ALARM_STATE, out shortValue);

            AlarmStates[1].Status = (shortValue & 0x02) > 0;
            AlarmStates[1].Tip = "Alarm 2";
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.MB_Alarm_Registers.MB_ALM_INDICATION_2, out shortValue);
            else
                Proxy.Read(Peldenor.Configuration.Platinum.MB_Alarm_Registers.MB_ALM_INDICATION_2, out shortValue);
            AlarmStates[1].DisplayColor = AlarmStates[1].Status ? GetAlarmStatusColor(shortValue) : "Silver";

            var pVM = _deviceVM as PlatinumDeviceViewModel;
            const int OUTPUT_TYPE_BASE = 0x0400;
            // Output i's on/off state comes from register OUTPUT_BASE + i, where any nonzero value
            // means on. Its hardware type comes from OUTPUT_TYPE_BASE + i * 32, so the six type
            // addresses are 0x0400, 0x0420, 0x0440, 0x0460, 0x0480 and 0x04A0.
            for (int i = 0; i < 6; i++)
            {
                ushort item;
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read((PlatinumRegisters)((int)PlatinumRegisters.OUTPUT_BASE + i), out item);
                else
                    Proxy.Read((PlatinumRegisters)((int)PlatinumRegisters.OUTPUT_BASE + i), out item);
                OutputStates[i].Status = item > 0;
                ushort type;
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(OUTPUT_TYPE_BASE + i * 32, out type);
                else
                    Proxy.Read(OUTPUT_TYPE_BASE + i * 32, out type);
                OutputStates[i].Tip = GetOutputHardwareType(type);
                OutputStates[i].DisplayColor = OutputStates[i].Status ? GetForeground(pVM.DisplayVM.ColorIdx, "Silver") : "Silver";
            }


            // The mode list is rebuilt on every poll from both proxies and is used only to turn
            // mode codes into display names.
            var annunciatorModes = PlatinumUIHelper.CreateAnnunciatorModes(_deviceVM.Proxy, Proxy);
            const int ANNUNCIATOR_STATUS_BASE = 0x05E1;

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.ANNUNCIATOR_BASE, out shortValue, 2);
            else
                Proxy.Read(PlatinumRegisters.ANNUNCIATOR_BASE, out shortValue, 2);

            // The annunciator bits start at bit 2. After this shift, bit 0 belongs to annunciator
            // 0. For example, 0xA4 (binary 10100100) becomes 41 (101001), which turns annunciators
            // 0, 3 and 5 on.
            shortValue >>= 2;
            ushort indicator;
            for (int i = 0; i < 6; i++)
            {
                AnnunicatorStates[i].Status = (shortValue & 0x01) == 1;
                shortValue >>= 1;
                // Each annunciator's mode is read from ANNUNCIATOR_STATUS_BASE + i * 4, giving
                // addresses 0x05E1, 0x05E5 and so on up to 0x05F5.
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read((int)ANNUNCIATOR_STATUS_BASE + i * 4, out indicator, 2);
                else
                    Proxy.Read((int)ANNUNCIATOR_STATUS_BASE + i * 4, out indicator, 2);
                // A register value of 0xFFFF is treated as mode 0.
                MB_Annunciator_Mode mode = (MB_Annunciator_Mode)((indicator != 0xFFFF) ? indicator : 0);
                // Enum.GetName returns null for a value with no named member. In that case no code
                // matches, and the tip becomes null.
                string modeName = Enum.GetName(typeof(MB_Annunciator_Mode), mode);
                var obj = annunciatorModes.Where(qq => (qq as ObjectCodeName).Code.Equals(modeName)).FirstOrDefault() as ObjectCodeName;
                // The friendly name from the mode list is preferred, with the enum member name as
                // the fallback.
                AnnunicatorStates[i].Tip = obj != null ? obj.Name : modeName;
                AnnunicatorStates[i].DisplayColor = AnnunicatorStates[i].Status ? GetForeground(pVM.DisplayVM.ColorIdx, "Silver") : "Silver";
            }

            // Only bit 0 of this register is used, for the single digital-input indicator.
            const int DIGITAL_INPUT_STATE = 0x021E;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(DIGITAL_INPUT_STATE, out shortValue);
            else
                Proxy.Read(DIGITAL_INPUT_STATE, out shortValue);
            DigitalInputStates[0].Status = (shortValue & 0x01) == 1;
            DigitalInputStates[0].DisplayColor = DigitalInputStates[0].Status ? GetForeground(pVM.DisplayVM.ColorIdx, "Silver") : "Silver";

            ushort tare;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.TARE_STATE, out tare, 2);
            else
                Proxy.Read(PlatinumRegisters.TARE_STATE, out tare, 2);

            if (!_isTCPComm)
                _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.MB_Input_Registers.MB_IN_SENSOR_TARE, out shortValue, 2);
            else
                Proxy.Read(Peldenor.Configuration.Platinum.MB_Input_Registers.MB_IN_SENSOR_TARE, out shortValue, 2);
        }

        /// <summary>
        /// Get the output type i.e. is it analog,
        /// hight resolution or mechanical relay and
        /// the index of hardware inside output type group.
        /// </summary>
        /// <param name="value">output type value read from the device.</param>
        /// <returns>output action name.</returns>
        private string GetOutputHardwareType(ushort value)
        {
            // The top four bits hold the hardware index within the output group, and the low
            // twelve bits hold the output kind. For example, 0x2000 plus the OUTPUT_RELAY_1 code
            // gives "SPST Relay 2".
            var type = (value & 0xF000) >> 12;
            // The cases mix two enums, and C# rejects duplicate case labels, so their values must
            // all differ. A kind that matches no case produces an empty string.
            switch (value & 0x0FFF)
            {
                case (int)MB_Output_State.OUTPUT_NONE:
                    return "No output";

                case (int)MB_Output_State.OUTPUT_RELAY_1:
                    return $"{"SPST Relay"} {type}";

                case (int)MB_Output_State.OUTPUT_ON_OFF:
                    return $"{"SSR"} {type}";

                case (int)MB_Output_State.OUTPUT_RELAY_2:
                    return $"{"SPDT Relay"} {type}";

                case (int)MB_Output_State.OUTPUT_DCPULSE:
                    return $"{"DCPulse"} {type}";

                case (int)MB_Output_HW_EXTENTION_TYPE.OUTPUT_HW_EXTENTION_DCPULSE:
                    return $"{"Isolated DCPulse"} {type}";

                case (int)MB_Output_State.OUTPUT_ANALOG:
                    return $"{"Analog"} {type}";

                case (int)MB_Output_HW_EXTENTION_TYPE.OUTPUT_HW_EXTENTION_ANALOG:
                    return $"{ "Isolated Analog" } {type}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the alarm status
        /// </summary>
        /// <param name="value">alarm status code value read from the device</param>
        /// <returns>color name that should match with the status.</returns>
        private string GetAlarmStatusColor(ushort value)
        {
            // High trip maps to red, low trip to green and high-low trip to orange; any other
            // code, including zero, also gives green.
            switch (value)
            {
                case (ushort)MB_Alarm_Indication.MB_ALM_HIGH_TRIP:
                    return "Red";
                case (ushort)MB_Alarm_Indication.MB_ALM_LOW_TRIP:
                    return "Green";
                case (ushort)MB_Alarm_Indication.MB_ALM_HIGH_LOW_TRIP:
                    return "#FFBF00";//Orange
                default:
                    return "Green";
            }
        }

        #endregion

        #region UI Actions

        #region UI Event Handlers
        /// <summary>
        /// Each Can...() method is true unless the cached State already equals that mode. Because
        /// the cache is updated by both the setter and polling, the result follows the device after
        /// each refresh.
        /// </summary>
        public bool CanRun()
        {
            return State != Run_Modes.SYSTEM_RUN;
        }

        public void OnCanRunChanged()
        {
            CanRunChanged?.Invoke(CanRun(), EventArgs.Empty);
        }

        /// <summary>
        /// Writes the mode through the State setter, then raises all six Can...Changed events,
        /// because a mode change can flip the previous mode's command back to enabled.
        /// </summary>
        public void Run()
        {
            State = Run_Modes.SYSTEM_RUN;
            RefreshCanChanged();
        }

        public bool CanStop()
        {
            return State != Run_Modes.SYSTEM_STOP;
        }

        public void OnCanStopChanged()
        {
            CanStopChanged?.Invoke(CanStop(), EventArgs.Empty);
        }

        public void Stop()
        {
            State = Run_Modes.SYSTEM_STOP;
            RefreshCanChanged();
        }

        public bool CanIdle()
        {
            return State != Run_Modes.SYSTEM_IDLE;
        }

        public void OnCanIdleChanged()
        {
            CanIdleChanged?.Invoke(CanIdle(), EventArgs.Empty);
        }

        public void Idle()
        {
            State = Run_Modes.SYSTEM_IDLE;
            RefreshCanChanged();
        }

        public bool CanPause()
        {
            return State != Run_Modes.SYSTEM_PAUSE;
        }

        public void OnCanPauseChanged()
        {
            CanPauseChanged?.Invoke(CanPause(), EventArgs.Empty);
        }

        public void Pause()
        {
            State = Run_Modes.SYSTEM_PAUSE;
            RefreshCanChanged();
        }

        public bool CanWait()
        {
            return State != Run_Modes.SYSTEM_WAIT;
        }

        public void OnCanWaitChanged()
        {
            CanWaitChanged?.Invoke(CanWait(), EventArgs.Empty);
        }

        public void Wait()
        {
            State = Run_Modes.SYSTEM_WAIT;
            RefreshCanChanged();
        }

        public bool CanStandby()
        {
            return State != Run_Modes.SYSTEM_STANDBY;
        }

        public void OnCanStandbyChanged()
        {
            CanStandbyChanged?.Invoke(CanStandby(), EventArgs.Empty);
        }

        public void Standby()
        {
            State = Run_Modes.SYSTEM_STANDBY;
            RefreshCanChanged();
        }

        /// <summary>
        /// All six events are raised, not just the one that changed, since leaving a mode enables
        /// its command again.
        /// </summary>
        private void RefreshCanChanged()
        {
            OnCanRunChanged();
            OnCanWaitChanged();
            OnCanStandbyChanged();
            OnCanPauseChanged();
            OnCanIdleChanged();
            OnCanStopChanged();
        }

        /// <summary>
        /// Writes 1 to TARE_RESET; SetTareStatus later reports whether the tare is in progress.
        /// </summary>
        public void Tare()
        {
            if (!_isTCPComm)
                _deviceVM.Proxy.Write(PlatinumRegisters.TARE_RESET, (ushort)1);
            else
                WriteProxy.Write(PlatinumRegisters.TARE_RESET, (ushort)1);
        }

        /// <summary>
        /// Shows the manual control window modally, owned by the main window; any exception while
        /// creating or showing it is discarded.
        /// </summary>
        public void ManualControl()
        {
            try 
            {
                var win = new ManualControlWindowView()
                {
                    DataContext = new ManualControlWindowViewModel(_deviceVM),
                    Owner = Application.Current.MainWindow,
                };
                win.ShowDialog();
            }
            catch { }
        }

        public void Calibrate()
        {
            try
            {
                var win = new CalibrationWindow();
                // The calibration view model receives a callback that closes this window, so it
                // can end the modal dialog itself; exceptions are logged through the device's UI
                // logger.
                win.DataContext = new CalibrationWindowViewMode(_deviceVM, () => { win.Close(); } );
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                _deviceVM.UILogger.LogError("Calibrate", "Exception: \r\n" + ex?.Message + "\r\n" + ex?.StackTrace);
            }
        }

        /// <summary>
        /// Writes 1 to the LATCH_RESET control function register.
        /// </summary>
        public void LatchReset()
        {
            if (!_isTCPComm)
                _deviceVM.Proxy.Write(EnumControlFunctions.LATCH_RESET, (ushort)1);
            else
                WriteProxy.Write(EnumControlFunctions.LATCH_RESET, (ushort)1);
        }

        /// <summary>
        /// Seeds the peak register with -9999.9, the negative of the 9999.9 written by ResetValley.
        /// </summary>
        public void ResetPeak()
        {
            if (!_isTCPComm)
                _deviceVM.Proxy.Write(PlatinumRegisters.PEAK_VALUE, -9999.9f);
            else
                WriteProxy.Write(PlatinumRegisters.PEAK_VALUE, -9999.9f);
        }

        public void ResetValley()
        {
            if (!_isTCPComm)
                _deviceVM.Proxy.Write(PlatinumRegisters.VALLEY_VALUE, 9999.9f);
            else
                WriteProxy.Write(PlatinumRegisters.VALLEY_VALUE, 9999.9f);
        }
        #endregion

        /// <summary>
        /// initialize the control, it's called in constructor.
        /// </summary>
        /// <param name="vm">device view model</param>
        private void IniControl(PlatinumDeviceViewModel vm, int precision)
        {
            // Both setpoints start as "--" until the first RefreshData replaces them with device
            // values.
            _setpointOne = new ChannelData { Name = "Setpoint 1", Value = 0, StrValue = "--"};
            _setpointTwo = new ChannelData { Name = "Setpoint 2", Value = 0, StrValue = "--"};
            vm.DisplayVM.Refresh();
            int uIdx = vm.DisplayVM.UnitsIdx;
            // The initial units use the same UnitsIdx mapping as RefreshData, and the colour uses
            // GetForeground's default of "White".
            SystemData = new SystemData
            {
                SystemValue = new ChannelData
                {
                    Name = string.Empty,
                    Value = 0,
                    StrValue = "--",
                    Units = (uIdx == 0) ? string.Empty : (uIdx == 1) ? "°C" : "°F"
                },

                PeakValue = "--",
                ValleyValue = "--",
                ForegroundColor = GetForeground(vm.DisplayVM.ColorIdx)
            };
            // The status collections must exist before the constructor's background task triggers
            // GetSystemState, which indexes into them.
            IniSystemStatusCollection();
        }

        /// <summary>
        /// Get the foreground color based on the display color index.
        /// </summary>
        public string GetForeground(int colorIndex, string defaultColor = "White")
        {
            // Index 1 is green, 2 red and 3 orange; any other index returns defaultColor, which is
            // "White" unless the caller passes another, as the status indicators do with "Silver".
            switch (colorIndex)
            {
                case 1: return "Green";
                case 2: return "Red";
                case 3: return "#FFBF00";//Orange
                default: return defaultColor;
            }
        }

        /// <summary>
        /// initialize the system status.
        /// </summary>
        private void IniSystemStatusCollection()
        {
            AnnunicatorStates = new ObservableCollection<SystemStatus>();
            AlarmStates = new ObservableCollection<SystemStatus>();
            OutputStates = new ObservableCollection<SystemStatus>();
            DigitalInputStates = new ObservableCollection<SystemStatus>();
            // The counts made here (6 annunciators, 6 outputs, 2 alarms, 1 digital input) match
            // the fixed loops and indexes in GetSystemState and RefreshData.
            for (int i = 0; i < 6; i++)
            {
                AnnunicatorStates.Add(new SystemStatus { Name = "Annunicator", Status = false, Index = i });
                OutputStates.Add(new SystemStatus { Name = "Output", Status = false, Index = i });
            }

            for (int i = 0; i < 2; i++)
            {
                AlarmStates.Add(new SystemStatus { Name = "Alarm", Status = false, Index = i });
            }

            DigitalInputStates.Add(new SystemStatus { Name = "DigitalInput", Status = false, Index = 0 });
        }

        /// <summary>
        /// Refreshes the Setpoints configuration view after a setpoint write. The lookup runs on
        /// the calling thread, the refresh on the thread pool, and a missing view is ignored
        /// through the null-conditional call.
        /// </summary>
        private void RefreshSetpointConfigurable()
        {
            var pVM = _deviceVM as PlatinumDeviceViewModel;
            if (pVM.DeviceConfigurableViewModels != null)
            {
                var setpointConfigVM = pVM.DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Setpoints")).FirstOrDefault() as SetPointConfigureViewModel;
                Task.Run(() =>
                {
                    setpointConfigVM?.RefreshSetpoints();
                });
            }
        }

        /// <summary>
        /// TareEnabled is true only when the tare step is 2 and the sensor tare state reads 1; any
        /// other step, or a state of 2, disables it.
        /// </summary>
        private void SetTareStatus()
        {
            ushort step = 0;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.TARE_STATE, out step);
            else
                Proxy.Read(PlatinumRegisters.TARE_STATE, out step);
            if (step == 2)
            {
                // on second step, check the channel state which is either "IN PROGRESS"=1 or "FAILED"=2
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(Peldenor.Configuration.Platinum.MB_Input_Registers.MB_IN_SENSOR_TARE, out step);
                else
                    Proxy.Read(Peldenor.Configuration.Platinum.MB_Input_Registers.MB_IN_SENSOR_TARE, out step);
                TareEnabled = step == 1;
            }
            else
            {
                TareEnabled = false; // not on tare operation.
            }
        }

        /// <summary>
        /// When the configuration register is zero, ramp/soak is shown as inactive with no
        /// remaining time. Otherwise the state bits, the profile and segment numbers, and the
        /// remaining time are read and formatted.
        /// </summary>
        private void ReadRampSoak()
        {
            ushort activeIndex;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.RAMP_SOAK_CONFIGURATION, out activeIndex, 2);
            else
                Proxy.Read(PlatinumRegisters.RAMP_SOAK_CONFIGURATION, out activeIndex, 2);
            if (activeIndex != 0)
            {
                // ramp_soak in progress..
                ushort rampSoakActive;
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.RAMP_SOAK_STATE, out rampSoakActive);
                else
                    Proxy.Read(PlatinumRegisters.RAMP_SOAK_STATE, out rampSoakActive);
                // Bit 0x04 means Ramp and bit 0x08 means Soak, with Ramp taking precedence; when
                // neither is set the text is "Inactive ".
                RampSoakCycle = (rampSoakActive & 0x4) != 0 ? "Ramp " : (rampSoakActive & 0x08) != 0 ? "Soak" : "Inactive ";
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.RAMP_SOAK_PROFILE_NUMBER, out activeIndex, 2);
                else
                    Proxy.Read(PlatinumRegisters.RAMP_SOAK_PROFILE_NUMBER, out activeIndex, 2);
                ushort segmentIndex;
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.RAMP_SOAK_SEGMENT_NUMBER, out segmentIndex, 2);
                else
                    Proxy.Read(PlatinumRegisters.RAMP_SOAK_SEGMENT_NUMBER, out segmentIndex, 2);
                // activeIndex is reused for the profile number. For example, Ramp in profile 2,
                // segment 3 gives "Ramp  profile(2)-segment(3)", with two spaces because of the
                // trailing space in "Ramp ".
                RampSoakCycle = $"{RampSoakCycle} profile({activeIndex})-segment({segmentIndex})";
                RampSoakCycleColor = "White";
                if (!RampSoakCycle.Equals("Inactive")) {
                    // Bit 0x10 adds " (P)" in LightSkyBlue and is checked before bit 0x80, which
                    // adds " (E)" in LightPink, so when both are set only (P) appears.
                    if ((rampSoakActive & 0x10) != 0)
                    {
                        RampSoakCycle += " (P)";
                        RampSoakCycleColor = "LightSkyBlue";
                    }
                    else if ((rampSoakActive & 0x80) != 0)
                    {
                        RampSoakCycle += " (E)";
                        RampSoakCycleColor = "LightPink";
                    }
                }
                uint seconds;
                if (!_isTCPComm)
                    _deviceVM.Proxy.Read(PlatinumRegisters.RAMP_SOAK_TIMER_REMAIN_SECONDS, out seconds);
                else
                    Proxy.Read(PlatinumRegisters.RAMP_SOAK_TIMER_REMAIN_SECONDS, out seconds);
                if ((seconds & 0x80000000) != 0) // negative value, take its complement..
                    seconds = (~seconds) & 0x7FFFFFFF;
                // The register value is divided by 1000 and then split into hours, minutes and
                // seconds. For example, 3,723,000 gives 3723 seconds, which formats as "01:02:03".
                // Hours above 99 print with more than two digits.
                int secs = (int)seconds / 1000;
                int hourSeconds = secs % 60;
                int sec2 = secs / 60;
                int minSec = sec2 % 60;
                int sec3 = sec2 / 60;
                RampSoakRemaining = sec3.ToString("D2") + ":" + minSec.ToString("D2") + ":" + hourSeconds.ToString("D2");              
            }
            else {
                // An inactive ramp/soak always resets the colour to White and clears the remaining
                // time.
                RampSoakCycleColor = "White";
                RampSoakCycle = "Inactive";
                RampSoakRemaining = string.Empty;
            }
        }

        /// <summary>
        /// Returns the ProcessInputTypes member name for the register value. When the value has no
        /// named member, Enum.GetName yields null, TryParse fails, and the Process name is
        /// returned.
        /// </summary>
        private string ReadInputType()
        {
            ushort value = 0;
            if (!_isTCPComm)
                _deviceVM.Proxy.Read(PlatinumRegisters.TARE_STATE, out value);
            else
                Proxy.Read(PlatinumRegisters.TARE_STATE, out value);

            var defaultValue = ProcessInputTypes.Process.ToString();
            var name = Enum.GetName(typeof(ProcessInputTypes), value);
            if (Enum.TryParse(name, out ProcessInputTypes ptype))
                return ptype.ToString();
            else
                return defaultValue;
        }
        #endregion
    }

}
