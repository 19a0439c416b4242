/*
 * Bindable view model for one zone, which reads and writes device registers through the shared
 * device view model's Proxy. The constructor turns on PID support only for the CN616A model and
 * works out the zone's PID and profile block starts from its ID. RetrivePIDInfo polls the PID
 * block: first method, mode and profile flag, then the profile values when the mode is not
 * Standard, then the control output. StartProfile and StopProfile write the START_PROFILE
 * register. The IsEnabled setter updates the device-wide ActiveZones mask and writes it to the
 * device, while SetEnabled changes only the local field.
 */
using Peldenor.UISupport;
using System;
using System.Windows;

namespace Peldenor.Configuration.CN6xx
{
    public class SensingZone : ViewModel
    {
        /// <summary>
        /// Shared device view model; the ActiveZones mask, Proxy, ModelNo and SensorType all come
        /// from it.
        /// </summary>
        CN6xxDeviceViewModel _dvm;

        /// <summary>
        /// This is the start of this zone's PID block, or -1 when the model has no PID support.
        /// </summary>
        int _pidBase; // pid need config base
        /// <summary>
        /// This is the start of this zone's profile block, or -1 when the model has no PID support.
        /// </summary>
        int _segBase;

        public int ID { get; set; }
        bool _isEnabled;
        public string _name;
        bool _isOutputEnable;

        bool _isPIDEnable;
        CN6xxSensorStatus _state;

        public SensingZone(CN6xxDeviceViewModel dm,int id)
        {
            _dvm = dm;
            _isPIDEnable = dm.ModelNo == CN6xxModels.CN616A;
            ID = id;
            // ID indexes the six-entry base arrays, so a PID-enabled zone needs an ID from 0 to 5,
            // and a larger ID throws IndexOutOfRangeException. For example, ID 1 gives 2176 and
            // 4352.
            _pidBase = _isPIDEnable ? CN6xxDef.PIDBases[ID] : -1;
            _segBase = _isPIDEnable ? CN6xxDef.ProfileBases[ID] : -1;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Bit ID of the shared mask: ID 3 sets 0x0008, and disabling clears that bit while
                // leaving the others alone.
                if (value)
                    _dvm.ActiveZones |= (ushort)(1 << ID);
                else
                    _dvm.ActiveZones &= (ushort)~(1 << ID);
                // The full mask goes to register 12 on every set, even when the value has not
                // changed, and before the local field is updated.
                CN6xxHelper.SingleRegisterWrite(_dvm, (int)CN6xxSystemRegisters.ACTIVE_ZONES, _dvm.ActiveZones);
                
                SetProperty(ref _isEnabled, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public bool IsOutputEnable
        {
            get { return _isOutputEnable; }
            set { SetProperty(ref _isOutputEnable, value); }
        }


        public bool IsPIDEnable
        {
            get { return _isPIDEnable; }
            set { SetProperty(ref _isPIDEnable, value); }
        }

        public CN6xxSensorStatus SensorState
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        public void SetDeviceSetting()
        {
            // The config view model receives a callback that closes this window. ShowDialog blocks
            // until the window closes, with the main window as owner.
            var win = new CN6xxConfigWindow();
            win.DataContext = new CN6xxConfigWindowViewModel(_dvm, ID,()=>win.Close());
            win.Title = Name + " - Settings";
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        /// <summary>
        /// Changes only the field: no register write, no ActiveZones update and no change
        /// notification.
        /// </summary>
        internal void SetEnabled(bool p)
        {
            _isEnabled = p;
        }

        internal void RetrivePIDInfo()
        {
            ushort u16;
            // Address = PID base + offset; for example, zone 0's CONTROL_METHOD is at 2048 + 2 =
            // 2050.
            _dvm.Proxy.Read((int)PIDRegisiters.CONTROL_METHOD + _pidBase, out u16);
            ControlMethod = (ControlMethods)u16;

            _dvm.Proxy.Read((int)PIDRegisiters.CONTROL_MODE + _pidBase, out u16);
            ControlMode = (ControlModes)u16;

            _dvm.Proxy.Read((int)PIDRegisiters.START_PROFILE + _pidBase, out u16);
            // Any nonzero value counts as running.
            IsProfileRunning = (u16 != 0);

            // for profile 
            if (ControlMode != ControlModes.Standard)
            {
                float f;
                _dvm.Proxy.Read((int)PIDRegisiters.CONTROL_SP + _pidBase, out f);
                ControlSetPoint = f;

                _dvm.Proxy.Read((int)PIDRegisiters.CURRENT_SEGMENT + _pidBase, out u16);
                // The device value is zero-based and is shown one-based: raw 0 displays as segment
                // 1. A raw value of 65535 wraps to 0.
                CurrentSegment = ++u16;

                _dvm.Proxy.Read((int)PIDRegisiters.SEGMENT_STATE + _pidBase, out u16);
                // This must be set before SetRampSoakRemaing, which switches on it.
                CurrentSegmentState = (SegmentState)u16;

                _dvm.Proxy.Read<int, float>((int)PIDRegisiters.REMAINING + _pidBase, out f);
                SetRampSoakRemaing(f);
            }

            float fValue;
            _dvm.Proxy.Read<int, float>((int)PIDRegisiters.CONTROL_OUTPUT + _pidBase, out fValue);
            // The value is rounded to two decimals, so 47.256 becomes 47.26.
            ControlOutput = (float)Math.Round(fValue, 2);

           
        }

        /// <summary>
        /// Ramp gives a rounded number, with a °C or °F unit unless the sensor is Voltage or
        /// Current or its type has no CN6xxSensorTypes name. Soak treats the value as seconds, and
        /// any other state gives "0".
        /// </summary>
        void SetRampSoakRemaing(float fValue)
        {
            switch (CurrentSegmentState)
            {
                case SegmentState.Ramp:
                    {
                        ushort u16 = 0;
                        // The scale register is read again on each call.
                        _dvm.Proxy.Read((int)CN6xxSystemRegisters.TEMPERATURE_SCALE, out u16);
                        // A SensorType value outside the five defined values gives the number
                        // without a unit.
                        if (Enum.IsDefined(typeof(CN6xxSensorTypes), (int)_dvm.SensorType))
                        {
                            var sensorType = (CN6xxSensorTypes)_dvm.SensorType;
                            if (sensorType == CN6xxSensorTypes.Voltage ||
                                sensorType == CN6xxSensorTypes.Current)
                            {
                                RampSoakRemainingString = string.Format("{0}", (float)Math.Round(fValue, 0));
                            }
                            else
                            {
                                RampSoakRemainingString = string.Format("{0} {1}", (float)Math.Round(fValue, 0), u16 == 0 ? "°C" : "°F");
                            }
                        }
                        else
                        {
                            RampSoakRemainingString = string.Format("{0}", (float)Math.Round(fValue, 0));
                        }

                        break;
                    }
                case SegmentState.Soak:
                    {
                        // The value is rounded to whole seconds, so 3725.4 becomes 3725, which
                        // prints as 01:02:05.
                        TimeSpan ts = TimeSpan.FromSeconds((float)Math.Round(fValue, 0));
                        RampSoakRemainingString = ts.ToString();
                        break;
                    }
                default:
                    RampSoakRemainingString = "0";
                    break;
            }
        }

        string _rampSoakRemainingString;
        public string RampSoakRemainingString
        {
            get { return _rampSoakRemainingString; }
            set { SetProperty(ref _rampSoakRemainingString, value); }
        }

        int _currentSegment;
        public int CurrentSegment
        {
            get { return _currentSegment; }
            set { SetProperty(ref _currentSegment, value); }
        }

        SegmentState _segmentState;
        public SegmentState CurrentSegmentState
        {
            get { return _segmentState; }
            set { SetProperty(ref _segmentState, value); }
        }

        bool _isProfileRunning;
        public bool IsProfileRunning
        {
            get { return _isProfileRunning; }
            set { SetProperty(ref _isProfileRunning, value); }
        }

        float _controlOutput;
        public float ControlOutput
        {
            get { return _controlOutput; }
            set { SetProperty(ref _controlOutput, value); }
        }

        ControlMethods _controlMethod;
        public ControlMethods ControlMethod
        {
            get { return _controlMethod; }
            set { SetProperty(ref _controlMethod, value); }
        }

        ControlModes _controlMode;
        public ControlModes ControlMode
        {
            get { return _controlMode; }
            set { SetProperty(ref _controlMode, value); }
        }

        float _controlSetPoint;
        public float ControlSetPoint
        {
            get { return _controlSetPoint; }
            set { SetProperty(ref _controlSetPoint, value); }
        }


        public void StartProfile()
        {
            // The flag is set locally after the write, without reading the register back.
            _dvm.Proxy.Write(_pidBase + (int)PIDRegisiters.START_PROFILE, (ushort)1);
            IsProfileRunning = true;
        }

        public void StopProfile()
        {
            _dvm.Proxy.Write(_pidBase + (int)PIDRegisiters.START_PROFILE, (ushort)0);
            IsProfileRunning = false;
        }
    }
}
