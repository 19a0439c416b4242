/*
 * Exposes the output clamping and offset settings of one PID channel as an expandable
 * property-grid object whose values live in device registers at fixed offsets from the channel's
 * base register. The constructor reads all five floats once to seed the fields. Each setter then
 * passes the value through ToFloat at the configured Precision, stores it with change notification
 * and writes it straight back to its register. The Relative Cool Gain row starts hidden and is
 * shown or hidden by the owning PID view model through the dynamic type descriptor installed at
 * construction.
 */
using Peldenor.UISupport;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// ExpandableObjectConverter lets the grid show this object as a collapsible row with its
    /// properties nested under it; the collapsed row's text comes from ToString.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "PIDBounds_")]
    public class PIDBounds : PropertyViewModelBase
    {
        /// <summary>
        /// Descriptor returned by ProviderInstaller for this instance; SetPropertyBroserable needs
        /// it to change a property's browsable state at run time.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        public PIDBounds(DeviceViewModel dvm, int baseRegister, int precision) : base(dvm, baseRegister, precision)
        {
            //splice our resource string data into the dynamic type descriptor - pull our string from our resource bundle
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            // One scratch variable is reused for every read. The offsets are base+10 minimum, +12
            // maximum, +22 control offset, +20 deadband and +24 relative cool gain, and the
            // setters write to the same offsets. For the channel with base 672, minimum sits at
            // 682.
            float value = 0;
            _dvm.Proxy.Read(baseRegister + 10, out value);
            _minimum = value;
            _dvm.Proxy.Read(baseRegister + 12, out value);
            _maximum = value;
            _dvm.Proxy.Read(baseRegister + 22, out value);
            _controlOffset = value;
            _dvm.Proxy.Read(baseRegister + 20, out value);
            _deadband = value;
            _dvm.Proxy.Read(baseRegister + 24, out value);
            _relativeCoolGain = value;
        }

        #region props

        private float _minimum;
        [PropertyOrder(2)]
        [DisplayName("Minimum Low (%)")]
        [Description("Low Output Clamping Limit (%Lo). \r\nThis parameter sets the lower limit of %Power applied to an analog output, \r\nnor %On time for PWM (pulse width modulated) control used with the other output types. \r\n(The default setting is -100.0%.) ")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Minimum
        {
            get => _minimum.ToFloat(this.Precision);
            set
            {
                // The same converted value goes into the field and to the device, so the grid and
                // the register agree, and the getter converts again on read. The register write is
                // unconditional, so it happens after notification even when the value is
                // unchanged.
                value = value.ToFloat(this.Precision);
                SetProperty(ref _minimum, value);
                _dvm.Proxy.Write(_baseRegister + 10, value);
            }
        }

        private float _maximum;
        [PropertyOrder(3)]
        [DisplayName("Maximum High (%)")]
        [Description("High Output Clamping Limit (%HI). This parameter sets the upper limit for %power to analog outputs \r\nor %On time for PWM control with the other output types. \r\n(The default setting is 100.0%.)")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Maximum
        {
            get => _maximum.ToFloat(this.Precision);

            set
            {
                value = value.ToFloat(this.Precision);
                SetProperty(ref _maximum, value);
                _dvm.Proxy.Write(_baseRegister + 12, value);
            }
        }

        private float _controlOffset;
        [PropertyOrder(4)]
        [DisplayName("Control Offset (%)")]
        [Description("Manual adjustment to the PID output power. \r\nThe parameter is effective when the PID output power is non-zero. \r\nControl Offset is useful when the output power needs to start from a value other than zero\r\n(i.e: PWM delivery to a motor fan) %On = %PID + Offset ")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float ControlOffset
        {
            get => _controlOffset.ToFloat(this.Precision);
            set
            {
                value = value.ToFloat(this.Precision);
                SetProperty(ref _controlOffset, value);
                _dvm.Proxy.Write(_baseRegister + 22, value);
            }
        }

        private float _deadband;
        [PropertyOrder(5)]
        [DisplayName("Deadband")]
        [Description("A band on both sides of control setpoint in which the same output power is maintained. \r\nOverlap band parameter creates a band on both sides of control setpoint \r\nin which both reverse and direct outputs that are controlled by the same PID channel are activated.")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Deadband
        {
            get => _deadband.ToFloat(this.Precision);
            set
            {
                value = value.ToFloat(this.Precision);
                SetProperty(ref _deadband, value);
                _dvm.Proxy.Write(_baseRegister + 20, value);
            }
        }

        private float _relativeCoolGain;
        [PropertyOrder(6)]
        [DisplayName("Relative Cool Gain")]
        [Description("Restore heat/cool balance when heater and cooler of different power ratings are used.\r\nThe cooling output will be adjusted by this multiplier. \r\nValid only for Reverse/Direct control mode")]
        [Browsable(false)]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float RelativeCoolGain
        {
            get => _relativeCoolGain.ToFloat(this.Precision);
            set
            {
                value = value.ToFloat(this.Precision);
                SetProperty(ref _relativeCoolGain, value);
                _dvm.Proxy.Write(_baseRegister + 24, value);
            }
        }

        /// <summary>
        /// Shows the Relative Cool Gain row when browsable is true (the default) and hides it
        /// otherwise. In the owning view model this follows a ControlAction change, whose
        /// RefreshProperties.All attribute asks the grid to re-query its properties.
        /// </summary>
        public void SetPropertyBroserable(bool browsable = true)
        {
            PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, nameof(RelativeCoolGain), string.Empty, browsable);
        }
        #endregion

        /// <summary>
        /// A single space keeps the collapsed Bounds row from showing the type name as its value
        /// text.
        /// </summary>
        public override string ToString()
        {
            return " ";
        }
    }
}
