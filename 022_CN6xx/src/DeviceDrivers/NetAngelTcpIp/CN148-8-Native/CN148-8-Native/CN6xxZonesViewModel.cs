/*
 * View model for the CN6xx system settings and its list of sensing zones. The constructor builds
 * the option lists from CN6xxObjectFactory and reads the current settings from device registers
 * straight into backing fields, so nothing is written back during load. It also creates one
 * SensingZone per sensor, enabled according to the ActiveZones bit mask. Most public setters write
 * one register through CN6xxHelper.SingleRegisterWrite, and a sensor-type change cascades into the
 * subtype and unit lists, the visibility flags and clearing the device's live data. Commands
 * switch between run and program mode, start or stop profiles on every zone, and collect setpoints
 * for PID zones.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using Peldenor.Util;
using Peldenor.UISupport;
using Peldenor.Sensor.CommLib;
using Peldenor.Logger;

namespace Peldenor.Configuration.CN6xx
{
    public class CN6xxZonesViewModel : ConfigurableViewModel
    {
        #region Private Members
        CN6xxSensorType _selectedSensorType;

        /// <summary>
        /// Public backing field for IsTemperatureSensor. It is true for thermocouple and both RTD
        /// types.
        /// </summary>
        public bool _isTemperatureSensor;
        
        int _selectedSubTypeIndex;

        int _selectedUnitIndex;

        int _selectedDigit;

        CN6xxSystemStates _systemState;

        string _systemStateString;

        /// <summary>
        /// Recomputed from _systemState on every get of NextSwitchableState.
        /// </summary>
        CN6xxSystemStates _nextSwitchableState;

        bool _systemAlarmLatch;

        ushort _scanTime;

        CN6xxAlarmTypeNameCode _selectedAlarmType;

        CN6xxSystemStates _selectedStartState;

        bool _isControlOn;

        bool _isPIDEnabled;
        #endregion

        #region UI Properties
        bool _unitListVisible;
        public bool UnitListVisible
        {
            set
            {
                SetProperty(ref _unitListVisible, value);
            }
            get
            {
                return _unitListVisible;
            }
        }

        bool _unitVisible;
        public bool UnitVisible
        {
            set
            {
                SetProperty(ref _unitVisible, value);
            }
            get
            {
                return _unitVisible;
            }
        }

        string _singleMeasureUnit;
        public string SingleMeasureUnit
        {
            set
            {
                SetProperty(ref _singleMeasureUnit, value); 
            }
            get
            {
                return _singleMeasureUnit;
            }
        }

        bool _alarmLatchVisible;
        public bool AlarmLatchVisible
        {
            set { SetProperty(ref _alarmLatchVisible, value); }
            get
            {
                return _alarmLatchVisible;
            }
        }

        #endregion

        #region View Properties

        public ObservableCollection<SensingZone> SensingZones { get; set; }

        public ObservableCollection<CN6xxSensorType> SensorTypes { get; set; }

        public ObservableCollection<string> SensorSubTypes { get; set; }

        public ObservableCollection<string> AvailableUnits { get; set; }

        public ObservableCollection<CN6xxAlarmTypeNameCode> SystemAlarmTypes { get; set; }

        public ObservableCollection<CN6xxRelayUnit> RelayOptions { get; set; }

        public ObservableCollection<CN6xxSystemStates> SystemStartStates { get; set; }

        public ObservableCollection<int> Digits { get; set; }

        /// <summary>
        /// The setter reads value.Code before anything else, so a null value throws. If the
        /// SENSOR_TYPE write reports failure, the selection stays as it was and none of the steps
        /// below run.
        /// </summary>
        public CN6xxSensorType SelectedSensorType
        {
            get
            { 
                return _selectedSensorType; 
            }
            set
            {
                if (!CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SENSOR_TYPE, (ushort)value.Code))
                    return;

                SetProperty(ref _selectedSensorType, value);
  
                // Order matters here. The temperature flag is set first. The subtype and unit
                // lists are then rebuilt, which also reads the subtype and unit or digit
                // registers. Only after that are the type and digit pushed into the device view
                // model.
                SetIsTemperaturSensorFlag();

                UpdateSensorSubType();

                // The constructor only accepts a CN6xxDeviceViewModel, so this cast yields that
                // type.
                var dvm = DeviceVM as CN6xxDeviceViewModel;
                dvm.SensorType = (ushort)_selectedSensorType.Code;
                dvm.Digits = (ushort)_selectedDigit;

                // Clears data collected under the previous sensor type. channelObj is private to
                // this class and taken only here.
                lock (channelObj)
                {
                    dvm.DeviceInputData?.Clear();
                    dvm.DeviceLiveDataCollection?.Clear();
                }
            }
        }

        public bool IsTemperatureSensor
        {
            get
            {
                return _isTemperatureSensor;
            }
            set
            {
                SetProperty(ref _isTemperatureSensor, value);
            }
        }

        public int SelectedSubTypeIndex
        {
            get
            {
                return _selectedSubTypeIndex;
            }
            set
            {
                // An index of -1 casts to 0xFFFF. That value is stored without a register write.
                // Any other index is written first and dropped if the write fails.
                if ((ushort)value != 0xFFFF)
                {
                    if (!CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SENSOR_SUBTYPE, (ushort)value))
                        return;
                }

                SetProperty(ref _selectedSubTypeIndex, value);
            }
        }

        public int SelectedUnitIndex
        {
            get
            {
                return _selectedUnitIndex;
            }
            // Unlike the subtype setter, the field is updated before the write and the write's
            // result is ignored. An index of -1 only updates the field and leaves DeviceVM.Unit
            // unchanged.
            set
            {
                SetProperty(ref _selectedUnitIndex, value);

                if ((ushort)value != 0xFFFF)
                {
                    CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.TEMPERATURE_SCALE, (ushort)value);

                    DeviceVM.Unit = (ushort)value;
                }
            }
        }

        public int SelectedDigit
        {
            get
            {
                return _selectedDigit;
            }
            set
            {
                // The write's result is ignored, so the field changes even if the device rejected
                // the value.
                CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.DECIMAL_POINT, (ushort)value);

                SetProperty(ref _selectedDigit, value);
            }
        }

        public CN6xxSystemStates SystemState
        {
            get
            {
                return _systemState;
            }

            // Setting the state also derives the next state for the toggle button: RUN_MODE gives
            // PROGRAM_MODE, and any other state gives RUN_MODE. The label is refreshed from that
            // next state.
            set
            {
                SetProperty(ref _systemState, value);

                NextSwitchableState = (_systemState == CN6xxSystemStates.RUN_MODE)? CN6xxSystemStates.PROGRAM_MODE : CN6xxSystemStates.RUN_MODE;
                SystemStateString = GetNextStateString(NextSwitchableState);
            }
        }

        /// <summary>
        /// The getter ignores _systemStateString and always derives the text from
        /// NextSwitchableState. The setter only stores the value through SetProperty.
        /// </summary>
        public string SystemStateString
        {
            get
            {
                return GetNextStateString(NextSwitchableState);
            }

            set
            {
                SetProperty(ref _systemStateString, value);
            }
        }

        /// <summary>
        /// Any state other than the two modes falls back to "Program Mode".
        /// </summary>
        public string GetNextStateString(CN6xxSystemStates state)
        {
            switch (state)
            {
                case CN6xxSystemStates.PROGRAM_MODE:
                    return "Program Mode";
                case CN6xxSystemStates.RUN_MODE:
                    return "Run Mode";
                default:
                    return "Program Mode";
            }
        }

        /// <summary>
        /// The getter recomputes the value from _systemState each time, so a value stored through
        /// the setter is replaced on the next read.
        /// </summary>
        public CN6xxSystemStates NextSwitchableState
        {
            get
            {
                _nextSwitchableState = (_systemState == CN6xxSystemStates.RUN_MODE)? CN6xxSystemStates.PROGRAM_MODE : CN6xxSystemStates.RUN_MODE;
                return _nextSwitchableState;
            }

            set
            {
                SetProperty(ref _nextSwitchableState, value);
            }
        }

        public bool SystemAlarmLatch
        {
            get
            {
                return _systemAlarmLatch;
            }
            set
            {
                SetProperty(ref _systemAlarmLatch, value);

                // The latch is written as 1 or 0 after the field has been updated, and the write's
                // result is ignored.
                CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SYSTEM_ALARM_LATCH, value? (ushort)0x1 : (ushort)0x0);
            }
        }

         public ushort ScanTime
        {
            get
            {
                return _scanTime;
            }
            // On an exception a message box shows the message and stack trace. Then a new
            // Exception is thrown that carries the original message and the original's inner
            // exception.
            set
            {
                try
                {
                    CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SCAN_TIME, value);

                    SetProperty(ref _scanTime, value);
                }
                catch (Exception e)
                {
                    MessageBox.Show("ScanTime Exception: \r\n" + e.Message + "\r\n" + e.StackTrace, "Error");
                    throw new Exception(e.Message, e.InnerException);
                }

            }
        }

        public CN6xxAlarmTypeNameCode SelectedAlarmType
        {
            get
            {
                return _selectedAlarmType;
            }
            set
            {
                // value.Code is read before the write, so null throws. The latch option is hidden
                // only for the split A/B ("User Defined") type.
                CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SYSTEM_ALARM_TYPE, (ushort)value.Code);

                SetProperty(ref _selectedAlarmType, value); 

                AlarmLatchVisible = (value.Code == CN6xxAlarmType.ALARM_SPLIT_A_B)? false : true;
            }
        }

        public CN6xxSystemStates SelectedStartState
        {
            get
            {
                return _selectedStartState;
            }
            set
            {
                // The start state is written as its numeric enum value, and the field is updated
                // whatever the write returns.
                CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.STARTUP_STATE, (ushort)value);

                SetProperty(ref _selectedStartState, value);
            }
        }

        public bool IsControlON
        {
            set { SetProperty(ref _isControlOn, value); }
            get
            {
                return _isControlOn;
            }
        }

        public bool IsPIDEnabled
        {
            set { SetProperty(ref _isPIDEnabled, value); }
            get
            {
                return _isPIDEnabled;
            }
        }
        #endregion
        private object channelObj = new object();

        #region CTOR
        public CN6xxZonesViewModel(CN6xxDeviceViewModel vm)
            : base(vm)
        {
            {
                ushort val;

                // The lists are built first because the lookups below search SensorTypes and
                // SystemAlarmTypes.
                SensorTypes = CN6xxObjectFactory.CreateSensorTypeCollection(vm.ModelNo);
                SystemAlarmTypes = CN6xxObjectFactory.CreateAlarmTypeCollection(false);
                SystemStartStates = new ObservableCollection<CN6xxSystemStates>
                                        {
                                            CN6xxSystemStates.RUN_MODE,
                                            CN6xxSystemStates.PROGRAM_MODE
                                        };

                SensingZones = new ObservableCollection<SensingZone>();
                SensorSubTypes = new ObservableCollection<string>();
                AvailableUnits = new ObservableCollection<string>();
                Digits = CN6xxObjectFactory.CreateSensorAvailableDigits();

                // Maps the sensor type held by the device view model to a list entry. A type that
                // is not in the list, such as RTD 3 Wire on CN616A, yields null, and
                // UpdateSensorSubType then replaces it with the first entry.
                _selectedSensorType = SensorTypes.Where(ss => ss.Code.Equals(((CN6xxSensorTypes)vm.SensorType))).FirstOrDefault();

                // This may read the subtype register into _selectedSubTypeIndex, which the next
                // two lines replace with vm.SubType.
                UpdateSensorSubType();

                _selectedSubTypeIndex = vm.SubType;
                SetProperty(ref _selectedSubTypeIndex, vm.SubType);

                SetIsTemperaturSensorFlag();

                // Only the low byte counts as the state. For example, a register value of 0x0102
                // gives state 0x02.
                DeviceVM.Proxy.Read(CN6xxSystemRegisters.SYSTEM_STATE, out val);
                _systemState = (CN6xxSystemStates)(val & 0xFF);

                DeviceVM.Proxy.Read(CN6xxSystemRegisters.SCAN_TIME, out val);
                _scanTime = val;

                DeviceVM.Proxy.Read(CN6xxSystemRegisters.SYSTEM_ALARM_TYPE, out val);
                // An alarm code that is not in the list leaves the selection null. The ?. below
                // then treats that case as latch visible instead of throwing.
                _selectedAlarmType = SystemAlarmTypes.Where(ss => ss.Code.Equals((CN6xxAlarmType)val)).FirstOrDefault();
                AlarmLatchVisible = (_selectedAlarmType?.Code == CN6xxAlarmType.ALARM_SPLIT_A_B) ? false : true;

                // The latch is read only when it is visible. Otherwise _systemAlarmLatch keeps its
                // default of false.
                if (AlarmLatchVisible)
                {
                    DeviceVM.Proxy.Read(CN6xxSystemRegisters.SYSTEM_ALARM_LATCH, out val);
                    _systemAlarmLatch = (val == 0) ? false : true;
                }
      
                DeviceVM.Proxy.Read(CN6xxSystemRegisters.STARTUP_STATE, out val);
                _selectedStartState = (CN6xxSystemStates)val;

                // SetUnitVisible may already have read this register for temperature sensors. Here
                // it is read for every sensor type and also copied to DeviceVM.Unit.
                DeviceVM.Proxy.Read(CN6xxSystemRegisters.TEMPERATURE_SCALE, out val);
                _selectedUnitIndex = val;
                DeviceVM.Unit = val;
            }

            // Bit i of ActiveZones enables zone i. For example, ActiveZones 0b0101 with four
            // sensors enables Zone1 and Zone3. Names are 1-based and IDs are 0-based.
            for (int i = 0; i < vm.NumSensors; i++)
            {
                var zz = new SensingZone(vm, i);

                if (((1 << i) & vm.ActiveZones)!=0)
                { zz.SetEnabled(true); }

                zz.Name = string.Format("Zone{0}", i + 1);
                zz.ID = i;

                SensingZones.Add(zz);
            }

            // This must come after the zones exist, because RetrieveZoneStatus indexes
            // SensingZones up to NumSensors. It sets IsControlON to true if any zone's profile is
            // running.
            IsControlON = false;
            RetrieveZoneStatus();

            // PID controls are enabled only for the CN616A model.
            IsPIDEnabled = vm.ModelNo == CN6xxModels.CN616A;
        }
        #endregion

        #region Command Actions
        /// <summary>
        /// A null selection falls back to SensorTypes[0], which is thermocouple given the factory's
        /// order. Thermocouple and RTD fill the subtype list, read the current subtype and offer °C
        /// and °F. Current and voltage leave SensorSubTypes as it was and offer a single unit.
        /// Every branch ends in SetUnitVisible.
        /// </summary>
        void UpdateSensorSubType()
        {
            if(_selectedSensorType == null) 
            {
                _selectedSensorType = SensorTypes[0]; //Defaulf value tc
            }

            switch (_selectedSensorType.Code)
            {
                case CN6xxSensorTypes.ThermoCouple:
                    SensorSubTypes.Clear();
                    SensorSubTypes.Add("B");
                    SensorSubTypes.Add("C");
                    SensorSubTypes.Add("E");
                    SensorSubTypes.Add("J");
                    SensorSubTypes.Add("K");
                    SensorSubTypes.Add("R");
                    SensorSubTypes.Add("S");
                    SensorSubTypes.Add("T");
                    SensorSubTypes.Add("N");

                    // The subtype is read after the list is filled, so the index refers to the new
                    // entries.
                    ReadSubType();

                    AvailableUnits.Clear();
                    AvailableUnits.Add("°C");
                    AvailableUnits.Add("°F");
                    break;
                case CN6xxSensorTypes.RTD2Wire:
                case CN6xxSensorTypes.RTD3Wire:
                    SensorSubTypes.Clear();
                    SensorSubTypes.Add("Pt100");
                    SensorSubTypes.Add("Ni120");
                    SensorSubTypes.Add("Cu10");

                    ReadSubType();

                    AvailableUnits.Clear();
                    AvailableUnits.Add("°C");
                    AvailableUnits.Add("°F");
                    break;
                case CN6xxSensorTypes.Current:
                    AvailableUnits.Clear();
                    AvailableUnits.Add("(mA)");
                    break;
                case CN6xxSensorTypes.Voltage:
                    AvailableUnits.Clear();
                    AvailableUnits.Add("(mV)");
                    break;
                default:
                    break;
            }

            SetUnitVisible();
        }

        /// <summary>
        /// Stores the register value through SetProperty on the field, which bypasses the
        /// SelectedSubTypeIndex setter, so nothing is written back.
        /// </summary>
        void ReadSubType()
        {
            ushort result = 0;

            DeviceVM.Proxy.Read(CN6xxSystemRegisters.SENSOR_SUBTYPE, out result);
            SetProperty(ref _selectedSubTypeIndex, result);
        }


        void SetUnitVisible()
        {
            // One unit means a fixed label, as for "(mA)" or "(mV)". More than one means a
            // selectable list, as for temperature sensors.
            UnitVisible = (AvailableUnits.Count == 1) ? true : false;

            UnitListVisible = !UnitVisible;

            {
                ushort val;

                if (UnitListVisible)
                {
                    DeviceVM.Proxy.Read(CN6xxSystemRegisters.TEMPERATURE_SCALE, out val);
                    SetProperty(ref _selectedUnitIndex, val);

                    // This goes through the setter, so switching to a temperature sensor writes 0
                    // to DECIMAL_POINT on the device.
                    SelectedDigit = 0;
                }
                else
                {
                    // For current and voltage the stored digit count is loaded without a write.
                    DeviceVM.Proxy.Read(CN6xxSystemRegisters.DECIMAL_POINT, out val);
                    SetProperty(ref _selectedDigit, val);
                }
            }

            // Returns null if the unit list is empty, for example when the default branch above
            // left it untouched after an earlier clear.
            SingleMeasureUnit = AvailableUnits.FirstOrDefault();
        }

        /// <summary>
        /// Requires a non-null SelectedSensorType.
        /// </summary>
        void SetIsTemperaturSensorFlag()
        {
            IsTemperatureSensor = (SelectedSensorType.Code == CN6xxSensorTypes.RTD2Wire || SelectedSensorType.Code == CN6xxSensorTypes.RTD3Wire || SelectedSensorType.Code == CN6xxSensorTypes.ThermoCouple);
        }

        /// <summary>
        /// Reads one status register per sensor at SensorStatusBase + i, and refreshes PID info for
        /// zones with PID enabled. IsControlON is only ever set to true here, never cleared.
        /// </summary>
        public void RetrieveZoneStatus()
        {
            for (int i = 0; i < DeviceVM.NumSensors; i++)
            {
                ushort state = 0;

                DeviceVM.Proxy.Read(CN6xxDef.SensorStatusBase + i, out state);

                SensingZones[i].SensorState = (CN6xxSensorStatus)state;

                if (SensingZones[i].IsPIDEnable)
                {
                    SensingZones[i].RetrivePIDInfo();
                }

                if (SensingZones[i].IsProfileRunning)
                {
                    IsControlON = true;
                }
            }
        }

        /// <summary>
        /// Adds one entry per PID-enabled zone whose ControlMode is non-zero, named
        /// "&lt;zone&gt;_SP" and holding the zone's setpoint. For example, Zone2 with unit index 1
        /// in the °C/°F list gives "Zone2_SP" in "°F".
        /// </summary>
        public ObservableCollection<Peldenor.UISupport.ChannelData> GetRampSoakSetpoint()
        {
            ObservableCollection<Peldenor.UISupport.ChannelData> rep = new ObservableCollection<Peldenor.UISupport.ChannelData>();
            foreach (var zone in SensingZones)
            {
                if (zone.IsPIDEnable)
                {
                    if (zone.ControlMode != 0)
                    {
                        Peldenor.UISupport.ChannelData cd = new Peldenor.UISupport.ChannelData() { Name = zone.Name + "_SP" };
                        cd.Value = zone.ControlSetPoint;

                        // A negative index is replaced by the TEMPERATURE_SCALE register value. It
                        // is written straight to the field, without change notification or a
                        // device write.
                        if(SelectedUnitIndex < 0)
                        {
                            ushort result = 0;
                            DeviceVM.Proxy.Read(CN6xxSystemRegisters.TEMPERATURE_SCALE, out result);
                            _selectedUnitIndex = result;
                        }

                        cd.Units = _selectedSensorType.Code == CN6xxSensorTypes.Current? "mA" : _selectedSensorType.Code == CN6xxSensorTypes.Voltage? "mV" : AvailableUnits[_selectedUnitIndex];
                        rep.Add(cd);
                    }
                }
            }
            return rep;
        }
        #endregion

        /// <summary>
        /// PROGRAM_MODE switches to RUN_MODE and RUN_MODE switches to PROGRAM_MODE. Any other state
        /// is left without a write. Either way, the "System State" device attribute, if present, is
        /// refreshed to the current state.
        /// </summary>
        public void ToggleSystemState()
        {
            switch (_systemState)
            {
                case CN6xxSystemStates.PROGRAM_MODE:
                    SetSystemState(CN6xxSystemStates.RUN_MODE);
                    break;
                case CN6xxSystemStates.RUN_MODE:
                    SetSystemState(CN6xxSystemStates.PROGRAM_MODE);
                    break;
                default:
                    break;
            }

            var o = DeviceVM.DeviceAttributes.FirstOrDefault(x => x.Name == "System State");
            if (o != null) o.Value = SystemState.ToString();
        }

        /// <summary>
        /// When control is on, every zone's profile is stopped, otherwise every zone's profile is
        /// started. The flag is then flipped, and the status re-read may set it back to true if a
        /// zone still reports a running profile.
        /// </summary>
        public void ToggleControl()
        {
            foreach (var zone in SensingZones)
            {
                if (IsControlON)
                    zone.StopProfile();
                else
                    zone.StartProfile();
            }

            IsControlON = !IsControlON;

            RetrieveZoneStatus();
        }

        /// <summary>
        /// Writes the register first. Assigning the property then recomputes the next state and the
        /// button label.
        /// </summary>
        void SetSystemState(CN6xxSystemStates state)
        {
            CN6xxHelper.SingleRegisterWrite(DeviceVM, CN6xxSystemRegisters.SYSTEM_STATE, (ushort)state);
            this.SystemState = state;
        }

        /// <summary>
        /// Opens a modal dialog owned by the application's main window and titled with the device
        /// model.
        /// </summary>
        public void ModelSetup()
        {
            var dlg = new CN6xxModelSetupWnd
            {
                DataContext = new CN6xxModelSetupWndViewModel(DeviceVM),
                Title = "Model - " + DeviceVM.Model,
                Owner = System.Windows.Application.Current.MainWindow
            };

            dlg.ShowDialog();
        }
    }
}
