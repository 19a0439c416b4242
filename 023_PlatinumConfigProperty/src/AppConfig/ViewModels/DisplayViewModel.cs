/*
 * Exposes the device's display settings as bindable indices backed by consecutive registers
 * 584-588: decimal point, units, color, brightness and time format. Each setter writes its
 * register through the device view model's proxy, then updates the local field. Refresh reloads
 * all five registers. Only the decimal point is read at construction, so the others read 0 until
 * Refresh runs.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Device Display Viewmodel
    /// </summary>
    public class DisplayViewModel : ViewModel
    {
        /// <summary>
        /// device viewmodel
        /// </summary>
        private DeviceViewModel _deviceVM;
        private ushort _decimalPoint;
        private ushort _units;
        private ushort _colorIdx;

        public DisplayViewModel(DeviceViewModel vm)
        {
            _deviceVM = vm;

            // Only register 584 is loaded here, enough for DecimalPoint and DecimalPointIdx before
            // the first Refresh.
            _deviceVM.Proxy.Read<int, ushort>(584, out _decimalPoint);
        }

        /// <summary>
        /// brightness
        /// </summary>
        private ushort _brightness;

        /// <summary>
        /// DecimalPoint
        /// </summary>
        public ushort DecimalPoint
        {
            get
            {
                // Turns the stored index into a digit count: 0→3, 1→2, 2→1, 3→0. Any index above 3
                // falls back to 2.
                if (_decimalPoint > 3)
                    return 2;

                return (ushort)(3 - _decimalPoint);
            }
        }

        /// <summary>
        /// DecimalPointIdx
        /// </summary>
        public ushort DecimalPointIdx
        {
            get { return _decimalPoint; }
            set
            {
                // The device write happens first, and its result is ignored. The local value
                // changes even if the write did not succeed.
                _deviceVM.Proxy.Write<int, ushort>(584, value);
                SetProperty(ref _decimalPoint, value);
            }
        }

        /// <summary>
        /// UnitsIdx
        /// </summary>
        public ushort UnitsIdx
        {
            get { return _units; }
            set
            {
                _deviceVM.Proxy.Write<int, ushort>(585, value);
                SetProperty(ref _units, value);
            }
        }

        /// <summary>
        /// ColorIdx
        /// </summary>
        public ushort ColorIdx
        {
            get { return _colorIdx; }
            set
            {
                _deviceVM.Proxy.Write<int, ushort>(586, value);
                SetProperty(ref _colorIdx, value);
            }
        }

        /// <summary>
        /// BrightnessIdx
        /// </summary>
        public ushort BrightnessIdx
        {
            get { return _brightness; }
            set
            {
                _deviceVM.Proxy.Write<int, ushort>(587, value);
                SetProperty(ref _brightness, value);
            }
        }

        /// <summary>
        /// TimeFormat
        /// </summary>
        private ushort _timeFormat;

        public ushort TimeFormat
        {
            get { return _timeFormat; }
            set
            {
                _deviceVM.Proxy.Write<int, ushort>(588, value);
                SetProperty(ref _timeFormat, value);
            }
        }

        /// <summary>
        /// refresh
        /// </summary>
        public override void Refresh()
        {
            // Reads go straight into the backing fields instead of the setters, so a refresh never
            // writes the values back to the device.
            _deviceVM.Proxy.Read<int, ushort>(584, out _decimalPoint);
            _deviceVM.Proxy.Read<int, ushort>(585, out _units);
            _deviceVM.Proxy.Read<int, ushort>(586, out _colorIdx);
            _deviceVM.Proxy.Read<int, ushort>(587, out _brightness);
            _deviceVM.Proxy.Read<int, ushort>(588, out _timeFormat);
        }
    }
}
