/*
 * Property grid row that pairs an input value with a reading, each tied to its own device register
 * through the DeviceViewModel Proxy. Setters normalize with ToFloat at Precision, notify through
 * SetProperty, then write to the device, so grid edits reach hardware at once. DoAction backs the
 * Capture Input button by copying the live input into Input.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace Peldenor.Configuration.Platinum
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DataPoint : ViewModel, INumericUpdownViewModel, IPropertyGridButtonViewModel
    {
        DeviceViewModel _dvm;
        /// <summary>
        /// Register numbers used for every read and write of the two values; only the constructors
        /// set them.
        /// </summary>
        internal int InputRegister;
        internal int ReadingRegister;
        float _input, _reading;
        
        internal int Index { get; set; }
        /// <summary>
        /// Decimal places used for display and rounding; stays 1 unless the second constructor
        /// supplies another.
        /// </summary>
        internal int Precision { get; set; } = 1;

        [PropertyOrder(0), DisplayName("Input"), Description("Input data point")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Input
        {
            get { return _input.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _input, value);
                // This write runs on every set, whatever SetProperty returns.
                _dvm.Proxy.Write(InputRegister, value);
            }
        }

        [PropertyOrder(1), DisplayName("Reading"), Description("Reading data point")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Reading
        {
            get { return _reading.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _reading, value);
                _dvm.Proxy.Write(ReadingRegister, value);
            }
        }

        string _captureInput;
        [PropertyOrder(2), DisplayName("Capture Input"), Description("Capture current input value")]
        [Editor(typeof(PropertyGridButton), typeof(PropertyGridButton))]
        public string CaptureInput
        {
            get { return _captureInput; }
            set { SetProperty(ref _captureInput, value); }
        }
        
        [System.ComponentModel.Browsable(false)]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Uses the supplied values as they are and leaves Precision at 1; nothing is read from or
        /// written to the device here.
        /// </summary>
        public DataPoint(DeviceViewModel dvm, int inputReg, int readReg, float input, float reading)
        {
            _dvm = dvm;
            InputRegister = inputReg;
            ReadingRegister = readReg;
            _input = input;
            _reading = reading;
        }

        public DataPoint(DeviceViewModel dvm, int precision, int inputReg, int readReg)
        {
            _dvm = dvm;
            Precision = precision;
            InputRegister = inputReg;
            ReadingRegister = readReg;

            float result;
            // Fields are set directly, so reading from the device sends no write back.
            _dvm.Proxy.Read(InputRegister, out result);
            _input = result;
            _dvm.Proxy.Read(ReadingRegister, out result);
            _reading = result;
        }

        public int GetPrecision()
        {
            return Precision;
        }

        public void DoAction(string propertyName, string content, Action<object, string> callback)
        {
            float curInput = 0;
            _dvm.Proxy.Read(PlatinumRegisters.CURRENT_INPUT_VALUE, out curInput);
            // Rounds to Precision decimals before assigning, so 23.46 with Precision 1 becomes
            // 23.5. The Input setter then writes that value to InputRegister.
            Input = (float)System.Math.Round(curInput, Precision);
        }
        /// <summary>
        /// Pushes the raw backing fields to both registers, not the ToFloat-normalized getter
        /// values.
        /// </summary>
        public void WriteDataPoint()
        {
            _dvm.Proxy.Write(InputRegister, _input);
            _dvm.Proxy.Write(ReadingRegister, _reading);
        }
        public override string ToString()
        {
            return string.Format("Input ({0}) Reading ({1}) ", Input, Reading);
        }
    }
}
