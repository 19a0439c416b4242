/*
 * Exposes an auxiliary analog input of a device as an expandable property-grid object. It keeps
 * the selected range name in step with device register 976 and builds a ScalePoint for that range.
 * The constructor reads the range code from the device and maps it to a display name through the
 * ObjectCodeName collection from PlatinumUIHelper. It then creates the ScalePoint at the base
 * register that GetProcessBaseRegister derives from that name. Picking a new range in the grid
 * writes its code back to register 976 and replaces SetPoint, while ToString reads a live value
 * for the grid's summary text.
 */
using Peldenor.UISupport;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Defines the <see cref="AuxiliaryInput" />
    /// </summary>
    [DisplayName("Auxiliary Inputs")]
    [DefaultProperty("AuxiliaryRange")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AuxiliaryInput : ViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// Defines the _precision
        /// </summary>
        private int _precision;

        /// <summary>
        /// Defines the _dvm
        /// </summary>
        private DeviceViewModel _dvm;

        /// <summary>
        /// Defines the _range
        /// </summary>
        private string _range;

        /// <summary>
        /// Defines the _setPoint
        /// </summary>
        private ScalePoint _setPoint;

        /// <summary>
        /// Gets the AuxiliaryProcessRangeInputCollection
        /// </summary>
        internal ObservableObjects AuxiliaryProcessRangeInputCollection
        {
            // The helper is called again on every access, so each lookup in the setter,
            // constructor and editor methods works on whatever that call returns.
            get { return PlatinumUIHelper.CreateAuxiliaryProcessRangeInputs(); }
        }

        /// <summary>
        /// Gets or sets the AuxiliaryRange
        /// </summary>
        [DisplayName("Ranges")]
        [PropertyOrder(0)]
        [Description("4-20 mA, 0-24 mA, +/- 10 v, +/- 1 v")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string AuxiliaryRange
        {
            get => _range;
            set
            {
                // The field is stored before the device write because GetProcessBaseRegister reads
                // AuxiliaryRange; storing it afterwards would compute the base register from the
                // previous range.
                SetProperty(ref _range, value);

                // Maps the display name to its code string and parses that as
                // AuxiliaryProcessRange; First throws InvalidOperationException when no entry has
                // that name, and a code that does not parse skips both the write and the new
                // ScalePoint.
                if (
                    System.Enum.TryParse(
                        AuxiliaryProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(),
                        out AuxiliaryProcessRange code))
                {
                    _dvm.Proxy.Write(976, (ushort)code);
                    // A new ScalePoint is built, rather than the old one kept, so its base
                    // register follows the range just written.
                    SetPoint = new ScalePoint(_dvm, GetProcessBaseRegister(), _precision);
                }
            }
        }

        /// <summary>
        /// Gets the MeasurementUnit
        /// </summary>
        internal string MeasurementUnit => AuxiliaryRange.Contains("mA") ? "mA" : "V";

        /// <summary>
        /// Gets or sets the SetPoint
        /// </summary>
        [DisplayName("Scale Settings")]
        [PropertyOrder(1)]
        [Description("Scaling inputs and readings")]
        public ScalePoint SetPoint
        {
            get => _setPoint;
            set => SetProperty(ref _setPoint, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuxiliaryInput"/> class.
        /// </summary>
        /// <param name="dvm">The dvm<see cref="DeviceViewModel"/></param>
        /// <param name="precision">The precision<see cref="int"/></param>
        public AuxiliaryInput(DeviceViewModel dvm, int precision)
        {
            _dvm = dvm;
            _precision = precision;
            ushort code = 0;
            // The fields are assigned directly below, not through the setters, so loading does not
            // write the value straight back to register 976.
            _dvm.Proxy.Read(976, out code, 0); // read process type
            // Turns the numeric code into its enum member name and keeps the Name of the entry
            // whose Code matches; an undefined code or no match leaves _range null, and the First
            // in GetProcessBaseRegister then throws.
            _range = AuxiliaryProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(System.Enum.GetName(typeof(AuxiliaryProcessRange), code))).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
            // Must follow the _range assignment, since the base register is derived from the range
            // name.
            SetPoint = new ScalePoint(dvm, GetProcessBaseRegister(), precision);
        }

        /// <summary>
        /// The GetProcessBaseRegister
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        private int GetProcessBaseRegister()
        {
            // Stays 0 when the range name does not parse or matches none of the four cases; for
            // example, a range whose code parses as AUXILIARY_0_24_MA gives 0 + 992 = 992.
            int baseRegister = 0;
            if (
                    System.Enum.TryParse(
                        AuxiliaryProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(AuxiliaryRange)).Select(ss => ((ObjectCodeName)ss).Code).First(),
                        out AuxiliaryProcessRange code))
            {
                switch (code)
                {
                    case AuxiliaryProcessRange.AUXILIARY_4_20_MA:
                        baseRegister += 984;
                        break;
                    case AuxiliaryProcessRange.AUXILIARY_0_24_MA:
                        baseRegister += 992;
                        break;
                    case AuxiliaryProcessRange.AUXILIARY_0_10_V:
                        baseRegister += 1000;
                        break;
                    case AuxiliaryProcessRange.AUXILIARY_0_1_V:
                        baseRegister += 1008;
                        break;
                }
            }

            return baseRegister;
        }

        /// <summary>
        /// The GetSelectedIndex
        /// </summary>
        /// <param name="propName">The propName<see cref="string"/></param>
        /// <param name="propValue">The propValue<see cref="string"/></param>
        /// <returns>The <see cref="int"/></returns>
        public int GetSelectedIndex(string propName, string propValue)
        {
            // Only "AuxiliaryRange" is served; any other property name returns -1.
            if (propName.Equals("AuxiliaryRange"))
            {
                var p = AuxiliaryProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return AuxiliaryProcessRangeInputCollection.FindObject(p);
            }

            return -1;
        }

        /// <summary>
        /// The CreateObjectCollection
        /// </summary>
        /// <param name="propName">The propName<see cref="string"/></param>
        /// <param name="propValue">The propValue<see cref="string"/></param>
        /// <returns>The <see cref="ObservableObjects"/></returns>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            // The collection is returned only when propValue is one of its display names;
            // otherwise, or for another property name, the result is null.
            if (propName.Equals("AuxiliaryRange"))
            {
                var x = AuxiliaryProcessRangeInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault();

                if (x != null)
                {
                    return AuxiliaryProcessRangeInputCollection;
                }
            }

            return null;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString()
        {
            float fValue = 0f;
            // The value is read from register 532 on each call, so the text shows the device state
            // at the moment the grid asks for it.
            _dvm.Proxy.Read(532, out fValue, 0);
            // "f1" rounds to one decimal using the current culture, e.g. 12.34 gives "Auxiliary
            // value (12.3)" followed by the padding spaces.
            return "Auxiliary value (" + fValue.ToString("f1") + ")                                         ";
        }
    }
}
