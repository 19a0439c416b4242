/*
 * Presents a device's input settings as an expandable property-grid object backed by registers at
 * fixed offsets from inputBase (640). The constructor installs a DynamicCustomTypeDescriptor.
 * ReadDeviceInputsInfo then loads each setting from the device into the backing fields and creates
 * the nested RTDType and ProcessInput objects. The four type-specific properties are declared with
 * Browsable(false), and the process input type read from the device decides which of them is
 * passed to PlatinumUIHelper.SetPropertyDisplayName through that shared descriptor. Setters write
 * changes back to the device registers, and GetSelectedIndex and CreateObjectCollection supply
 * combo-box data for ProcessInputType and Thermistor.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Defines the <see cref="InputsViewModel" />
    /// </summary>
    [DisplayName("Platinum Inputs")]
    [DefaultProperty("ProcessInputType")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "InputsViewModel_")]
    public class InputsViewModel : ConfigurableViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// Defines the _dynamicCustomTypeDescriptor
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        /// <summary>
        /// Defines the _processInputType
        /// </summary>
        private string _processInputType;

        /// <summary>
        /// Defines the _readingFilter
        /// </summary>
        private ReadingFilterType _readingFilter;

        /// <summary>
        /// Defines the _tcType
        /// </summary>
        private ThermalCoupleType _tcType;

        /// <summary>
        /// Defines the _rtdType
        /// </summary>
        private RTDType _rtdType;

        /// <summary>
        /// Defines the _thermistor
        /// </summary>
        private string _thermistor;

        /// <summary>
        /// Defines the _processInput
        /// </summary>
        private ProcessInput _processInput;

        /// <summary>
        /// Defines the inputBase
        /// </summary>
        private int inputBase = 640;

        /// <summary>
        /// Gets or sets a value indicating whether IsEnabled
        /// </summary>
        [Browsable(false)]
        public override bool IsEnabled { get; set; }

        /// <summary>
        /// Gets ProcessInputCollection
        /// </summary>
        internal ObservableObjects ProcessInputCollection { get { return PlatinumUIHelper.ProcessInputs(); } }

        /// <summary>
        /// Gets ThermistorsInputCollection
        /// </summary>
        internal ObservableObjects ThermistorsInputCollection { get { return PlatinumUIHelper.CreateThermistorInputs(); } }

        /// <summary>
        /// Gets or sets the ProcessInputType
        /// </summary>
        [Category(" Process Input")]
        [PropertyOrder(0)]
        [Description("Thermal Couple, RTD, Thermistor, Process")]
        [DisplayName("Process Inputs")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string ProcessInputType
        {
            get => _processInputType;
            set
            {
                // Enum.IsDefined with a string accepts only an exact, case-sensitive member name,
                // so numeric text such as "1" is rejected here even though TryParse alone would
                // accept it; a null value makes IsDefined throw ArgumentNullException, and any
                // other rejected value is ignored without a write.
                if (System.Enum.IsDefined(typeof(ProcessInputTypes), value) && System.Enum.TryParse(value, out ProcessInputTypes inputType))
                {
                    // Register 642 (inputBase 640 + 2) is the same register ReadDeviceInputsInfo
                    // reads the process input type from.
                    DeviceVM.Proxy.Write(2 + inputBase, (ushort)inputType);
                    DeviceVM.Init();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ReadingFilter
        /// </summary>
        [Category(" Process Input")]
        [PropertyOrder(1)]
        [DisplayName("Reading Filter")]
        [Description("Filtering averages multiple input analog to digital conversions, \r\nwhich can suppress noise in the input signal. \r\nThis should be set to an appropriate value depending on \r\nthe response time of the input. Refer user manual for details.")]
        public ReadingFilterType ReadingFilter
        {
            get => _readingFilter;
            set
            {
                // Here the device write comes before the field update and change notification; the
                // filter lives in register 655 (640 + 15), and the enum value is cast straight to
                // ushort.
                DeviceVM.Proxy.Write(15 + inputBase, (ushort)value);
                SetProperty(ref _readingFilter, value);
            }
        }

        /// <summary>
        /// Gets or sets the TCType
        /// </summary>
        [Category(" Process Input")]
        [DisplayName("TC")]
        [PropertyOrder(2)]
        [Description("Thermal Couple Input")]
        [Browsable(false)]
        public ThermalCoupleType TCType
        {
            get => _tcType;
            set
            {
                SetProperty(ref _tcType, value);
                // The thermocouple type goes to register 643 (640 + 3), after the field and
                // notification update.
                DeviceVM.Proxy.Write(3 + inputBase, (ushort)value);
            }
        }

        /// <summary>
        /// Gets or sets the RTDType
        /// </summary>
        [Category(" Process Input")]
        [DisplayName("RTD")]
        [PropertyOrder(3)]
        [Description("RTD Input")]
        [Browsable(false)]
        public RTDType RTDType
        {
            get => _rtdType;
            set
            {
                // Only the reference and notification change; the nested object's own Wire and RTD
                // setters are what write RTD settings to the device.
                SetProperty(ref _rtdType, value);
            }
        }

        /// <summary>
        /// Gets or sets the Thermistor
        /// </summary>
        [Category(" Process Input")]
        [DisplayName("Thermistor")]
        [PropertyOrder(4)]
        [Description("Thermistor Input")]
        [Browsable(false)]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string Thermistor
        {
            get => _thermistor;
            set
            {
                // The display name is stored first, then mapped to its code and parsed as
                // ThermistorType; First throws InvalidOperationException when value is not a name
                // in the thermistor collection, and a code that does not parse skips the write to
                // register 646 (640 + 6).
                SetProperty(ref _thermistor, value);
                if (System.Enum.TryParse(
                        ThermistorsInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(),
                        out ThermistorType ttype))
                {
                    DeviceVM.Proxy.Write(6 + inputBase, (ushort)ttype);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ProcessInput
        /// </summary>
        [Category(" Process Input")]
        [DisplayName("Process")]
        [PropertyOrder(5)]
        [Description("Process Input")]
        [Browsable(false)]
        public ProcessInput ProcessInput
        {
            get => _processInput;
            set
            {
                SetProperty(ref _processInput, value);
            }
        }

        /// <summary>
        /// Hides the inherited Name from the property grid; it starts as an empty string rather
        /// than null.
        /// </summary>
        [Browsable(false)]
        public override string Name { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputsViewModel"/> class.
        /// </summary>
        /// <param name="dvm">The dvm<see cref="DeviceViewModel"/></param>
        public InputsViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            // The descriptor must exist before ReadDeviceInputsInfo runs, because that method
            // hands it to SetSelectedProcessInputProperty and to the ProcessInput constructor.
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            // Set before the device read because ProcessInput is constructed with this precision.
            Precision = precision;
            ReadDeviceInputsInfo();
        }

        /// <summary>
        /// The ReadDeviceInputsInfo
        /// </summary>
        private void ReadDeviceInputsInfo()
        {
            ushort value = 0;
            //read process input type
            DeviceVM.Proxy.Read(2 + inputBase, out value, 0);
            // Enum.GetName returns null for a code with no member; TryParse then fails, so no
            // type-specific property is passed to the helper and _processInputType stays null.
            _processInputType = System.Enum.GetName(typeof(ProcessInputTypes), value);
            if (
                    System.Enum.TryParse(
                        _processInputType,
                        out ProcessInputTypes type))
            {
                SetSelectedProcessInputProperty(type);
            }

            //read reading filter type
            DeviceVM.Proxy.Read(15 + inputBase, out value, 0);
            // Backing fields are assigned directly, not through the setters, so loading does not
            // write each value back to the device; the cast keeps a raw number even when no member
            // has that value.
            _readingFilter = (ReadingFilterType)value;

            //read  thermal couple type
            DeviceVM.Proxy.Read(3 + inputBase, out value, 0);
            _tcType = (ThermalCoupleType)value;

            //Read thermistor type
            DeviceVM.Proxy.Read(6 + inputBase, out value, 0);
            string code = System.Enum.GetName(typeof(ThermistorType), value);
            // Maps the thermistor code to its display name; the result is null when the code has
            // no enum name or no entry's Code matches it.
            _thermistor = ThermistorsInputCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(code)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();

            //Read RTD
            RTDType = new RTDType(DeviceVM);

            //Process Input
            ProcessInput = new ProcessInput(DeviceVM, _dynamicCustomTypeDescriptor, Precision);
        }

        /// <summary>
        /// The SetSelectedProcessInputProperty
        /// </summary>
        /// <param name="type">The type<see cref="ProcessInputTypes"/></param>
        private void SetSelectedProcessInputProperty(
            ProcessInputTypes type)
        {
            // Each of the four input types selects exactly one of the hidden properties; any other
            // value leaves all of them as declared.
            switch (type)
            {
                case ProcessInputTypes.Thermocouple:
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "TCType", "", true);
                    break;

                case ProcessInputTypes.RTD:
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "RTDType", "", true);
                    break;

                case ProcessInputTypes.Thermistors:
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Thermistor", "", true);
                    break;

                case ProcessInputTypes.Process:
                    PlatinumUIHelper.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ProcessInput", "", true);
                    break;
            }
        }

        /// <summary>
        /// The GetProcessInputType
        /// </summary>
        /// <returns>The <see cref="ProcessInputTypes"/></returns>
        internal ProcessInputTypes GetProcessInputType()
        {
            // Thermocouple is returned whenever the stored name is not a defined member; IsDefined
            // throws ArgumentNullException if _processInputType is null, as after reading a code
            // with no enum name.
            ProcessInputTypes responseInputType = ProcessInputTypes.Thermocouple;
            if (System.Enum.IsDefined(typeof(ProcessInputTypes), _processInputType))
            {
                // The TryParse result can be ignored because IsDefined has just confirmed the name
                // is a declared member.
                System.Enum.TryParse(ProcessInputType, out responseInputType);
                return responseInputType;
            }
            else
            {
                return responseInputType;
            }
        }

        /// <summary>
        /// The RefreshDynamicProperties
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public override bool RefreshDynamicProperties()
        {
            // Adds nothing to the base behaviour.
            return base.RefreshDynamicProperties();
        }

        /// <summary>
        /// The GetSelectedIndex
        /// </summary>
        /// <param name="propName">The propName<see cref="string"/></param>
        /// <param name="propValue">The propValue<see cref="string"/></param>
        /// <returns>The <see cref="int"/></returns>
        public int GetSelectedIndex(string propName, string propValue)
        {
            // Dispatches on the property name; a propName other than the two handled ones returns
            // -1.
            if (propName.Equals("ProcessInputType"))
            {
                var p = ProcessInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return ProcessInputCollection.FindObject(p);
            }
            else if (propName.Equals("Thermistor"))
            {
                var p = ThermistorsInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() as ObjectCodeName;
                return ThermistorsInputCollection.FindObject(p);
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
            if (propName.Equals("ProcessInputType"))
            {
                // Any value that parses as ProcessInputTypes, by name or as numeric text, gets the
                // collection, whereas the Thermistor branch requires propValue to be a display
                // name already in its collection.
                if (System.Enum.TryParse(propValue, out ProcessInputTypes _))
                {
                    return ProcessInputCollection;
                }
            }
            else if (propName.Equals("Thermistor"))
            {
                var x = ThermistorsInputCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault();
                if (x != null)
                {
                    return ThermistorsInputCollection;
                }
            }


            // Reached for an unknown propName or a value that fails its branch's check.
            return null;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString()
        {
            // A fixed text is shown for the collapsed row, independent of the device values.
            return "Platinum Inputs";
        }
    }
}
