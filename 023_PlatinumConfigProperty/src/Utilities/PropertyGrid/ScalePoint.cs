/*
 * Property grid row for a two-point scale: a low and a high input, each paired with the reading
 * shown for it. All four values live in device registers spaced two apart from a base register.
 * The constructor reads them once, and each setter writes its value back after ToFloat
 * normalization at Precision. ToString summarizes the four values for the collapsed grid row.
 */
using Peldenor.UISupport;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace Peldenor.Configuration.Platinum
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ScalePoint : ViewModel, INumericUpdownViewModel {

        /// <summary>
        /// Start of the register block: the base holds ReadingLow, +2 InputLow, +4 ReadingHigh and
        /// +6 InputHigh. With base 100 these are 100, 102, 104 and 106.
        /// </summary>
        int _baseRegister;
        DeviceViewModel _dvm;
        float _inputLow, _readingLow, _inputHigh, _readingHigh;

        /// <summary>
        /// Decimal places passed to ToFloat; the constructor always overwrites the default of 1.
        /// </summary>
        internal int Precision { get; set; } = 1;

        [PropertyOrder(0), DisplayName("Low Input"), Description("Input for low reading")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float InputLow
        {
            get { return _inputLow.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _inputLow, value);
                // InputLow sits at +2, after ReadingLow at the base, so the grid order (inputs
                // first) does not follow register order.
                _dvm.Proxy.Write(_baseRegister + 2, value);
            }
        }

        [PropertyOrder(1), DisplayName("Low Reading"), Description("Low display reading")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float ReadingLow
        {
            get { return _readingLow.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _readingLow, value);
                _dvm.Proxy.Write(_baseRegister, value);
            }
        }

        [PropertyOrder(2), DisplayName("High Input"), Description("Input for high reading")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float InputHigh
        {
            get { return _inputHigh.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _inputHigh, value);
                // InputHigh is the last slot at +6, so a base register must leave room for four
                // values spaced two apart.
                _dvm.Proxy.Write(_baseRegister + 6, value);
            }
        }

        [PropertyOrder(3), DisplayName("High Reading"), Description("High display reading")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float ReadingHigh
        {
            get { return _readingHigh.ToFloat(Precision); }
            set
            {
                value = value.ToFloat(Precision);
                SetProperty(ref _readingHigh, value);
                _dvm.Proxy.Write(_baseRegister + 4, value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsEnabled { get; set; } = true;

        public ScalePoint(DeviceViewModel dvm, int baseRegister, int precision)
        {
            _dvm = dvm;
            _baseRegister = baseRegister;
            Precision = precision;

            float result;
            // Each value is read into its field before SetProperty, so the device value is kept
            // whatever SetProperty does. No write is sent back here.
            _dvm.Proxy.Read(_baseRegister, out result);
            _readingLow = result;
            SetProperty(ref _readingLow, result);

            _dvm.Proxy.Read(_baseRegister + 2, out result);
            _inputLow = result;
            SetProperty(ref _inputLow, result);

            _dvm.Proxy.Read(_baseRegister + 4, out result);
            _readingHigh = result;
            SetProperty(ref _readingHigh, result);

            _dvm.Proxy.Read(_baseRegister + 6, out result);
            _inputHigh = result;
            SetProperty(ref _inputHigh, result);
        }

        public int GetPrecision()
        {
            return Precision;
        }

        public override string ToString()
        {
            // Lists both inputs, then both readings, each through its getter, so the text shows
            // ToFloat-normalized values.
            return string.Format("Inputs: Low ({0}) - High ({1})    Readings: Low ({2}) - High ({3}) ", InputLow, InputHigh, ReadingLow, ReadingHigh);
        }
    }
}
