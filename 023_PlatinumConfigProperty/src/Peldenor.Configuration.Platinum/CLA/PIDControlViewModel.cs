/*
 * Represents one PID control channel as a property-grid object. It reads the channel's control
 * action and adaptive-tuning flag from the device at construction, builds the nested Bounds and
 * Tuning objects on the same base register, and writes each edit straight back. Changing the
 * control action also toggles the Relative Cool Gain row in Bounds, so that row is visible only in
 * Reverse/Direct mode. The collapsed row text reports the last PID output read through
 * SetPIDOutput.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Control PID model 
    /// </summary>
    [DisplayName("PID")]
    [DefaultProperty("ControlAction")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "PID_")]
    public class PIDControlViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// PID Base
        /// </summary>
        int _baseRegister;

        /// <summary>
        /// PID control
        /// </summary>
        public PIDControlViewModel(DeviceViewModel dvm, int baseReg, int precision, string modelName) : base(dvm)
        {
            Name = modelName;
            _baseRegister = baseReg;
            //splice our resource string data into the dynamic type descriptor -pull our string from our resource bundle
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            // Register base+1 holds the action as a number and is mapped through its enum name. A
            // number with no matching DeviceControlAction member makes GetName return null,
            // TryParse fail, and _controlAction keep its default value instead of throwing.
            ushort action = 0 ;
            base.DeviceVM.Proxy.Read(_baseRegister + 1, out action);
            DeviceControlAction da;
            if (Enum.TryParse(Enum.GetName(typeof(DeviceControlAction), action), out da))
            {
                _controlAction = da;
            }
            // Register base holds the adaptive flag; only 1 counts as enabled, so 0 or any other
            // value reads as false.
            base.DeviceVM.Proxy.Read(_baseRegister, out action);
            _adaptiveControlEnable = action == 1 ? true : false;
            this.Bounds = new PIDBounds(dvm, baseReg, precision);
            this.Tuning = new PIDTuning(dvm, baseReg, precision);
            // Must run after Bounds is assigned, since SetPIDBounds dereferences it to set the
            // initial visibility of Relative Cool Gain.
            SetPIDBounds();
        }
        #region View model properties

        /// <summary>
        /// DynamicCustomTypeDescriptor
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        [Browsable(false)]
        public override bool IsEnabled { get; set; } = true;

        [Browsable(false)]
        public override string Name { get; set; } = string.Empty;

        private DeviceControlAction _controlAction;
        /// <summary>
        /// Control actions enumeration
        /// </summary>
        [PropertyOrder(0)]
        [DisplayName("Control Actions")]
        [Description("Reverse, Direct, Reverse/Direct actions")]
        [RefreshProperties(RefreshProperties.All)]
        public DeviceControlAction ControlAction
        {
            get => _controlAction;
            set
            {
                // Writes the new action to base+1, then re-applies the Bounds row visibility for
                // it.
                SetProperty(ref _controlAction, value);
                base.DeviceVM.Proxy.Write((Int32)(_baseRegister + 1), (UInt16)value);
                SetPIDBounds();
            }
        }

        private bool _adaptiveControlEnable;
        /// <summary>
        /// Adaptive Tuning
        /// </summary>
        [PropertyOrder(1)]
        [DisplayName("Adaptive Control Enable")]
        [Description("Enable/disable fuzzy logic adaptive tuning")]
        public bool AdaptiveControlEnable 
        {
            get => _adaptiveControlEnable;
            set
            {
                SetProperty(ref _adaptiveControlEnable, value);
                // Stored as 1 or 0 in the base register, matching how the constructor reads it.
                base.DeviceVM.Proxy.Write((Int32)_baseRegister, value ? (UInt16)1 : (UInt16)0);
            }
        }

        /// <summary>
        /// Thresholds
        /// </summary>
        private PIDBounds _bounds;

        /// <summary>
        /// Thresholds
        /// </summary>
        [PropertyOrder(2)]
        [DisplayName("Bounds")]
        [Description("PID settings")]
        public PIDBounds Bounds
        {
            get => _bounds;
            set => SetProperty(ref _bounds, value);
        }

        private PIDTuning _tuning;
         /// <summary>
         /// Proportional,Integral,derivative
         /// </summary>
        [PropertyOrder(3)]
        [DisplayName("Tuning")]
        [Description("PID settings")]
        public PIDTuning Tuning
        {
            get => _tuning;
            set => SetProperty(ref _tuning, value);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Until SetPIDOutput has run, the row shows only blanks. Afterwards it shows, for
            // example, "PID output (42.5%)" followed by padding spaces.
            if (string.IsNullOrEmpty(_pidOutput))
            {
                return "                                                        ";
            }
            else
            {
                return $"PID output ({_pidOutput})                                                ";
            }
        }

        string _pidOutput = string.Empty;

        /// <summary>
        /// Reads a float from the given output register and caches it as text, so 42.5 becomes
        /// "42.5%". No change notification is raised here, so only later ToString calls pick it up.
        /// </summary>
        public void SetPIDOutput(int outputRegister)
        {
            float value = 0;
            base.DeviceVM.Proxy.Read(outputRegister, out value);
            _pidOutput = string.Format("{0}%", value.ToFloat(this.Precision));
        }

        /// <summary>
        /// Relative Cool Gain is browsable only for RevDirect; every other action hides it.
        /// </summary>
        private void SetPIDBounds()
        {
            if(_controlAction == DeviceControlAction.RevDirect)
            {
                this.Bounds.SetPropertyBroserable();
            }
            else
            {
                this.Bounds.SetPropertyBroserable(false);
            }
        }
        #endregion
    }
}
