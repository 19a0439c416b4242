/*
 * Groups a device's RTD wire and RTD type settings as an expandable property-grid object. Both are
 * held as display names. The constructor reads their codes from registers 644 and 645 (inputBase
 * 640 plus 4 and 5), turns each code into its enum member name, and looks up the matching display
 * name in the collection from PlatinumUIHelper. Setting Wire or RTD reverses that mapping and
 * writes the code back to the same register. GetSelectedIndex and CreateObjectCollection give the
 * combo-box editor the position and the collection for either property.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Defines the <see cref="RTDType" />
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "RTDType_")]
    public class RTDType : ViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// Defines the inputBase
        /// </summary>
        private int inputBase = 640;

        /// <summary>
        /// Defines the _dvm
        /// </summary>
        private DeviceViewModel _dvm;

        /// <summary>
        /// Gets RTDWiresInputCollection
        /// </summary>
        internal ObservableObjects RTDWiresInputCollection { get { return PlatinumUIHelper.CreateRTDWires(); } }

        /// <summary>
        /// Defines the _wire
        /// </summary>
        private string _wire;

        /// <summary>
        /// Gets or sets the Wire
        /// </summary>
        [DisplayName("Wires")]
        [PropertyOrder(0)]
        [Description("RTD Wire Type")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string Wire
        {
            get => _wire;
            set
            {
                // The field is updated before the lookup, so when First throws
                // InvalidOperationException for a name not in the wire collection, the new value
                // has already been stored; a code that does not parse as RTDWires skips the write.
                SetProperty(ref _wire, value);
                if (
                    System.Enum.TryParse(
                        RTDWiresInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(),
                        out RTDWires type))
                {
                    // Writes register 644 (640 + 4), the register the constructor reads the wire
                    // type from.
                    _dvm.Proxy.Write(4 + inputBase, (ushort)type);
                }
            }
        }

        /// <summary>
        /// Gets RTDTypesInputCollection
        /// </summary>
        internal ObservableObjects RTDTypesInputCollection { get { return PlatinumUIHelper.CreateRTDTypeInputs(); } }

        /// <summary>
        /// Defines the _rtd
        /// </summary>
        private string _rtd;

        /// <summary>
        /// Gets or sets the RTD
        /// </summary>
        [DisplayName("RTD Type")]
        [PropertyOrder(1)]
        [Description("RTD Type")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string RTD
        {
            get => _rtd;
            set
            {
                // Same order as Wire: the field is stored first, then the display name is mapped
                // to an RTDTypes code, and First throws when the name is not in the collection.
                SetProperty(ref _rtd, value);
                if (
                    System.Enum.TryParse(
                        RTDTypesInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(),
                        out RTDTypes type))
                {
                    // Writes register 645 (640 + 5), the register the constructor reads the RTD
                    // type from.
                    _dvm.Proxy.Write(5 + inputBase, (ushort)type);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTDType"/> class.
        /// </summary>
        /// <param name="dvm">The dvm<see cref="DeviceViewModel"/></param>
        public RTDType(DeviceViewModel dvm)
        {
            // Fields are assigned directly rather than through the setters, so constructing the
            // object does not write the values back to the device.
            _dvm = dvm;
            ushort code = 0;
            _dvm.Proxy.Read(4 + inputBase, out code, 0); // read wire type
            // Enum.GetName returns null for a code with no member, and then no entry's Code
            // matches, so _wire is left null.
            _wire = RTDWiresInputCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(System.Enum.GetName(typeof(RTDWires), code))).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();

            _dvm.Proxy.Read(5 + inputBase, out code, 0); // read RTD type
            // The same code variable is reused for the second read; an undefined RTD type code
            // leaves _rtd null in the same way.
            _rtd = RTDTypesInputCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(System.Enum.GetName(typeof(RTDTypes), code))).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
        }

        /// <summary>
        /// The GetSelectedIndex
        /// </summary>
        /// <param name="propName">The propName<see cref="string"/></param>
        /// <param name="propValue">The propValue<see cref="string"/></param>
        /// <returns>The <see cref="int"/></returns>
        public int GetSelectedIndex(string propName, string propValue)
        {
            // Dispatches on the property name; a propName other than "Wire" or "RTD" returns -1.
            if (propName.Equals("Wire"))
            {
                var p = RTDWiresInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return RTDWiresInputCollection.FindObject(p);
            }
            else if (propName.Equals("RTD"))
            {
                var p = RTDTypesInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return RTDTypesInputCollection.FindObject(p);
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
            // A collection is returned only when propValue is one of its display names, so a null
            // _wire or _rtd, or an unknown propName, gives null.
            if (propName.Equals("Wire"))
            {
                var x = RTDWiresInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault();

                if (x != null)
                {
                    return RTDWiresInputCollection;
                }
            }
            else if (propName.Equals("RTD"))
            {
                var x = RTDTypesInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault();

                if (x != null)
                {
                    return RTDTypesInputCollection;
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
            // A fixed text is shown for the collapsed row, independent of the wire and RTD values.
            return "RTD settings";
        }
    }
}
