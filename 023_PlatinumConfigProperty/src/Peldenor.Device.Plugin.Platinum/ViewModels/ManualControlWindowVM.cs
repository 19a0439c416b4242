/*
 * Drives a manual control window that switches the device's run mode and sends input or output
 * values to it. Selecting disable, input or output writes 1, 2 or 3 to RUN_MODE, and clearing a
 * selection writes nothing. InputValue reaches the device only while input mode is selected, and
 * OutputValue only while output mode is selected; each value is first passed through ToFloat with
 * the display's decimal point setting. The input range index sets the slider's minimum, maximum
 * and interval.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    public class ManualControlWindowViewModel : ConfigurableViewModel
    {
        private PlatinumDeviceViewModel _pdvm;
        /// <summary>
        /// The initial true is local only; the constructor writes no RUN_MODE.
        /// </summary>
        private bool _disableSelected = true;

        public ObservableObjects InputRanges
        {
            get
            {
                // Builds a new collection on every read, so each access returns a different
                // instance.
                return PlatinumUIHelper.CreateManualInputRange();
            }
        }

        private int _selectedInputRangeIndex;
        private int _inputMax = 10;
        private int _inputInterval = 1;

        public int SelectedInputRangeIndex
        {
            get
            {
                return _selectedInputRangeIndex;
            }
            set
            {
                // Index 0 gives -100 to 100 in steps of 20, index 1 gives 0 to 1000 in steps of
                // 100, and index 2 gives -1000 to 1000 in steps of 200. Any other index is stored
                // without changing the slider. SetSlider takes interval, max and min in that
                // order.
                switch (value)
                {
                    case 0: SetSlider(20, 100, -100); break;
                    case 1: SetSlider(100, 1000, 0); break;
                    case 2: SetSlider(200, 1000, -1000); break;
                }

                SetProperty(ref _selectedInputRangeIndex, value);
            }
        }

        private bool _outputSelected;
        public bool OutputSelected
        {
            get
            {
                return _outputSelected;
            }
            set
            {
                if (value == true)
                {
                    DeviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, 3);
                }
                SetProperty(ref _outputSelected, value);
            }
        }

        private bool _inputSelected;
        public bool InputSelected
        {
            get
            {
                return _inputSelected;
            }
            set
            {
                if (value == true)
                {
                    DeviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, 2);
                }
                SetProperty(ref _inputSelected, value);
            }
        }

        public bool DisableSelected
        {
            get
            {
                return _disableSelected;
            }
            set
            {
                if (value == true)
                {
                    DeviceVM.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, 1);
                }
                SetProperty(ref _disableSelected, value);
            }
        }

        public int InputMin
        {
            get
            {
                return _inputMin;
            }
            set
            {
                SetProperty(ref _inputMin, value);
            }
        }

        public int InputMax
        {
            get { return _inputMax; }
            set
            {
                SetProperty(ref _inputMax, value);
            }
        }

        public int InputInterval
        {
            get
            {
                return _inputInterval;
            }
            set
            {
                SetProperty(ref _inputInterval, value);
            }
        }

        private int _inputMin;
        private float _inputValue;
        public float InputValue
        {
            get { return _inputValue; }
            set
            {
                // While input mode is off, the assignment is dropped: nothing is written and
                // _inputValue keeps its old value. The stored value is the converted f, not the
                // raw value.
                if (InputSelected)
                {
                    var f = value.ToFloat(_pdvm.DisplayVM.DecimalPoint);
                    DeviceVM.Proxy.Write<PlatinumRegisters, float>(PlatinumRegisters.CURRENT_INPUT_VALUE, f);
                    SetProperty(ref _inputValue, f);
                }
            }
        }

        private float _outputValue;
        public float OutputValue
        {
            get
            {
                return _outputValue;
            }
            set
            {
                // Same rule as InputValue, gated on output mode and written to PID_OUTPUT.
                if (OutputSelected) 
                {
                    var f = value.ToFloat(_pdvm.DisplayVM.DecimalPoint);
                    DeviceVM.Proxy.Write<PlatinumRegisters, float>(PlatinumRegisters.PID_OUTPUT, f);
                    SetProperty(ref _outputValue, f);
                }
            }
        }

        public ManualControlWindowViewModel(DeviceViewModel dvm) : base(dvm)
        {
            // dvm must be a PlatinumDeviceViewModel; otherwise _pdvm is null and the value setters
            // throw once their mode is selected.
            _pdvm = dvm as PlatinumDeviceViewModel;
            // Set through the property, so the slider starts at range 0 (-100 to 100, step 20),
            // replacing the field defaults of 10 and 1.
            SelectedInputRangeIndex = 0;
        }

        private void SetSlider(int interval, int max, int min)
        {
            InputInterval = interval;
            InputMax = max;
            InputMin = min;
        }

    }
}
