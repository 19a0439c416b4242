/*
 * Exposes one alarm's settings as property-grid items, each backed by a device register at a fixed
 * offset from a base register given to the constructor. The constructor installs a dynamic type
 * descriptor and reads every register into the backing fields. It then builds two nested objects
 * for the absolute and deviation limits, which read and write their own offsets from the same
 * base. Each property setter writes the new value to the device before updating its field.
 * Changing the absolute/deviation mode flags the matching nested object through the descriptor.
 */
using Peldenor.Logger;
using Peldenor.UISupport;
using System.Linq;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using static Peldenor.Configuration.Platinum.PlatinumUIHelper;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Offsets used from the base register: +1 type, +2 mode, +3 colors, +4 high-high enable, +5
    /// latch, +6 output, +7 power-on, +8 and +10 absolute low and high, +12 and +14 deviation low
    /// and high, +16 high-high, +18 on delay, +20 off delay. Float settings sit two offsets apart.
    /// For a base of 100, AlarmType is register 101 and OffDelay is register 120.
    /// </summary>
    [DisplayName("Alarm")]
    [DefaultProperty("AlarmType")]
    [CategoryOrder("Alarm Settings", 1)]
    [CategoryOrder("Activation Control", 2)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "PID_")]
    public class AlarmViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// Start of this alarm's register block; every read and write adds a fixed offset to it.
        /// </summary>
        private int _baseRegister = 0;
        /// <summary>
        /// Passed to ToFloat on every float read and write, and handed on to the nested absolute
        /// and deviation objects.
        /// </summary>
        private int _precision = 0;

        /// <summary>
        /// Created in the constructor before ReadAlarm, because ReadAlarm already uses it through
        /// SetAlarmAbsoluteDeviationVisible.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        private AlarmTypes _alarmType;

        private AlarmModes _alarmModes;

        private AlarmLatchType _latchType;

        private Display_Colors _alarmColors;

        private AlarmAbsolute _absolute;

        private AlarmDeviation _deviation;

        private float _highHigh;

        private bool _enableHighHigh;

        private float _onDelay;

        private float _offDelay;

        private bool _activeOutput;

        private bool _activePowerOn;

        #region property

        [Category("Alarm Settings")]
        [PropertyOrder(1)]
        [DisplayName("Alarm Modes")]
        [Description("Off, Above, Below, Hi-Low, Band")]
        public AlarmTypes AlarmType
        {
            get { return _alarmType; }
            // The device write runs on every assignment, before the field is stored. The enum's
            // numeric value is what is sent, and ReadAlarm decodes the same number by member name,
            // so enum values must match the device codes.
            set
            {
                DeviceVM.Proxy.Write(_baseRegister + 1, (ushort)value);
                SetProperty(ref _alarmType, value);
            }
        }

        [Category("Alarm Settings")]
        [PropertyOrder(2)]
        [DisplayName("Absolute/Deviation")]
        [Description("Absolute, Deviation(Setpoint1, Setpoint2, CSPT)")]
        [RefreshProperties(RefreshProperties.All)]
        public AlarmModes AlarmModes
        {
            get { return _alarmModes; }
            // RefreshProperties.All on this property makes the grid re-query all properties after
            // it changes, so the Absolute/Deviation flags set below are picked up.
            set
            {
                DeviceVM.Proxy.Write(_baseRegister + 2, (ushort)value);
                SetAlarmAbsoluteDeviationVisible(value);
                SetProperty(ref _alarmModes, value);
            }
        }

        [Category("Alarm Settings")]
        [PropertyOrder(3)]
        [DisplayName("Latch Options")]
        [Description("Unlatch, Latch, Remote, Either")]
        public AlarmLatchType LatchType
        {
            get { return _latchType; }
            set
            {
                DeviceVM.Proxy.Write(_baseRegister + 5, (ushort)value);
                SetProperty(ref _latchType, value);
            }
        }

        [Category("Alarm Settings")]
        [PropertyOrder(4)]
        [DisplayName("Alarm Colors")]
        [Description("No Change, Red, Green, Amber")]
        public Display_Colors AlarmColors
        {
            get { return _alarmColors; }
            set
            {
                DeviceVM.Proxy.Write(_baseRegister + 3, (ushort)value);
                SetProperty(ref _alarmColors, value);
            }
        }

        /// <summary>
        /// Not browsable by default. SetAlarmAbsoluteDeviationVisible passes true for this property
        /// only when the mode is ABSOLUTE.
        /// </summary>
        [Category("Alarm Settings")]
        [PropertyOrder(5)]
        [DisplayName("Absolute Setpoints")]
        [Browsable(false)]
        [Description("Set absolute setpoints")]
        public AlarmAbsolute Absolute
        {
            get { return _absolute; }
            // Assigning a new object writes nothing to the device; the nested object's own setters
            // write its registers.
            set
            {
                SetProperty(ref _absolute, value);
            }
        }

        /// <summary>
        /// Shares order 5 with Absolute. It receives true from SetAlarmAbsoluteDeviationVisible for
        /// every mode other than ABSOLUTE.
        /// </summary>
        [Category("Alarm Settings")]
        [PropertyOrder(5)]
        [DisplayName("Deviation Setpoints")]
        [Browsable(false)]
        [Description("Set deviation setpoints")]
        public AlarmDeviation Deviation
        {
            get { return _deviation; }
            set
            {
                SetProperty(ref _deviation, value);
            }
        }

        [Category("Alarm Settings")]
        [PropertyOrder(6)]
        [DisplayName("High-High")]
        [Description("Set alarm offset HI.HI parameter")]
        public float HighHigh
        {
            // ToFloat with _precision is applied on read as well as on write. A raw value loaded
            // by ReadAlarm therefore comes out the same way as one entered in the grid.
            get { return _highHigh.ToFloat(_precision); }
            set
            {
                // The normalized value, not the one typed, is both written to the device and
                // stored, so the two agree.
                value = value.ToFloat(_precision);
                DeviceVM.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 16), value);
                SetProperty(ref _highHigh, value);
            }
        }

        [Category("Alarm Settings")]
        [PropertyOrder(7)]
        [DisplayName("Enable")]
        [Description("Enable/disable High High/Low Low function")]
        public bool EnableHighHigh
        {
            get { return _enableHighHigh; }
            set
            {
                // The register holds 1 for enabled. ReadAlarm treats any other value as disabled.
                DeviceVM.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 4), (ushort)(value ? 1 : 0));
                SetProperty(ref _enableHighHigh, value);
            }
        }

        [Category("Activation Control")]
        [PropertyOrder(8)]
        [DisplayName("On Delay")]
        [Description("Set the number of seconds to delay triggering the alarm (default: 0)")]
        public float OnDelay
        {
            get { return _onDelay.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                DeviceVM.Proxy.Write(_baseRegister + 18, value);
                SetProperty(ref _onDelay, value);
            }
        }

        [Category("Activation Control")]
        [PropertyOrder(9)]
        [DisplayName("Off Delay")]
        [Description("Set the number of seconds to delay cancelling the alarm (default: 0)")]
        public float OffDelay
        {
            get { return _offDelay.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                DeviceVM.Proxy.Write(_baseRegister + 20, value);
                SetProperty(ref _offDelay, value);
            }
        }

        [Category("Activation Control")]
        [PropertyOrder(10)]
        [DisplayName("Activate Output")]
        [Description("Activate/deactivate the alarm output")]
        public bool ActiveOutput
        {
            get { return _activeOutput; }
            set
            {
                // Inverted encoding: the register holds 0 when the output is active and 1 when it
                // is not, which matches ret == 0 in ReadAlarm.
                DeviceVM.Proxy.Write(_baseRegister + 6, value ? 0 : 1);
                SetProperty(ref _activeOutput, value);
            }
        }

        [Category("Activation Control")]
        [PropertyOrder(11)]
        [DisplayName("Active Power On")]
        [Description("Activate/deactivate the alarm power on")]
        public bool ActivePowerOn
        {
            get { return _activePowerOn; }
            set
            {
                // Same inverted 0-means-active encoding as ActiveOutput, at offset +7.
                DeviceVM.Proxy.Write(_baseRegister + 7, value ? 0 : 1);
                SetProperty(ref _activePowerOn, value);
            }
        }
        #endregion

        /// <summary>
        /// Browsable(false) keeps these base members out of the grid.
        /// </summary>
        [Browsable(false)]
        public override bool IsEnabled { get; set; } = true;

        [Browsable(false)]
        public override string Name { get; set; } = string.Empty;

        public AlarmViewModel(DeviceViewModel dvm, int baseReg, int precision, string modelName) : base(dvm)
        {
            Name = modelName;
            _baseRegister = baseReg;
            _precision = precision;

            // Must run before ReadAlarm, which applies the alarm mode through this descriptor.
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);

            // Fills the backing fields directly, so loading values bypasses the setters and writes
            // nothing back to the device.
            ReadAlarm();

            // Built after the read from the same base register and precision. Each nested object
            // reads its own registers in its constructor.
            Absolute = new AlarmAbsolute(dvm, _baseRegister, precision);
            Deviation = new AlarmDeviation(dvm, _baseRegister, precision);
        }

        /// <summary>
        /// Enum fields are decoded by name. GetName returns null for a number with no matching
        /// member, TryParse then fails, and the field is left at the enum's zero default. For
        /// example, a type register holding a number that no AlarmTypes member has yields
        /// default(AlarmTypes).
        /// </summary>
        private void ReadAlarm()
        {
            ushort ret;

            DeviceVM.Proxy.Read((MB_Alarm_Registers)_baseRegister + 1, out ret);
            System.Enum.TryParse(System.Enum.GetName(typeof(AlarmTypes), ret), out _alarmType);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)_baseRegister + 2, out ret);
            System.Enum.TryParse(System.Enum.GetName(typeof(AlarmModes), ret), out _alarmModes);

            // Applied right after the mode is read, because the AlarmModes setter that normally
            // does this is bypassed here.
            SetAlarmAbsoluteDeviationVisible(_alarmModes);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)_baseRegister + 3, out ret);
            System.Enum.TryParse(System.Enum.GetName(typeof(Display_Colors), ret), out _alarmColors);

            // Float registers are read straight into the fields without ToFloat; the getters apply
            // it on access.
            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 16), out _highHigh);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 4), out ret);
            // Only 1 counts as enabled.
            _enableHighHigh = (ret == 1);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 5), out ret);
            System.Enum.TryParse(System.Enum.GetName(typeof(AlarmLatchType), ret), out _latchType);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 6), out ret);
            // 0 means active, the reverse of the enable register above; the setters write the same
            // encoding.
            _activeOutput = (ret == 0);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 7), out ret);
            _activePowerOn = (ret == 0);

            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 18), out _onDelay);
            DeviceVM.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 20), out _offDelay);
        }

        /// <summary>
        /// Returns empty text, unlike AlarmAbsolute and AlarmDeviation, whose ToString gives a
        /// Low/High summary.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Exactly one of the two properties gets true: Absolute for AlarmModes.ABSOLUTE only,
        /// Deviation for every other mode. The text passed is empty in both branches.
        /// </summary>
        private void SetAlarmAbsoluteDeviationVisible(AlarmModes alarmMode)
        {
            if(alarmMode == AlarmModes.ABSOLUTE)
            {
                SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Absolute", "", true);
                SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Deviation", string.Empty, false);
            }
            else
            {
                SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Deviation", "", true);
                SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Absolute", string.Empty, false);
            }
        }
    }

    /// <summary>
    /// Absolute limits for one alarm, sharing the parent's device, base register and precision. Low
    /// is at base + 8 and high at base + 10; both are read once in the constructor and written on
    /// each assignment.
    /// </summary>
    [DefaultProperty("LowAbsolute")]
    [DisplayName("Alarm Absolute")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AlarmAbsolute : ViewModel
    {
        private DeviceViewModel _dvm;
        private int _baseRegister = 0;
        private int _precision = 0;

        #region properties

        private float _lowAbsolute;

        [DisplayName("Low")]
        [PropertyOrder(1)]
        [Description("Alarm absolute alarm low")]
        public float LowAbsolute
        {
            get { return _lowAbsolute.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                _dvm.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 8), value);
                SetProperty(ref _lowAbsolute, value);
            }
        }

        private float _highAbsolute;

        [DisplayName("High")]
        [PropertyOrder(2)]
        [Description("Alarm absolute alarm high")]
        public float HighAbsolute
        {
            get { return _highAbsolute.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                _dvm.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 10), value);
                SetProperty(ref _highAbsolute, value);
            }
        }

        #endregion

        /// <summary>
        /// Reads go straight into the fields, so construction writes nothing to the device.
        /// </summary>
        public AlarmAbsolute(DeviceViewModel dvm, int baseRegister, int precision)
        {
            _dvm = dvm;
            _baseRegister = baseRegister;
            _precision = precision;

            _dvm.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 8), out _lowAbsolute);

            _dvm.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 10), out _highAbsolute);
        }

        /// <summary>
        /// Reads through the properties, so the summary shows the values after ToFloat, for example
        /// "Low: 10, High: 90".
        /// </summary>
        public override string ToString()
        {
            return $"Low: {LowAbsolute}, High: {HighAbsolute}";
        }
    }

    /// <summary>
    /// Same pattern as AlarmAbsolute for the deviation limits, using base + 12 for low and base +
    /// 14 for high.
    /// </summary>
    [DefaultProperty("LowDeviation")]
    [DisplayName("Alarm Deviation")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AlarmDeviation : ViewModel
    {
        private DeviceViewModel _dvm;
        private int _baseRegister = 0;
        private int _precision = 0;

        #region properties

        private float _lowDeviation;

        [DisplayName("Low")]
        [PropertyOrder(3)]
        [Description("Alarm deviation alarm low")]
        public float LowDeviation
        {
            get { return _lowDeviation.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                _dvm.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 12), value);
                SetProperty(ref _lowDeviation, value);
            }
        }

        private float _highDeviation;

        [DisplayName("High")]
        [PropertyOrder(4)]
        [Description("Alarm deviation alarm high")]
        public float HighDeviation
        {
            get { return _highDeviation.ToFloat(_precision); }
            set
            {
                value = value.ToFloat(_precision);
                _dvm.Proxy.Write((MB_Alarm_Registers)(_baseRegister + 14), value);
                SetProperty(ref _highDeviation, value);
            }
        }

        #endregion

        /// <summary>
        /// Like AlarmAbsolute, both limits are read into the fields without any write back.
        /// </summary>
        public AlarmDeviation(DeviceViewModel dvm, int baseRegister, int precision)
        {
            _dvm = dvm;
            _baseRegister = baseRegister;
            _precision = precision;

            _dvm.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 12), out _lowDeviation);

            _dvm.Proxy.Read((MB_Alarm_Registers)(_baseRegister + 14), out _highDeviation);
        }

        /// <summary>
        /// Uses the properties, so ToFloat applies to both values shown.
        /// </summary>
        public override string ToString()
        {
            return $"Low: {LowDeviation}, High: {HighDeviation}";
        }
    }
}
