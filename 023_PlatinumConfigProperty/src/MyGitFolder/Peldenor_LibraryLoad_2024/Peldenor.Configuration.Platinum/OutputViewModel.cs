/*
 * Presents one controller output as a property-grid object whose visible properties depend on the
 * output's hardware type and mode. It reads each value from device registers at fixed offsets from
 * a base register and writes every edit straight back. The constructor reads the hardware type and
 * mode. UpdateGridProperty then resets the dynamic type descriptor and re-exposes only the
 * properties the selected mode uses, and ReadOutputBreakDetect adds the break-detect group for
 * PID, PID_2 and ON_OFF. Changing OutputMode or OutputBreakEnable repeats part of that sequence,
 * so the grid's property set follows the device. Float values sit at even spacings (+4, +6, +10 to
 * +16, +21, +23).
 */
namespace Peldenor.Configuration.Platinum
{
    using Peldenor;
    using Peldenor.Sensor;
    using Peldenor.UISupport;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Every optional property is declared Browsable(false); the dynamic descriptor decides at run
    /// time which of them are shown, so the attributes alone don't describe the visible set.
    /// </summary>
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "OutputViewModel_"), DefaultProperty("Output"), DisplayName(""), TypeConverter(typeof(ExpandableObjectConverter))]
    public class OutputViewModel : ConfigurableViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// First device register of this output; every read and write adds a fixed offset to it.
        /// </summary>
        private int _baseReg;
        /// <summary>
        /// Passed to ToFloat for CycleTime and Deadband and handed on to RetransmissionScale.
        /// </summary>
        private int _precision;
        /// <summary>
        /// Set from the hardware type code; in UpdateGridProperty it chooses CycleTime for digital
        /// outputs, or AnalogOutputRange and Scaling for analog ones.
        /// </summary>
        private bool _isDigitalOutput;
        /// <summary>
        /// Installed first in the constructor; every show or hide call goes through it.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;
        /// <summary>
        /// Stays at its default when the device's type code is not a defined OutputTypes value.
        /// </summary>
        internal OutputTypes _outputType;
        private string _output;
        /// <summary>
        /// Parsed from the chosen mode entry's Code; ReadOutputBreakDetect checks it, so it must be
        /// set before that call.
        /// </summary>
        internal OutputModes _selectedOutputMode;
        /// <summary>
        /// Holds the mode entry's display Name, not its Code; lookups by Name convert it back.
        /// </summary>
        private string _outputMode;
        private float _outputValue;
        private OutputActions _action;
        private OnOffOutputActions _onOffAction;
        private OnOffOption _onOffOption;
        private float _deadband;
        private float _cycleTime;
        private RetransmissionScale _scaling;
        private AnalogOutputRanges _analogOutputRange;
        private bool _outputBreakEnable;
        /// <summary>
        /// These defaults remain displayed when break detection is off, because deviation and
        /// timeout are only re-read from the device when it is enabled.
        /// </summary>
        private float _outputBreakDeviation = 10f;
        private float _outputBreakTimeout = 100f;

        /// <summary>
        /// Order matters. The descriptor must exist before any show call. ReadOutputs sets the
        /// type, digital flag, mode list and _outputMode that UpdateGridProperty needs, and
        /// UpdateGridProperty sets _selectedOutputMode, which ReadOutputBreakDetect checks.
        /// </summary>
        public OutputViewModel(DeviceViewModel vm, int precision, int baseRegister, int outputIndex) : base(vm)
        {
            base.DeviceVM = vm;
            this._dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            this._precision = precision;
            this._baseReg = baseRegister;
            this.Name = string.Format("Output{0}", outputIndex);
            this.ReadOutputs();
            this.UpdateGridProperty(this._outputMode);
            this.ReadOutputBreakDetect(this._outputType);
        }

        /// <summary>
        /// Only OutputMode is handled: it finds the entry whose display Name equals propValue and
        /// returns its position via FindObject; any other property name yields -1.
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            if (propName.Equals("OutputMode"))
            {
                ObjectCodeName component = Enumerable.FirstOrDefault<ObjectBase>(Enumerable.Where<ObjectBase>(this.OutputModeCollection, delegate (ObjectBase qq) {
                    return ((ObjectCodeName) qq).Name.Equals(propValue);
                })) as ObjectCodeName;
                return this.OutputModeCollection.FindObject(component);
            }
            return -1;
        }

        /// <summary>
        /// Both arguments are ignored; the combo editor always receives the mode list built for
        /// this output's hardware type.
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            return this.OutputModeCollection;
        }

        /// <summary>
        /// Looks the mode up by display name. If no entry matches, nothing is reset or re-shown. If
        /// the entry's Code doesn't parse, TryParse leaves _selectedOutputMode at the enum default
        /// and likewise nothing is shown.
        /// </summary>
        public void UpdateGridProperty(string value)
        {
            ObjectCodeName component = Enumerable.FirstOrDefault<ObjectBase>(Enumerable.Where<ObjectBase>(this.OutputModeCollection, delegate (ObjectBase qq) {
                return ((ObjectCodeName) qq).Name.Equals(value);
            })) as ObjectCodeName;
            if ((component != null) && Enum.TryParse<OutputModes>(component.Code, out this._selectedOutputMode))
            {
                // Clears the previous property set before showing the new mode's properties; modes
                // not handled by the switch get no mode-specific properties.
                this.ResetProperties();
                switch (this._selectedOutputMode)
                {
                    case OutputModes.PID:
                    case OutputModes.PID_2:
                        this.ReadOutputAction(this._selectedOutputMode);
                        PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "Action", "", true);
                        if (!this._isDigitalOutput)
                        {
                            this.ReadAnalogOutputRange();
                            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "AnalogOutputRange", "", true);
                        }
                        else
                        {
                            // Digital PID outputs expose a cycle time read from +4 instead of an
                            // analog range.
                            base.DeviceVM.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 4), out this._cycleTime, 0, 0);
                            // A non-positive cycle time is replaced for display only; for example,
                            // a device value of 0 shows as 0.1, but the register keeps 0 until
                            // CycleTime is set.
                            if (this._cycleTime <= 0f)
                            {
                                this._cycleTime = 0.1f;
                            }
                            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "CycleTime", "", true);
                        }
                        break;

                    case OutputModes.ON_OFF:
                        this.ReadOutputAction(this._selectedOutputMode);
                        PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OnOffAction", "", true);
                        this.ReadOnOffOption();
                        PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OnOffOption", "", true);
                        base.DeviceVM.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 6), out this._deadband, 0, 0);
                        PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "Deadband", "", true);
                        break;

                    case OutputModes.RETRANS:
                        // Retransmission applies only to analog hardware; a digital output in
                        // RETRANS mode shows no extra properties.
                        if (!this._isDigitalOutput)
                        {
                            // A new RetransmissionScale reads its four registers from the device
                            // each time this mode is applied.
                            this.Scaling = new RetransmissionScale(base.DeviceVM, this._precision, this._baseReg);
                            this.ReadAnalogOutputRange();
                            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "Scaling", "", true);
                            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "AnalogOutputRange", "", true);
                        }
                        break;
                }
            }
        }

        private void ReadAnalogOutputRange()
        {
            ushort num;
            // The number is mapped through its enum name; an undefined number gives a null name,
            // TryParse fails and the field becomes the enum's default value. ReadOnOffOption and
            // ReadOutputAction use the same mapping.
            base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 8), out num, 0, 0);
            Enum.TryParse<AnalogOutputRanges>(Enum.GetName(typeof(AnalogOutputRanges), num), out this._analogOutputRange);
        }

        private void ReadOutputBreakDetect(OutputTypes outputType)
        {
            // Offered only for real hardware (not Null_Output) in PID, PID_2 or ON_OFF mode;
            // otherwise the break fields keep their current values and are not re-shown.
            if ((outputType != OutputTypes.Null_Output) && ((this._selectedOutputMode == OutputModes.PID) || (this._selectedOutputMode == OutputModes.ON_OFF) || (this._selectedOutputMode == OutputModes.PID_2)))
            {
                ushort num;
                base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 20), out num, 2, 0);
                // Any register value other than exactly 1 counts as disabled.
                this._outputBreakEnable = num == 1;
                PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OutputBreakEnable", "", true);
                if (this._outputBreakEnable)
                {
                    this.ReadOutputBreakDetect();
                }
            }
        }

        private void ReadOutputBreakDetect()
        {
            float num;
            base.DeviceVM.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 0x15), out num, 0, 0);
            this._outputBreakDeviation = num;
            base.DeviceVM.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 0x17), out num, 0, 0);
            // The device stores the timeout in tenths; for example, a register value of 50
            // displays as 5, matching the ×10 in the OutputBreakTimeout setter.
            this._outputBreakTimeout = num / 10f;
            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OutputBreakDeviation", "", true);
            PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OutputBreakTimeout", "", true);
        }

        private void ReadOutputs()
        {
            ushort num;
            string name;
            // The +0 word packs the hardware type and a number; it must be decoded before the mode
            // list is built from _outputType.
            base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 0), out num, 0, 0);
            this.SetOutputHardwareType(num);
            this.OutputModeCollection = PlatinumUIHelper.CreateOutputModes(this._outputType);
            base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 1), out num, 0, 0);
            // Mode entries are matched by Code, which is compared with the OutputModes name of the
            // register value.
            string code = Enum.GetName(typeof(OutputModes), num);
            ObjectCodeName component = Enumerable.FirstOrDefault<ObjectBase>(Enumerable.Where<ObjectBase>(this.OutputModeCollection, delegate (ObjectBase qq) {
                return ((ObjectCodeName) qq).Code.Equals(code);
            })) as ObjectCodeName;
            // If the device's mode has no entry in this output's list, the first entry's name is
            // used instead; the device register is not rewritten to match.
            if ((this.OutputModeCollection.Count >= 1) && (component == null))
            {
                name = (this.OutputModeCollection[0] as ObjectCodeName).Name;
            }
            else
            {
                name = component.Name;
            }
            this._outputMode = name;
        }

        private void ReadOnOffOption()
        {
            ushort num;
            base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 3), out num, 0, 0);
            Enum.TryParse<OnOffOption>(Enum.GetName(typeof(OnOffOption), num), out this._onOffOption);
        }

        private void ReadOutputAction(OutputModes outputMode)
        {
            ushort num;
            base.DeviceVM.Proxy.Read<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 2), out num, 0, 0);
            // Action and OnOffAction share register +2, and the mode decides which enum interprets
            // it; other modes leave both fields unchanged.
            switch (outputMode)
            {
                case OutputModes.PID:
                case OutputModes.PID_2:
                    Enum.TryParse<OutputActions>(Enum.GetName(typeof(OutputActions), num), out this._action);
                    break;

                case OutputModes.ON_OFF:
                    Enum.TryParse<OnOffOutputActions>(Enum.GetName(typeof(OnOffOutputActions), num), out this._onOffAction);
                    break;
            }
        }

        private void SetOutputHardwareType(ushort value)
        {
            // The top 4 bits are a number appended to the label and the low 12 bits are the type
            // code. For example, 0x2010 gives 2 and 0x10, producing "Analog 2" with
            // _isDigitalOutput false.
            int num = value >> 12;
            int num2 = value & 0xfff;
            if (Enum.IsDefined(typeof(OutputTypes), num2))
            {
                Enum.TryParse<OutputTypes>(Enum.GetName(typeof(OutputTypes), num2), out this._outputType);
            }
            switch (num2)
            {
                // Code 0 shows a placeholder and leaves _isDigitalOutput unchanged; codes not
                // listed below leave both _output and _isDigitalOutput as they were.
                case 0:
                    this._output = "  --";
                    return;

                case 1:
                    this._output = string.Format("{0} {1}", "SPST Relay", num);
                    this._isDigitalOutput = true;
                    return;

                case 2:
                    this._output = string.Format("{0} {1}", "SSR", num);
                    this._isDigitalOutput = true;
                    return;

                case 4:
                    this._output = string.Format("{0} {1}", "SPDT Relay", num);
                    this._isDigitalOutput = true;
                    return;

                case 8:
                    this._output = string.Format("{0} {1}", "DCPulse", num);
                    this._isDigitalOutput = true;
                    return;

                case 0x10:
                    this._output = string.Format("{0} {1}", "Analog", num);
                    this._isDigitalOutput = false;
                    return;

                case 0x20:
                    this._output = string.Format("{0} {1}", "Isolated Analog", num);
                    this._isDigitalOutput = false;
                    return;

                case 0x40:
                    this._output = string.Format("{0} {1}", "Isolated DCPulse", num);
                    this._isDigitalOutput = true;
                    return;
            }
        }

        private void ResetEnabling()
        {
            this._isDigitalOutput = false;
        }

        private void ResetProperties()
        {
            this._dynamicCustomTypeDescriptor.ResetProperties();
        }

        /// <summary>
        /// Empty, so when this object appears through ExpandableObjectConverter its row shows no
        /// summary text.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        [Browsable(false)]
        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
            }
        }

        [Category(""), Description("Set up the scales for retransmission signals (analog outputs only)"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(10), Browsable(false), DisplayName("Analog Options")]
        public AnalogOutputRanges AnalogOutputRange
        {
            get
            {
                return this._analogOutputRange;
            }
            set
            {
                // Each setter writes the device first and updates the field afterwards, so an
                // exception from Write leaves the displayed value unchanged.
                base.DeviceVM.Proxy.Write<int, AnalogOutputRanges>(this._baseReg + 8, value, 0);
                base.SetProperty<AnalogOutputRanges>(ref this._analogOutputRange, value, null);
            }
        }

        [DisplayName("Output Action"), Browsable(false), Description("(1)Reverse acting control (heating), \r\n(2)Direct acting control (cooling), \r\n(3)Reverse/Direct action control(heating/cooling)"), Category(""), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public OutputActions Action
        {
            get
            {
                return this._action;
            }
            set
            {
                // Shares register +2 with OnOffAction; the value written is the enum's numeric
                // value.
                base.DeviceVM.Proxy.Write<int, ushort>(this._baseReg + 2, (ushort) value, 0);
                base.SetProperty<OutputActions>(ref this._action, value, null);
            }
        }

        [Browsable(false), Category(""), Description("PWM pulse width in seconds"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(8), DisplayName("Cycle Time")]
        public float CycleTime
        {
            get
            {
                return this._cycleTime.ToFloat(this._precision);
            }
            set
            {
                // The value goes through the same ToFloat(_precision) call as the getter before
                // the write, so the device and the field receive the same number.
                value = value.ToFloat(this._precision);
                base.DeviceVM.Proxy.Write<int, float>(this._baseReg + 4, value, 0);
                base.SetProperty<float>(ref this._cycleTime, value, null);
            }
        }

        [Category(""), Description("Deadband value, default = 5"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(7), Browsable(false), DisplayName("Deadband")]
        public float Deadband
        {
            get
            {
                return this._deadband.ToFloat(this._precision);
            }
            set
            {
                value = value.ToFloat(this._precision);
                base.DeviceVM.Proxy.Write<int, float>(this._baseReg + 6, value, 0);
                base.SetProperty<float>(ref this._deadband, value, null);
            }
        }

        [DisplayName("Output Type"), Description("Available output types"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1), ReadOnly(true), Category("")]
        public string Output
        {
            get
            {
                return this._output;
            }
            set
            {
                // Changes only locally; there is no device write, and the attribute makes it
                // read-only in the grid.
                base.SetProperty<string>(ref this._output, value, null);
            }
        }

        [DisplayName("Timeout (min)"), Category("Output Break Detect"), Description("Output break time deviation"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(13), Browsable(false)]
        public float OutputBreakTimeout
        {
            get
            {
                return this._outputBreakTimeout;
            }
            set
            {
                // Stored in tenths on the device, so 2.5 is written as 25.
                base.DeviceVM.Proxy.Write<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 0x17), (float) (value * 10f), 0);
                base.SetProperty<float>(ref this._outputBreakTimeout, value, null);
            }
        }

        [Browsable(false), Description("Activate output to Open Loop Error Event mode."), Category("Output Break Detect"), DisplayName("Enable"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(11), RefreshProperties(RefreshProperties.All)]
        public bool OutputBreakEnable
        {
            get
            {
                return this._outputBreakEnable;
            }
            set
            {
                // Writes 1 or 0. Enabling re-reads deviation and timeout from the device and shows
                // them, while disabling hides both; RefreshProperties.All makes the grid re-query
                // the set.
                base.DeviceVM.Proxy.Write<MB_Output_Registers, ushort>((MB_Output_Registers) (this._baseReg + 20), value ? ((ushort) 1) : ((ushort) 0), 0);
                if (value)
                {
                    this.ReadOutputBreakDetect();
                }
                else
                {
                    PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OutputBreakDeviation", string.Empty, false);
                    PlatinumUIHelper.SetPropertyDisplayName(this._dynamicCustomTypeDescriptor, "OutputBreakTimeout", string.Empty, false);
                }
                base.SetProperty<bool>(ref this._outputBreakEnable, value, null);
            }
        }

        [Description("Output break process deviation"), Browsable(false), Category("Output Break Detect"), DisplayName("Deviation (°)"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(12)]
        public float OutputBreakDeviation
        {
            get
            {
                return this._outputBreakDeviation;
            }
            set
            {
                base.DeviceVM.Proxy.Write<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 0x15), value, 0);
                base.SetProperty<float>(ref this._outputBreakDeviation, value, null);
            }
        }

        /// <summary>
        /// Built from the hardware type in ReadOutputs; GetSelectedIndex, CreateObjectCollection
        /// and every mode lookup use it.
        /// </summary>
        internal ObservableObjects OutputModeCollection { get; private set; }

        [Category(""), Description("Available output modes"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2), DisplayName("Mode"), Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox)), RefreshProperties(RefreshProperties.All)]
        public string OutputMode
        {
            get
            {
                return this._outputMode;
            }
            set
            {
                // The lookup is by the display Name offered by the combo editor from
                // OutputModeCollection.
                ObjectCodeName component = Enumerable.FirstOrDefault<ObjectBase>(Enumerable.Where<ObjectBase>(this.OutputModeCollection, delegate (ObjectBase qq) {
                    return ((ObjectCodeName) qq).Name.Equals(value);
                })) as ObjectCodeName;
                if (Enum.TryParse<OutputModes>(component.Code, out this._selectedOutputMode))
                {
                    // Writes the new mode code to +1, rebuilds the visible properties, re-checks
                    // break detection, and only then stores the name.
                    base.DeviceVM.Proxy.Write<int, ushort>(this._baseReg + 1, (ushort) this._selectedOutputMode, 0);
                    this.UpdateGridProperty(value);
                    this.ReadOutputBreakDetect(this._outputType);
                    base.SetProperty<string>(ref this._outputMode, value, null);
                }
            }
        }

        [DisplayName("Setpoints"), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(6), Description("Either Setpoint can be used of on/off, default is SP1. \r\nSpecifying SP2 allows two outputs to be set for heat/cool"), Browsable(false), Category("")]
        public OnOffOption OnOffOption
        {
            get
            {
                return this._onOffOption;
            }
            set
            {
                // The enum's numeric value is written to +3.
                base.DeviceVM.Proxy.Write<int, ushort>(this._baseReg + 3, (ushort) value, 0);
                base.SetProperty<OnOffOption>(ref this._onOffOption, value, null);
            }
        }

        [Category(""), Description("(1)Reverse (Off when > SP1, on when < SP1), (2)Direct (Off when < SP1, on when > SP1)"), Browsable(false), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5), DisplayName("OnOff Action")]
        public OnOffOutputActions OnOffAction
        {
            get
            {
                return this._onOffAction;
            }
            set
            {
                base.DeviceVM.Proxy.Write<int, ushort>(this._baseReg + 2, (ushort) value, 0);
                base.SetProperty<OnOffOutputActions>(ref this._onOffAction, value, null);
            }
        }

        [Browsable(false)]
        public override string Name { get; set; }

        [Description("Available output modes"), Browsable(false), DisplayName("Output Value"), Category(""), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        public float OutputValue
        {
            get
            {
                return this._outputValue;
            }
            set
            {
                // Has no device read or write; only this setter changes it.
                base.SetProperty<float>(ref this._outputValue, value, null);
            }
        }

        [Browsable(false), Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(9), Category(""), Description("Set up the scales for retransmission signals (analog outputs only)"), DisplayName("Retransmission Scaling")]
        public RetransmissionScale Scaling
        {
            get
            {
                return this._scaling;
            }
            // Assigned by UpdateGridProperty for analog outputs in RETRANS mode.
            set
            {
                base.SetProperty<RetransmissionScale>(ref this._scaling, value, null);
            }
        }

    }
}
