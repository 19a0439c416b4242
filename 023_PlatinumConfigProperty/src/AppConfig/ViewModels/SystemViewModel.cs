/*
 * Mirrors the device run mode as a bindable State. Setting it writes RUN_MODE before storing the
 * value locally. Refresh reads the register back without writing. Nothing is read at construction,
 * so State holds the enum default until Refresh is called.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// System ViewModel
    /// </summary>
    public class SystemViewModel : ViewModel 
    {
        /// <summary>
        /// device viewmodel
        /// </summary>
        private DeviceViewModel _deviceVM;

        public SystemViewModel(DeviceViewModel vm)
        {
            _deviceVM = vm;
        }

        private Run_Modes _state;

        /// <summary>
        /// state
        /// </summary>
        public Run_Modes State
        {
            get { return _state; }
            set
            {
                // The device write comes first and its result is not checked, so State changes
                // even if the write fails.
                _deviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, (ushort)value);
                SetProperty(ref _state, value);
            }
        }

        /// <summary>
        /// refresh
        /// </summary>
        public override void Refresh()
        {
            ushort v;
            _deviceVM.Proxy.Read<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, out v);
            // The value is set via SetProperty on the field, not through State, so the value read
            // from the device is not written back.
            SetProperty(ref _state, (Run_Modes)v);
        }
    }
}
