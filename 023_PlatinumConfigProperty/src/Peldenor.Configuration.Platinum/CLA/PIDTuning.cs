/*
 * Holds the gain, rate and auto-tune settings of one PID channel for the property grid and drives
 * two grid buttons, Auto Tune and Clear Integral, through DoAction. Values are read once at
 * construction from registers offset from the channel's base, and each setter writes back
 * immediately. Pressing Auto Tune writes the start command and begins a polling timer that watches
 * the auto-tune status. When that status reports completion or a known error, the timer stops and
 * the button caption is restored through the callback saved by DoAction. Channel selection treats
 * base register 672 as the first PID and any other base as the second.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PIDTuning : PropertyViewModelBase, IPropertyGridButtonViewModel
    {
        /// <summary>
        /// Copy of the base register kept alongside the inherited one; it decides PID 1 versus PID
        /// 2 in the timer and in DoAction.
        /// </summary>
        int _baseReg;

        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        /// <summary>
        /// Caption-setting callback from the last Auto Tune press. The timer callback invokes it,
        /// so DoAction stores it before StartTimer runs.
        /// </summary>
        Action<object, string> DoActionCallback;

        public PIDTuning(DeviceViewModel dvm, int baseRegister, int precision) : base(dvm, baseRegister, precision)
        {
            _baseReg = baseRegister;
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            ReadPIDTuning(baseRegister);
        }

        /// <summary>
        /// Gains and max rate are floats at base+4, +6, +8 and +14. The timeout at base+2 is an
        /// integer in milliseconds, divided by 1000 with integer division, so 45500 reads as 45
        /// seconds.
        /// </summary>
        private void ReadPIDTuning(int baseRegister)
        {
            float value = 0;
            _dvm.Proxy.Read(baseRegister + 4, out value); _pgain = value;
            _dvm.Proxy.Read(baseRegister + 6, out value); _igain = value;
            _dvm.Proxy.Read(baseRegister + 8, out value); _dgain = value;
            _dvm.Proxy.Read(baseRegister + 14, out value); _maxRate = value;
            int i = 0;
            _dvm.Proxy.Read(baseRegister + 2, out i); _autoTuneTimeout = i / 1000;
        }

        #region props

        private float _pgain;
        [PropertyOrder(0)]
        [DisplayName("Proportional Gain")]
        [Description("Proportional Gain causes the output power to be set in proportion to\r\nthe error between Control Setpoint and process value")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float ProportionalGain
        {
            get => _pgain.ToFloat(Precision);
            set
            {
                value = value.ToFloat(Precision);
                // Unlike Bounds, the register is written before the field is updated and notified.
                _dvm.Proxy.Write(_baseRegister + 4, value);
                SetProperty(ref _pgain, value);
            }
        }

        private float _igain;
        [PropertyOrder(1)]
        [DisplayName("Integral Gain")]
        [Description("Integral Gain adjusts the output power based on the cumulative error")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float IntegralGain
        {
            get => _igain.ToFloat(Precision);
            set
            {
                value = value.ToFloat(Precision);
                _dvm.Proxy.Write(_baseRegister + 6, value);
                SetProperty(ref _igain, value);
            }
        }

        private float _dgain;
        [PropertyOrder(2)]
        [DisplayName("Derivative Gain")]
        [Description("Derivative Gain adjusts the output power based on the rate the process moves")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float DerivativeGain
        {
            get => _dgain.ToFloat(Precision);
            set
            {
                value = value.ToFloat(Precision);
                _dvm.Proxy.Write(_baseRegister + 8, value);
                SetProperty(ref _dgain, value);
            }
        }

        private float _maxRate;
        [PropertyOrder(3)]
        [DisplayName("Max Rate (min)")]
        [Description("Max Rate")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float MaxRate
        {
            get => _maxRate.ToFloat(Precision);
            set
            {
                value = value.ToFloat(Precision);
                _dvm.Proxy.Write(_baseRegister + 14, value.ToFloat(Precision));
                SetProperty(ref _maxRate, value);
            }
        }

        Timer _timer;

        /// <summary>
        /// The System.Threading.Timer fires first after 1000 ms and then every 3000 ms on a
        /// thread-pool thread, reading the auto-tune status each time.
        /// </summary>
        private void StartTimer()
        {
            string pid = this._baseReg == 672 ? "PID 1" : "PID 2";
            this._timer = new Timer(
        new TimerCallback(o =>
        {
            ushort errorCode = 0;
            _dvm.Proxy.Read<EnumControlFunctions, ushort>(EnumControlFunctions.PID_AUTOTUNE_DONE, out errorCode, 2);
            // Status 0 means done and resets the view, while 22, 23 and 29 end polling with a
            // message. Any other value keeps polling until Stop Tuning is pressed.
            switch (errorCode)
            {
                case 0:
                    StopTimer();
                    DoActionCallback.Invoke(null, "Auto Tune");
                    // The device reinitialization and view switch are posted to the WPF dispatcher
                    // because this callback does not run on the UI thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        _dvm.Init();
                        _dvm.SwitchViewModel("PID");
                    }));
                    break;
                case 22:
                    StopTimer();
                    MessageBox.Show($"{pid} Autotune Error:\r\nCan’t auto tune because input signal is on wrong side of setpoint.  Please change setpoint and try again.", "Stop", MessageBoxButton.OK);
                    DoActionCallback.Invoke(null, "Auto Tune");
                    break;
                case 23:
                    StopTimer();
                    MessageBox.Show($"{pid} Autotune Error:\r\nSignal too unstable to perform autotune", "Stop", MessageBoxButton.OK);
                    DoActionCallback.Invoke(null, "Auto Tune");
                    break;
                case 29:
                    StopTimer();
                    MessageBox.Show($"{pid} Autotune measurement error.", "Stop", MessageBoxButton.OK);
                    DoActionCallback.Invoke(null, "Auto Tune");
                    break;
            }
        }),
        null,
        1000,
        3000);
        }

        /// <summary>
        /// Disposes the timer to stop polling; the null check makes it do nothing when no tuning
        /// run was started.
        /// </summary>
        private void StopTimer()
        {
            _timer?.Dispose();
        }

        private int _autoTuneTimeout;
        /// <summary>
        /// Maximum amount of time for Autotuning in secs
        /// </summary>
        [PropertyOrder(4)]
        [DisplayName("Auto Tune Timeout (sec)")]
        [Description("Sets a maximum amount of time for Autotuning ")]
        public int AutoTuneTimeout
        {
            get => _autoTuneTimeout;
            set
            {
                // Seconds are written as milliseconds, so 45 becomes 45000, matching the divide in
                // ReadPIDTuning.
                _dvm.Proxy.Write((Int32)(_baseRegister + 2), (Int32)(value * 1000));
                SetProperty(ref _autoTuneTimeout, value);
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return " ";
        }

        /// <summary>
        /// Backing text for a grid button row. The value is never sent to the device; presses
        /// arrive through DoAction with this property's name.
        /// </summary>
        private string _autoTuneButton;
        [PropertyOrder(5)]
        [DisplayName("Auto Tune")]
        [Description("Start/Stop PID autotune")]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public string AutoTunebutton
        {
            get => _autoTuneButton;
            set => SetProperty(ref _autoTuneButton, value);
        }

        private string _clearIntegralButton;
        [PropertyOrder(6)]
        [DisplayName("Clear Integral")]
        [Description("Clear Integral")]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public string ClearIntegralButton
        {
            get => _clearIntegralButton;
            set => SetProperty(ref _clearIntegralButton, value);
        }

        /// <summary>
        /// Returns true only when the RUN_MODE register reads 12.
        /// </summary>
        public bool GetPIDRunningAutotune()
        {
            ushort registerValue = 0;
            this._dvm.Proxy.Read(PlatinumRegisters.RUN_MODE, out registerValue);
            if (registerValue == 12) return true;
            return false;

        }

        /// <summary>
        /// Event handler for button press
        /// </summary>
        public void DoAction(string propertyName, string content, Action<object, string> callback)
        {
            // content is the button's current caption. The channel is first written to
            // AUTOTUNE_SELECT (0 for base 672, 1 otherwise) before either command. Auto Tune then
            // starts a run and flips the caption to Stop Tuning; Stop Tuning aborts and flips it
            // back.
            if (propertyName.Equals(nameof(AutoTunebutton)))
            {
                DoActionCallback = callback;
                if (this._baseReg == 672)
                {
                    this._dvm.Proxy.Write(PlatinumRegisters.AUTOTUNE_SELECT, (ushort)0);
                }
                else
                {
                    this._dvm.Proxy.Write(PlatinumRegisters.AUTOTUNE_SELECT, (ushort)1);
                }

                // Any other caption leaves only the channel selection written.
                switch (content)
                {
                    case "Stop Tuning":
                        this._dvm.Proxy.Write(PlatinumRegisters.PID_AUTOTUNE_START, (ushort)2);
                        callback.Invoke(null, "Auto Tune");
                        StopTimer();
                        break;
                    case "Auto Tune":
                        this._dvm.Proxy.Write(PlatinumRegisters.PID_AUTOTUNE_START, (ushort)1);
                        callback.Invoke(null, "Stop Tuning");
                        StartTimer();
                        break;
                }
            }
            else if (propertyName.Equals(nameof(ClearIntegralButton)))
            {
                // Clear Integral toggles the register at base+26, turning 1 into 0 and 0 into 1;
                // any other value is written back unchanged.
                ushort value = 0;
                this._dvm.Proxy.Read(((MB_PID_Registers)(this._baseReg + 26)), out value, 2);
                if (value == 1)
                {
                    value = 0;
                }
                else if (value == 0)
                {
                    value = 1;
                }
                this._dvm.Proxy.Write(((MB_PID_Registers)(this._baseReg + 26)), value);
            }
        }
        #endregion
    }
}
