/*
 * Presents one process input of a device as an expandable property-grid object and keeps edited
 * values in step with device registers through the device view model's proxy. The constructor
 * reads the range, scaling mode and TARE registers straight into backing fields, so loading does
 * not write them back, then derives the sub-type and the scaling point. The range, sub-type,
 * scaling-mode and TARE setters write their register as soon as the grid assigns them. Scaling
 * registers sit in a per-range block found from the current ProcessRange, so ProcessRange must
 * hold a name from the range collection before any scaling call. Combo and button editors call
 * back through the two interface implementations to get lists, indexes and actions.
 */
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// DefaultProperty makes ProcessRange the grid's default row, and ExpandableObjectConverter
    /// lets the object expand into its properties, with ToString giving the collapsed text.
    /// </summary>
    [DefaultProperty("ProcessRange")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Platinum Input")]
    public class ProcessInput : ViewModel, IComboxCollectionViewModel, IPropertyGridButtonViewModel
    {
        #region Internal

        /// <summary>
        /// Base of this input's register block: the range code lives at base + 7, that is 640 + 7 =
        /// 647. The sub-type (648) and TARE (653) registers are written as plain numbers.
        /// </summary>
        private readonly int _inputBase = 640;

        /// <summary>
        /// Tracks the state last written to PROCESS_SCALE_ENABLE by the capture button: DoAction
        /// flips it, and choosing Manual scaling resets it to true.
        /// </summary>
        internal bool EnableLiveScaling = true;

        /// <summary>
        /// Display-name and code pairs for the range combo, built by the helper on each read.
        /// Lookups below match Name against the shown text and Code against an enum member name.
        /// </summary>
        internal ObservableObjects ProcessRangeInputCollection
        {
            get
            {
                return PlatinumUIHelper.CreateProcessRangeInputs();
            }
        }

        /// <summary>
        /// Full sub-type list: the RangeSubType setter always parses through it, and the combo uses
        /// it for every range except ±0.05 V.
        /// </summary>
        internal ObservableObjects ProcessRangeTypeAllOptionCollection
        {
            get
            {
                return PlatinumUIHelper.CreateAllProcessTypeOptions();
            }
        }

        internal ObservableObjects ProcessRangeTypeOption05VCollection
        {
            get
            {
                return PlatinumUIHelper.CreateProcessTypeOption05V();
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Number of decimal places used to round captured inputs, also passed on to ScalePoint and
        /// the linearization view model.
        /// </summary>
        private int _precision;

        /// <summary>
        /// Source of the register proxy for every read and write in this class.
        /// </summary>
        private DeviceViewModel _dvm;

        /// <summary>
        /// Installed for this instance in the constructor; PlatinumUIHelper changes row display
        /// names and their trailing flag through it at runtime.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        #region ProcessScaleRange

        private string _processRange;

        [DisplayName("Ranges")] //Process Range
        [Description("4-20 mA, 0-24 mA, +/- 10 v, +/- 1 v, +/- 0.1 v, +/- 0.05 v")]
        [PropertyOrder(0)]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string ProcessRange
        {
            get { return _processRange; }
            set
            {
                // The field is stored and change is notified before the lookup, so if First throws
                // because value matches no name, the new text is already kept.
                SetProperty(ref _processRange, value);
                ProcessRange type;
                // The display text is mapped back to its Code and then to the enum, so picking the
                // 4-20 mA entry writes that enum's number to register 647. Only a parsed code
                // reaches the device.
                if (Enum.TryParse(ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out type))
                {
                    _dvm.Proxy.Write((7 + _inputBase), (ushort)type);
                    // Init on the device view model follows every successful range write.
                    _dvm.Init();
                }
            }
        }

        internal String MeasurementUnit
        {
            // Takes the last space-separated word of the range text, so a range named 4-20 mA
            // gives mA. A null range throws here.
            get { return ProcessRange.Split(' ').LastOrDefault(); }
        }

        #endregion

        #region ProcessScaleSubRange

        private String _rangeSubType;

        [DisplayName("Range Sub Types")]
        [Description("Bipolar Single Ended voltage between A+ and ARTN connections\r\nDifferential voltage between A+ and A- connections\r\nRatiometric reading between A+ and A- connections")]
        [PropertyOrder(1)]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        [Browsable(false)]
        public String RangeSubType
        {
            get { return _rangeSubType; }
            set
            {
                SetProperty(ref _rangeSubType, value);
                RangeTypeOption option;
                // Sub-type goes to register 648 with no Init call. Parsing uses the full list even
                // when the combo showed the ±0.05 V list.
                if (Enum.TryParse(ProcessRangeTypeAllOptionCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out option))
                {
                    ushort regValue = (ushort)option;
                    _dvm.Proxy.Write(648, regValue);
                }
            }
        }

        #endregion

        #region Scaling Input Types
        /// <summary>
        /// Manual or Live for scaling input value
        /// </summary>
        private InputScaleOption _inputOption;

        /// <summary>
        /// RefreshProperties.All makes the grid re-read every row after a change, so rows
        /// relabelled by SetScalePoint show at once.
        /// </summary>
        [DisplayName("Scaling Types")] //Scaling Input Option
        [Description("Manual: User manually enters all four scaling parameters\r\nLive: User manually enters the low and high readings \r\nbut reads the input signal directly to set the low and high input values")]
        [PropertyOrder(2)]
        [RefreshProperties(RefreshProperties.All)]
        public InputScaleOption InputOption
        {
            get { return _inputOption; }
            set
            {
                SetProperty(ref _inputOption, value);
                // Mode is written to offset 0 of the current range's scaling block, e.g. 832 for
                // ±10 V. SetScalePoint then rebuilds Setting from the Live or Manual offset.
                int reg = GetProcessScalingBaseRegister(0);
                _dvm.Proxy.Write(reg, (ushort)value);
                SetScalePoint(_dvm);
             }
        }

        #region Setting

        private ScalePoint _setting;

        [DisplayName("Scaling Settings")]
        [Description("Process scaling settings: Inputs and Readings")]
        [PropertyOrder(3)]
        public ScalePoint Setting
        {
            get { return _setting; }
            set
            {
                // Replaced as a whole by SetScalePoint on each mode change and at construction.
                SetProperty(ref _setting, value);
            }
        }

        /// <summary>
        /// The value is never sent to the device. DoAction inverts it after each capture-button
        /// press in Live mode, which raises a change notification for the row.
        /// </summary>
        private bool _enableCapture;

        [DisplayName("Capture Enable")]
        [Description("Enable input signal capture")]
        [Browsable(false)]
        [PropertyOrder(4)]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public bool EnableCapture
        {
            get { return _enableCapture; }
            set
            {
                SetProperty(ref _enableCapture, value);
            }
        }

        /// <summary>
        /// Captures store nothing in this string: the button action writes the rounded live reading
        /// into Setting.InputLow or Setting.InputHigh instead.
        /// </summary>
        private String _captureInputLow;

        [DisplayName("Capture Current Value for Low Input")]
        [Description("Enable capture input signal to set low input value")]
        [Browsable(false)]
        [PropertyOrder(5)]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public String CaptureInputLow
        {
            get { return _captureInputLow; }
            set
            {
                SetProperty(ref _captureInputLow, value);
            }
        }

        private String _captureInputHigh;

        [DisplayName("Capture Current Value for High Input")]
        [Description("Enable capture input signal to set high input value")]
        [Browsable(false)]
        [PropertyOrder(6)]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public String CaptureInputHigh
        {
            get { return _captureInputHigh; }
            set
            {
                SetProperty(ref _captureInputHigh, value);
            }
        }

        /// <summary>
        /// Button row that opens the linearization window through DoAction; nothing in this class
        /// reads the string itself.
        /// </summary>
        String _linearOption;

        [DisplayName("Linearization Option Setting")]
        [Description("Set linearization option")]
        [PropertyOrder(7)]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public String LinearOption
        {
            get { return _linearOption; }
            set
            {
                SetProperty(ref _linearOption, value);
            }
        }
        #endregion

        #region TARE Option

        private TAREOption _tareOption;

        [DisplayName("TARE Options")]
        [Description("Disabled, Enabled, Remote")]
        [PropertyOrder(8)]
        public TAREOption TareOption
        {
            get { return _tareOption; }
            set
            {
                SetProperty(ref _tareOption, value);
                // TARE value goes straight to register 653 with no Init call.
                _dvm.Proxy.Write(653, (ushort)value);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Construction

        public ProcessInput(DeviceViewModel dvm, DynamicCustomTypeDescriptor _descriptor, int precision)
        {
            // _dvm must be assigned first, because every read below goes through its proxy.
            _dvm = dvm;
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            _precision = precision;

            ushort nData;
            // Register 647 is turned into display text via enum name and then Code match. If the
            // number names no enum member or no entry matches, _processRange stays null and the
            // scaling lookup on the next step throws from First.
            _dvm.Proxy.Read((7 + this._inputBase), out nData);

            string rangeName = Enum.GetName(typeof(ProcessRange), nData);
            _processRange = ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(rangeName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();

            // ProcessRange must be set before this call, because the scaling block depends on it.
            int reg = GetProcessScalingBaseRegister(0);
            _dvm.Proxy.Read<int, ushort>(reg, out nData);
            // 0 in the mode register means Manual and any other value Live.
            _inputOption = (nData == 0 ? InputScaleOption.Manual : InputScaleOption.Live);


            _dvm.Proxy.Read<int, ushort>(653, out nData);
            // 1 maps to Enabled, 2 to Remote and any other value to Disabled.
            _tareOption = (nData == 1) ? TAREOption.Enabled
                        : (nData == 2) ? TAREOption.Remote : TAREOption.Disabled;

            // Only backing fields were filled so far, so nothing has been written yet. The
            // sub-type step and SetScalePoint come last because both read the range and mode set
            // above, and SetScalePoint writes PROCESS_SCALE_ENABLE = 1 when the mode is Live.
            ProcessRange type;
            if (Enum.TryParse<ProcessRange>(rangeName, out type))
                SetProcessSubType(type);
            SetScalePoint(dvm);
        }

        #endregion

        #region Private / Local Functions

        /// <summary>
        /// Reads the stored sub-type only for the three low-voltage ranges and sets the
        /// RangeSubType row through the descriptor, passing true for those ranges and false for all
        /// others.
        /// </summary>
        private void SetProcessSubType(ProcessRange type)
        {
            ushort nData = 0;
            switch (type)
            {
                case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_1_V:
                case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P1_V:
                case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V:
                    _dvm.Proxy.Read<int, ushort>(648, out nData);
                    string rangeName = Enum.GetName(typeof(RangeTypeOption), nData);

                    // For ±1 V and ±0.1 V the matching name from the full list goes into the field
                    // without a write. For ±0.05 V a stored 0 is looked up as option 1's name
                    // instead, and the match is assigned through the setter, which can write it
                    // back, so a stored 0 becomes 1 on the device.
                    if (type == Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V)
                    {
                        if (nData == 0)
                            rangeName = Enum.GetName(typeof(RangeTypeOption), 1);

                        string subTypeName = ProcessRangeTypeOption05VCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(rangeName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
                        // A name missing from the ±0.05 V list leaves RangeSubType unchanged.
                        if (subTypeName != null)
                            RangeSubType = subTypeName;
                    }
                    else
                        _rangeSubType = ProcessRangeTypeAllOptionCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(rangeName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();

                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "RangeSubType", "", true);
                    break;
                default:
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "RangeSubType", string.Empty, false);
                    break;
            }
        }

        /// <summary>
        /// Set UI element's visible and register address property for capture
        /// </summary>
        /// <param name="dvm"></param>
        private void SetScalePoint(DeviceViewModel dvm)
        {
            // Live uses offset 10 and Manual offset 2 of the range's scaling block, so 4-20 mA
            // gives 778 or 770. Any other mode leaves reg at 0, and Setting is rebuilt on every
            // call.
            int reg = 0;
            switch (InputOption)
            {
                case InputScaleOption.Live:
                    reg = GetProcessScalingBaseRegister(10);
                    // Live keeps the button label in line with EnableLiveScaling.
                    if (!EnableLiveScaling)
                    {
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "EnableCapture", "Capture Disable");
                    }
                    else
                    {
                        EnableLiveScaling = true;
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "EnableCapture", "Capture Enable");
                    }
                    // Scale enable is written as 1 whichever label was chosen.
                    _dvm.Proxy.Write(PlatinumRegisters.PROCESS_SCALE_ENABLE, (ushort)1);
                    break;
                case InputScaleOption.Manual:
                    reg = GetProcessScalingBaseRegister(2);
                    // Manual resets the capture state to true and passes false for the capture
                    // button and both capture rows.
                    EnableLiveScaling = true;
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "EnableCapture", "Capture Enable", false);
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputLow", string.Empty, false);
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputHigh", string.Empty, false);
                    break;
                default:
                    break;
            }
            Setting = new ScalePoint(dvm, reg, _precision);
        }

        /// <summary>
        /// Offsets the given register by the scaling block of the selected process range
        /// </summary>
        private int GetProcessScalingBaseRegister(int reg)
        {
            // Blocks are 32 registers apart, from 768 for 4-20 mA to 928 for ±0.05 V, so ±1 V with
            // offset 10 gives 864 + 10 = 874. An enum value outside the six cases returns the
            // offset unchanged, and First throws if ProcessRange matches no entry.
            int nReg = reg;
            ProcessRange type;
            if (Enum.TryParse<ProcessRange>(ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(this.ProcessRange)).Select(ss => ((ObjectCodeName)ss).Code).First(), out type))
            {
                switch (type)
                {
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_4_20_MA:
                        nReg += 768;
                        break;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_0_24_MA:
                        nReg += 800;
                        break;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_10_V:
                        nReg += 832;
                        break;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_1_V:
                        nReg += 864;
                        break;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P1_V:
                        nReg += 896;
                        break;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V:
                        nReg += 928;
                        break;
                    default:
                        break;
                }
            }
            return nReg;
        }

        /// <summary>
        /// Function for input readback reg address
        /// </summary>
        private int GetProcessInputBaseRegister()
        {
            ProcessRange type;
            if (Enum.TryParse<ProcessRange>(ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(this.ProcessRange)).Select(ss => ((ObjectCodeName)ss).Code).First(), out type))
            {
                switch (type)
                {
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_4_20_MA:
                        return 768;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_0_24_MA:
                        return 800;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_10_V:
                        return 832;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_1_V:
                        return 864;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P1_V:
                        return 896;
                    case Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V:
                        return 928;
                    default:
                        break;
                }
            }
            return -1;
        }

        #endregion

        #region IComboxCollectionViewModel Members

        /// <summary>
        /// interface implement for the internal type combox selected index list
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            // Maps the text shown in a combo to its index in the list that combo uses; the entry
            // found by name is null when nothing matches. Any other property name gives -1.
            if (propName.Equals("ProcessRange"))
            {
                ObjectCodeName oct = (ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault()) as ObjectCodeName;
                return ProcessRangeInputCollection.FindObject(oct);
            }

            if (propName.Equals("RangeSubType"))
            {
                // The sub-type list depends on the current range, chosen by comparing its Code
                // with the ±0.05 V enum name. If ProcessRange matches no entry, the as-cast gives
                // null and reading Code throws.
                if (((ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(this.ProcessRange)).FirstOrDefault()) as ObjectCodeName).Code.Equals(Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V.ToString()))
                {
                    ObjectCodeName oct = (ProcessRangeTypeOption05VCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault()) as ObjectCodeName;
                    return ProcessRangeTypeOption05VCollection.FindObject(oct);
                }
                else
                {
                    ObjectCodeName oct = (ProcessRangeTypeAllOptionCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault()) as ObjectCodeName;
                    return ProcessRangeTypeAllOptionCollection.FindObject(oct);
                }
            }
            return -1;
        }

        /// <summary>
        /// interface implement for the observable object collection based on props
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            // Returns a list only when propValue is one of its names; otherwise null, as for every
            // other property name.
            if ((propName.Equals("ProcessRange")) && (ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault()) != null)
                return ProcessRangeInputCollection;

            if (propName.Equals("RangeSubType"))
            {
                // Same range test as GetSelectedIndex picks the ±0.05 V list or the full list.
                if (((ProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(this.ProcessRange)).FirstOrDefault()) as ObjectCodeName).Code.Equals(Peldenor.Configuration.Platinum.ProcessRange.PROCESS_P_M_P05_V.ToString()))
                {
                    if (ProcessRangeTypeOption05VCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() is ObjectCodeName)
                        return ProcessRangeTypeOption05VCollection;
                }
                else
                {
                    if (ProcessRangeTypeAllOptionCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() is ObjectCodeName)
                        return ProcessRangeTypeAllOptionCollection;
                }
            }
            return null;
        }
        #endregion

        #region IPropertyGridButtonViewModel Members

        public void DoAction(string propertyName, string content, Action<object, string> callback)
        {
            // The capture button flips EnableLiveScaling and writes 1 or 0 to PROCESS_SCALE_ENABLE
            // in any mode; labels change only in Live.
            if (propertyName.Equals("EnableCapture"))
            {
                EnableLiveScaling = !EnableLiveScaling;
                _dvm.Proxy.Write(PlatinumRegisters.PROCESS_SCALE_ENABLE, ((EnableLiveScaling) ? 1 : 0));
                if (InputOption == InputScaleOption.Live)
                {
                    // Disabling relabels the button and passes empty names without the flag for
                    // the capture rows, while enabling passes false for them. Flipping
                    // EnableCapture in both branches raises a change so the grid redraws the row.
                    if (!EnableLiveScaling)
                    {
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "EnableCapture", "Capture Disable");
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputLow", "");
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputHigh", "");
                        EnableCapture = !EnableCapture;
                    }
                    else
                    {
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "EnableCapture", "Capture Enable");
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputLow", string.Empty, false);
                        PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "CaptureInputHigh", string.Empty, false);
                        EnableCapture = !EnableCapture;
                    }
                }
            }
            else
            {
                // Other buttons read the live input as a float and round it to _precision places,
                // so 12.3456 with precision 2 stores 12.35 as InputLow or InputHigh.
                float input = 0;
                _dvm.Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out input);
                    
                if (propertyName.Equals("CaptureInputLow"))
                {
                    Setting.InputLow = (float)Math.Round(input, _precision);
                }
                else if (propertyName.Equals("CaptureInputHigh"))
                {
                    Setting.InputHigh = (float)Math.Round(input, _precision);
                }
                else if (propertyName.Equals("LinearOption"))
                {
                    // Opens the linearization window modally over the main window. The view model
                    // closes it through the callback, and ShowDialog blocks until then.
                    var win = new ProcessInputLinearWindowView();

                    win.DataContext = new ProcessInputLinearWindowViewModel(_dvm, _precision, () => { win.Close(); });
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                }
            }
        }
        #endregion

        public override string ToString()
        {
            // Supplies the collapsed row text, e.g. Process Range (4-20 mA)  Scaling Type (Live)
            // for a range named 4-20 mA.
            return string.Format("Process Range ({0})  Scaling Type ({1}) ", this.ProcessRange, InputOption);
        }
    }
}
