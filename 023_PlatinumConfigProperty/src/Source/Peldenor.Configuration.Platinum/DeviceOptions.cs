/*
 * Builds the view models that show a device's display and safety configuration in a property grid,
 * with each property backed by a device register. DeviceOptions takes one DeviceViewModel and
 * builds the settings groups from it. The DisplaySettings and SafetySettings constructors read
 * their registers through the PlatinumDeviceViewModel's Proxy and assign the fields directly, so
 * nothing is written back while loading. Each setter then writes to the register first and only
 * afterwards updates the field through SetProperty. String combo properties map between display
 * names and enum codes through ObservableObjects lists of ObjectCodeName, which the
 * IComboxCollectionViewModel methods hand to the PlatinumPropertyCombox editor.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// The CategoryOrder attributes fix the grid order of Device Settings, Safety Options and
    /// Settings, and ExpandableObjectConverter lets this object expand in place when it is nested
    /// in another grid.
    /// </summary>
    [DefaultProperty("DeviceSettings")]
    [CategoryOrder("Device Settings", 1)]
    [CategoryOrder("Safety Options", 2)]
    [CategoryOrder("Settings", 3)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources",
                  KeyPrefix = "OutputViewModel_")]
    public class DeviceOptions : ConfigurableViewModel
    {
        #region variables
        /// <summary>
        /// Set from ProviderInstaller.Install(this) at the start of the constructor, before any
        /// settings group is created.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        DisplaySettings _deviceSettings;
        SafetySettings _safetyOptions;
        ExcitationSettings _excitation;
        #endregion

        #region Properties
        /// <summary>
        /// Hidden from the grid by Browsable(false); it is a plain auto-property with no device
        /// register behind it.
        /// </summary>
        [Browsable(false)]
        public override string Name
        {
            get;
            set;
        }

        [Category("Device Settings")]
        [DisplayName("Device Settings")]
        public DisplaySettings DeviceSettings
        {
            get { return _deviceSettings; }
            set { SetProperty(ref _deviceSettings, value); }
        }

        [Category("Safety Options")]
        [DisplayName("Safety Options")]
        public SafetySettings SafetyOptions
        {
            get
            {
                return _safetyOptions;
            }
            set
            {
                base.SetProperty(ref _safetyOptions, value);
            }
        }
        public ExcitationSettings Excitation
        {
            get
            {
                return _excitation;
            }
            set
            {
                base.SetProperty(ref _excitation, value);
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Building this object touches the device, because the DisplaySettings and SafetySettings
        /// constructors read their registers through the same dvm. The descriptor is installed
        /// before the groups are created.
        /// </summary>
        public DeviceOptions(DeviceViewModel dvm)
            : base(dvm)
        {
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            _deviceSettings = new DisplaySettings(dvm);
            _safetyOptions = new SafetySettings(dvm);
            _excitation = new ExcitationSettings(dvm);
        }

        public override string ToString()
        {
            return base.ToString();
        }
        #endregion
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Display")]
    [DefaultProperty("DecimalPoint")]
    public class DisplaySettings : ViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// Filled with an `as` cast, so a DeviceViewModel that is not a PlatinumDeviceViewModel
        /// leaves it null, and the first Proxy.Read in the constructor then throws a
        /// NullReferenceException.
        /// </summary>
        private PlatinumDeviceViewModel _pdvm;
        private String _decimalPoint;
        private String _displayColor;
        private Units _deviceUnits;
        private Brightness _displayBrightness;
        private TimeFormat _displayTimeFormat;
        /// <summary>
        /// Register offsets from this base are +0 decimal point, +1 units, +2 display color, +3
        /// brightness and +4 time format. For example, the color is at 584 + 2 = 586.
        /// </summary>
        private readonly int displayBase = 584;

        /// <summary>
        /// Calls the helper on every access, so one setter or lookup below may call it more than
        /// once.
        /// </summary>
        internal ObservableObjects DecimalPoints 
        {
            get { return PlatinumUIHelper.CreateDecimalPoints(); }
        }
        internal ObservableObjects DisplayColors
        {
            get { return PlatinumUIHelper.CreateDisplayColors(); }
        }

        [DisplayName("Decimal Points")]
        [PropertyOrder(1)]
        [Description("Formats: FFFF, FFF.F, FF.FF, F.FFF")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public String DecimalPoint
        {
            get { return _decimalPoint; }
            set
            {
                // The setter finds the entry whose Name equals the chosen text, takes its Code and
                // parses that as a DecimalPoint. First() throws InvalidOperationException when no
                // entry has that name. If the parse fails, nothing is written or stored.
                DecimalPoint dp;
                if (Enum.TryParse<Peldenor.Configuration.Platinum.DecimalPoint>(DecimalPoints
                            .Where(qq => ((ObjectCodeName)qq).Name.Equals(value))
                            .Select(ss => ((ObjectCodeName)ss).Code).First(), out dp))
                {
                    // The write to register 584 comes before SetProperty, so if Write throws, the
                    // field and the grid keep the old value.
                    _pdvm.Proxy.Write((MB_Display_Registers)(displayBase + 0), (ushort)dp);
                    base.SetProperty(ref _decimalPoint, value);
                }
            }
        }

        [DisplayName("Display Color")]
        [PropertyOrder(2)]
        [Description("Normal colors: Green (factory default), Red, Amber")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public String DisplayColor
        {
            get { return _displayColor; }
            set
            {
                DisplayColors dc;
                // The enum type is fully qualified because the class also has a DisplayColors
                // property. The lookup and parse follow the same path as DecimalPoint, and the
                // result is written to register 586.
                if (Enum.TryParse<Peldenor.Configuration.Platinum.DisplayColors>(DisplayColors
                            .Where(qq => ((ObjectCodeName)qq).Name.Equals(value))
                            .Select(ss => ((ObjectCodeName)ss).Code).First(), out dc))
                {
                    _pdvm.Proxy.Write((MB_Display_Registers)(displayBase + 2), (ushort)dc);
                    base.SetProperty(ref _displayColor, value);
                }
            }
        }

        [DisplayName("Units")]
        [PropertyOrder(3)]
        [Description("Temperature units: °C, °F, None")]
        public Units DeviceUnits
        {
            get { return _deviceUnits; }
            set
            {
                // Values outside Units are dropped silently: nothing is written and the field does
                // not change. A defined value is cast to ushort and written to register 585.
                if (Enum.IsDefined(typeof(Units), value))
                {
                    _pdvm.Proxy.Write((MB_Display_Registers)(displayBase + 1), (ushort)value);
                    base.SetProperty(ref _deviceUnits, value);
                }
            }
        }

        [DisplayName("Brightness")]
        [PropertyOrder(4)]
        [Description("Display brightness: High, Med, Low")]
        public Brightness DisplayBrightness
        {
            get { return _displayBrightness; }
            set
            {
                // Same guard as Units. The value goes to register 587.
                if (Enum.IsDefined(typeof(Brightness), value))
                {
                    _pdvm.Proxy.Write((MB_Display_Registers)(displayBase + 3), (ushort)value);
                    base.SetProperty(ref _displayBrightness, value);
                }
            }
        }

        [DisplayName("Time Format")]
        [PropertyOrder(5)]
        [Description("MM.SS, HH.MM, S.MMM")]
        public TimeFormat DisplayTimeFormat
        {
            get { return _displayTimeFormat; }
            set
            {
                // Same guard as Units. The value goes to register 588.
                if (Enum.IsDefined(typeof(TimeFormat), value))
                {
                    _pdvm.Proxy.Write((MB_Display_Registers)(displayBase + 4), (ushort)value);
                    base.SetProperty(ref _displayTimeFormat, value);
                }
            }
        }

        #region Constructor
        public DisplaySettings(DeviceViewModel dvm)
        {
            _pdvm = dvm as PlatinumDeviceViewModel;

            // DECIMAL POINT
            UInt16 response;
            // Each register is read into response, then turned back into an enum name so the
            // ObjectCodeName list can be searched by Code.
            _pdvm.Proxy.Read((MB_Display_Registers)(displayBase + 0), out response, 2, 0);
            // Enum.GetName returns null for a value with no named member, so no Code matches and
            // FirstOrDefault leaves _decimalPoint null.
            var decimalPoint = Enum.GetName(typeof(DecimalPoint), response);
            _decimalPoint = DecimalPoints
                        .Where(qq => ((ObjectCodeName)qq).Code.Equals(decimalPoint))
                        .Select(ss => ((ObjectCodeName)ss).Name)
                        .FirstOrDefault();

            // DISPLAY COLOR
            _pdvm.Proxy.Read((MB_Display_Registers)(displayBase + 2), out response, 2, 0);
            // The local decimalPoint is reused to hold the enum name for each later register.
            decimalPoint = Enum.GetName(typeof(DisplayColors), response);
            _displayColor = DisplayColors
                        .Where(qq => ((ObjectCodeName)qq).Code.Equals(decimalPoint))
                        .Select(ss => ((ObjectCodeName)ss).Name)
                        .FirstOrDefault();

            // UNITS
            _pdvm.Proxy.Read((MB_Display_Registers)(displayBase + 1), out response, 2, 0);
            decimalPoint = Enum.GetName(typeof(Units), response);
            // If the name is null, TryParse fails and sets _deviceUnits to the enum's default
            // (zero) value. The same happens for brightness and time format below.
            Enum.TryParse<Units>(decimalPoint, out _deviceUnits);

            // BRIGHTNESS
            _pdvm.Proxy.Read((MB_Display_Registers)(displayBase + 3), out response, 2, 0);
            decimalPoint = Enum.GetName(typeof(Brightness), response);
            Enum.TryParse<Brightness>(decimalPoint, out _displayBrightness);
            
            // TIME FORMAT
            _pdvm.Proxy.Read((MB_Display_Registers)(displayBase + 4), out response, 2, 0);
            decimalPoint = Enum.GetName(typeof(TimeFormat), response);
            Enum.TryParse<TimeFormat>(decimalPoint, out _displayTimeFormat);
        }
        #endregion


        #region interface
        /// <summary>
        /// Looks up the entry whose Name equals propValue and returns its position from FindObject.
        /// Any property name other than DecimalPoint or DisplayColor gets -1.
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            if (propName.Equals("DecimalPoint"))
            {
                var key = DecimalPoints.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return DecimalPoints.FindObject(key);
            }
            if (propName.Equals("DisplayColor"))
            {
                var key = DisplayColors.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return DisplayColors.FindObject(key);
            }
            return -1;
        }

        /// <summary>
        /// Returns a list only when propValue names one of its entries. A property left null by an
        /// unknown register value therefore gets null rather than a list.
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            if (propName.Equals("DecimalPoint") && DecimalPoints.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
                return DecimalPoints;
            else if (propName.Equals("DisplayColor") && DisplayColors.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
                return DisplayColors;
            return null;
        }
        #endregion
    }

    /// <summary>
    /// The CategoryOrder attributes place the four safety categories in grid order.
    /// LatchOutputError is the only property in the Latch category.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Safety")]
    [DefaultProperty("PowerOnOptions")]
    [CategoryOrder("Safety Modes", 1)]
    [CategoryOrder("Setpoint Limits", 2)]
    [CategoryOrder("Sensor Loop Break", 3)]
    [CategoryOrder("Latch", 4)]
    public class SafetySettings : ViewModel, IComboxCollectionViewModel
    {
        #region variables
        private PlatinumDeviceViewModel _pdvm;
        PowerOnMode _powerOnOptions;
        string _runMode;
        float _low;
        float _high;
        int _breakTimeout;
        bool _breakDetect;
        bool _openDetect;
        bool _latchSensorError;
        bool _latchOutputError;
        /// <summary>
        /// Offsets from this base are +0 power-on mode, +1 run mode, +2 low limit, +4 high limit,
        /// +6 break detect, +8 break timeout, +10 open detect, +14 latch sensor error and +15 latch
        /// output error.
        /// </summary>
        private readonly int _safetyBase = 704;
        #endregion

        [Category("Safety Modes")]
        [DisplayName("Power On Mode")]
        [PropertyOrder(1)]
        [Description("Requires confirmation before running automatically at startup:\r\n" +
                    "(1)Program runs automatically at startup.\r\n" +
                    "(2)The unit powers on and the displays Run.\r\n" +
                    "(3)Programs runs automatically at startup regardless of previous state")]
        public PowerOnMode PowerOnOptions
        {
            get { return _powerOnOptions; }
            set
            {
                // An undefined PowerOnMode is ignored silently. A defined one is written to
                // register 704 as a ushort.
                if (Enum.IsDefined(typeof(PowerOnMode), value))
                {
                    _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 0), (ushort)value);
                    SetProperty(ref _powerOnOptions, value);
                }
            }
        }

        internal ObservableObjects OpenRunModes
        {
            get { return PlatinumUIHelper.CreateOpenRunModes(); }
        }

        [Category("Safety Modes")]
        [DisplayName("Oper Run Mode")]
        [PropertyOrder(2)]
        [Description("User must select RUN when exiting from the Stby, PAUS, or StoP Modes")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public String RunMode
        {
            get { return _runMode; }
            set
            {
                OpenRunMode op;
                // Maps the chosen display name to its Code and parses it as OpenRunMode. First()
                // throws InvalidOperationException if no entry has that name. A successful parse
                // is written to register 705.
                if (Enum.TryParse<OpenRunMode>(OpenRunModes
                            .Where(qq => ((ObjectCodeName)qq).Name.Equals(value))
                            .Select(ss => ((ObjectCodeName)ss).Code).First(), out op))
                {
                    _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 1), (ushort)op);
                    SetProperty(ref _runMode, value);
                }
            }
        }

        [Category("Setpoint Limits")]
        [DisplayName("Low Limit")]
        [PropertyOrder(3)]
        [Description("Setpoint limits can be set to the minimum value that can be entered")]
        public float Low
        {
            get { return _low; }
            set 
            {
                // The float is written unchecked, with no range test and no comparison against
                // High. High does the same at register 708.
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 2), value);
                SetProperty(ref _low, value);
            }
        }

        [Category("Setpoint Limits")]
        [DisplayName("High Limit")]
        [PropertyOrder(4)]
        [Description("Setpoint limits can be set to the maximum value that can be entered")]
        public float High
        {
            get { return _high; }
            set
            {
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 4), value);
                SetProperty(ref _high, value);
            }
        }

        [Category("Sensor Loop Break")]
        [DisplayName("Break Timeout")]
        [PropertyOrder(5)]
        [Description("Loop break enable/disable and timeout value")]
        public int BreakTimeout
        {
            get { return _breakTimeout; }
            set
            {
                // The device stores ten times the shown value, and the constructor divides by ten
                // when reading. For example, 5 is written as 50, and a stored 57 reads back as 5
                // because of integer division. The multiplication is unchecked, so a value above
                // int.MaxValue / 10 wraps around.
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 8), value * 10);
                SetProperty(ref _breakTimeout, value);
            }
        }

        [Category("Sensor Loop Break")]
        [DisplayName("Break Detect")]
        [PropertyOrder(6)]
        [Description("Select the loop break (LPbk) parameter. \r\n" +
                    "When enabled, this parameter specifies the amount of time in Run Mode \r\n" +
                    "without a change in input value that would signify a sensor malfunction. \r\n" +
                    "For example, if there were a problem in a thermocouple, the input would not change over time.")]
        public bool BreakDetect
        {
            get { return _breakDetect; }
            set
            {
                // Written as 1 or 0. On load, only a register value of exactly 1 counts as true
                // and anything else reads as false. The other flags behave the same way.
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 6), (value == true ? (ushort)1 : (ushort)0));
                SetProperty(ref _breakDetect, value);
            }
        }

        [Category("Sensor Loop Break")]
        [DisplayName("Open Detect")]
        [PropertyOrder(7)]
        [Description("Open circuit detection enable/disable")]
        public bool OpenDetect
        {
            get { return _openDetect; }
            set
            {
                // Register 714. Its break-detect partner sits at 710.
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 10), (value == true ? (ushort)1 : (ushort)0));
                SetProperty(ref _openDetect, value);
            }
        }

        [Category("Sensor Loop Break")]
        [DisplayName("Latch Sensor Error")]
        [PropertyOrder(8)]
        [Description("When enabled, if any sensor error is detected(open circuit, out of range, loop break), \r\n" +
                    "the unit will be put in fault mode. Manual intervention is required to clear the error.\r\n" +
                    "When disabled, if the fault conditions no longer exist, \r\n" +
                    "the unit will resume its previous running state.")]
        public bool LatchSensorError
        {
            get { return _latchSensorError; }
            set
            {
                // Register 718. LatchOutputError uses the next register, 719.
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 14), (value == true ? (ushort)1 : (ushort)0));
                SetProperty(ref _latchSensorError, value);
            }
        }

        [Category("Latch")]
        [DisplayName("Latch Output Error")]
        [Description("Output Break is detected when during output saturation(i.e: PID is at 100 %), \r\n" +
                    "the process value does not move the specified amount of Process Deviation \r\n" +
                    "in the specified amount of Time Deviation.")]
        public bool LatchOutputError
        {
            get { return _latchOutputError; }
            set
            {
                _pdvm.Proxy.Write((MB_Safety_Registers)(_safetyBase + 15), (value == true ? (ushort)1 : (ushort)0));
                SetProperty(ref _latchOutputError, value);
            }
        }

        #region constructor
        /// <summary>
        /// Fields are assigned directly rather than through the setters, so loading never writes to
        /// the device. Run mode is read before power-on mode, and each read uses its own offset.
        /// </summary>
        public SafetySettings(DeviceViewModel dvm)
        {
            _pdvm = dvm as PlatinumDeviceViewModel;
            UInt16 response;

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 1), out response, 2, 0);
            var safetyOption = Enum.GetName(typeof(OpenRunMode), response);
            // An unnamed register value makes safetyOption null, so no Code matches and _runMode
            // stays null.
            _runMode = OpenRunModes.Where(qq => ((ObjectCodeName)qq).Code.Equals(safetyOption))
                         .Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 0), out response, 2, 0);
            safetyOption = Enum.GetName(typeof(PowerOnMode), response);
            // A failed parse leaves _powerOnOptions at the enum's default (zero) value.
            Enum.TryParse<PowerOnMode>(safetyOption, out _powerOnOptions);

            float f;
            // The float overload reads straight into f, with no enum mapping.
            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 2), out f, 0, 0);
            _low = f;

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 4), out f, 0, 0);
            _high = f;

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 6), out response, 2, 0);
            _breakDetect = response == 1;

            uint u;
            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 8), out u, 0, 0);
            // Reads as uint and divides by ten to undo the scaling in the BreakTimeout setter. The
            // result is cast to int.
            _breakTimeout = (int)(u / 10);

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 10), out response, 2, 0);
            _openDetect = response == 1;

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 14), out response, 2, 0);
            _latchSensorError = response == 1;

            _pdvm.Proxy.Read((MB_Safety_Registers)(_safetyBase + 15), out response, 2, 0);
            _latchOutputError = response == 1;
        }
        #endregion

        #region interface
        /// <summary>
        /// Only RunMode has a combo list here. Every other property name returns -1.
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            if (propName.Equals("RunMode"))
            {
                var key = OpenRunModes.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return OpenRunModes.FindObject(key);
            }
            return -1;
        }

        /// <summary>
        /// Returns OpenRunModes only when propValue matches an entry's Name. Otherwise, including
        /// when _runMode is null, it returns null.
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            if (propName.Equals("RunMode") && OpenRunModes.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
                return OpenRunModes;

            return null;
        }

        public override string ToString()
        {
            return base.ToString();
        }
        #endregion
    }
}
