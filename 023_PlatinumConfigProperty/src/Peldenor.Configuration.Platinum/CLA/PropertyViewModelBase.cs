/*
 * Stores the device view model, the channel's base register and the display precision shared by
 * the PID bounds and tuning objects, and exposes the precision through GetPrecision for
 * INumericUpdownViewModel.
 */
using Peldenor.UISupport;
using System.ComponentModel;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Base for expandable property grid models bound to a device register block
    /// </summary>
    public class PropertyViewModelBase : ViewModel, INumericUpdownViewModel
    {
        protected int _baseRegister;

        protected DeviceViewModel _dvm;

        /// <summary>
        /// Starts at 1 but is always replaced by the constructor argument.
        /// </summary>
        internal int Precision { get; set; } = 1;

        [Browsable(false)]
        public bool IsEnabled { get; set; } = true;

        public PropertyViewModelBase(DeviceViewModel dvm, int baseRegister, int precision)
        {
            _dvm = dvm;
            _baseRegister = baseRegister;
            Precision = precision;
        }

        public int GetPrecision()
        {
            return Precision;
        }

        public override string ToString()
        {
            return "";
        }
    }
}
