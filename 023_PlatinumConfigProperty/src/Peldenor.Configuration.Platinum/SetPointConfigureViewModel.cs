/*
 * Backs the setpoints tab with two SetpointBase blocks. The blocks use different base registers
 * and mode lists, and only setpoint one also gets an auxiliary input. Each block reads its mode
 * and value when it is built and again through RefreshSetpoints. The mode is kept as a display
 * name and mapped to and from the device code through the block's ObjectCodeName list. The same
 * list feeds the combo box editor, while the precision feeds the numeric up/down editor.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Tab "Setpoints": setpoint 1 (block 736) and setpoint 2 (block 744); setpoint 1 may follow the auxiliary input.
    /// </summary>
    public class SetPointConfigureViewModel : ConfigurableViewModel
    {
        public SetpointBase SetpointOne { get; set; }

        public SetpointBase SetpointTwo { get; set; }

        public SetPointConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            Precision = precision;
            SetpointOne = new SetpointBase(dvm, (int)PlatinumRegisters.SETPOINT_1_CFG, precision, PlatinumUIHelper.CreateSetpointOneMode())
            {
                AuxiliaryInputs = new AuxiliaryInput(dvm, precision)
            };
            SetpointTwo = new SetpointBase(dvm, (int)PlatinumRegisters.SETPOINT_2_CFG, precision, PlatinumUIHelper.CreateSetpointTwoMode());
        }

        /// <summary>
        /// Reads both setpoints again (after the status panel wrote one).
        /// </summary>
        public void RefreshSetpoints()
        {
            SetpointOne.Read();
            SetpointTwo.Read();
        }
    }

    /// <summary>
    /// One setpoint block: mode at base+0, value (float) at base+2.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SetpointBase : ViewModel, IComboxCollectionViewModel, INumericUpdownViewModel
    {
        private readonly DeviceViewModel _dvm;
        private readonly int _baseRegister;
        private readonly int _precision;
        private readonly ObservableObjects _modes;
        private string _setpointMode;
        private float _value;

        public SetpointBase(DeviceViewModel dvm, int baseRegister, int precision, ObservableObjects modes)
        {
            _dvm = dvm;
            _baseRegister = baseRegister;
            _precision = precision;
            _modes = modes;
            Read();
        }

        [PropertyOrder(0)]
        [DisplayName("Setpoint Mode")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string SetpointMode
        {
            get { return _setpointMode; }
            set
            {
                // Maps the shown name to its code and then to the enum. When no entry matches or
                // the code does not parse, nothing is written to the device, but the shown name
                // still changes below.
                var code = _modes.OfType<ObjectCodeName>().Where(qq => qq.Name.Equals(value)).Select(ss => ss.Code).FirstOrDefault();
                if (Enum.TryParse(code, out Setpoint_Modes mode))
                    _dvm.Proxy.Write(_baseRegister, (ushort)mode);
                SetProperty(ref _setpointMode, value);
            }
        }

        [PropertyOrder(1)]
        [DisplayName("Setpoint")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Value
        {
            get { return _value; }
            set
            {
                // Rounds to the precision before the float write at base + 2, so the register and
                // the field agree.
                value = value.ToFloat(_precision);
                _dvm.Proxy.Write(_baseRegister + 2, value);
                SetProperty(ref _value, value);
            }
        }

        [PropertyOrder(2)]
        [DisplayName("Auxiliary Input")]
        [Description("The remote setpoint source")]
        public AuxiliaryInput AuxiliaryInputs { get; set; }

        [Browsable(false)]
        public bool IsEnabled { get; set; } = true;

        internal void Read()
        {
            ushort mode;
            _dvm.Proxy.Read(_baseRegister, out mode);
            // Device number to enum name to list entry. A number with no matching entry falls back
            // to the first entry in the mode list, which therefore must not be empty.
            var name = Enum.GetName(typeof(Setpoint_Modes), mode);
            _setpointMode = _modes.OfType<ObjectCodeName>().Where(qq => qq.Code.Equals(name)).Select(ss => ss.Name).FirstOrDefault()
                            ?? ((ObjectCodeName)_modes[0]).Name;
            float value;
            _dvm.Proxy.Read(_baseRegister + 2, out value);
            // Fields are assigned directly, so reading never writes back to the device the way the
            // property setters do.
            _value = value.ToFloat(_precision);
            Refresh();
        }

        public int GetPrecision()
        {
            return _precision;
        }

        public int GetSelectedIndex(string propName, string propValue)
        {
            // Gives the position in the mode list of the entry named propValue, only for
            // SetpointMode; any other property gets -1.
            return propName.Equals(nameof(SetpointMode)) ? _modes.FindObject(_modes.OfType<ObjectCodeName>().FirstOrDefault(qq => qq.Name.Equals(propValue))) : -1;
        }

        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            // Only SetpointMode has a choice list; any other property gets null.
            return propName.Equals(nameof(SetpointMode)) ? _modes : null;
        }

        public override string ToString()
        {
            return _setpointMode + " (" + _value + ")";
        }
    }
}
