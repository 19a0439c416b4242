/*
 * Presents one device output in a property grid and keeps it in step with the sensor over Modbus
 * registers. The constructor picks the name slot size from the device version. RetrieveOutputs
 * then reads the output's name, value, type/device word and a raw descriptor block, and parses the
 * descriptor into option sections that fill the grid's type and option lists. Setters write back
 * at once: Name goes to the name slot, Value and ValueCollection go to the float value register,
 * and OutputType and the three option properties go out as one packed configuration word rebuilt
 * by SetOptions. For On/Off setpoint and analog outputs, RetrieveOutputs shows either the
 * combo-based ValueCollection or the numeric Value.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.SmartSensor
{
    /// <summary>
    /// Each instance is tied to one output slot through _outputIndex, and every register address
    /// below is a fixed base offset by that index.
    /// </summary>
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "SensorViewModel_")]
    [DisplayName("Output")]
    [DefaultProperty("Name")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OutputViewModel : ConfigurableViewModel
    {
        const int nameMaxLength = 8;
        const int nameMaxLength16 = 16;
        /// <summary>
        /// Chosen once in the constructor. It sets the number of name bytes read and written and
        /// the register stride between output name slots.
        /// </summary>
        int _currentNameMaxLength;

        /// <summary>
        /// Split from the 16-bit descriptor word in RetrieveOutputs: the high byte is the output
        /// type and the low byte is the device byte whose fields hold the current options.
        /// </summary>
        byte _outputDeviceByte;
        SmartSensor_Output_Types _outputType;

        /// <summary>
        /// The only per-output input to the register address arithmetic.
        /// </summary>
        internal int _outputIndex;


        #region Fileds
        DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;
        string _outputName;
        string _value;
        string _valueCollection;
        string _type;
        String _option1;
        String _option2;
        String _option3;
        int _controlButtonFlag;

        /// <summary>
        /// Descriptor sections parsed from the device. Element 0 holds the type choices and
        /// elements 1 to 3 the option choices, matching the property names passed in
        /// RefreshDynamicProperties.
        /// </summary>
        List<OptionDef> _listOfOptions;
        #endregion Fileds

        #region Properties

        [Browsable(false)]
        public override bool IsEnabled => base.IsEnabled;

        [Category("Device Output")]
        [PropertyOrder(0)]
        [Description("A given output name. Maximum length is 16 characters")]
        public override string Name
        {
            get
            {
                return _outputName;
            }
            // Null or empty input is ignored. Longer input is cut to the slot length (8 or 16) and
            // written to the device before the field changes, so a throwing write leaves the old
            // name. Example with 16-byte names and output 2: register 63264 + 8 * 2 = 63280.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }
                if (value.Length > _currentNameMaxLength)
                {
                    value = value.Substring(0, _currentNameMaxLength);
                }
                var data = PeldenorEncoder.GetBytes(value, _currentNameMaxLength);
                DeviceVM.Proxy.Write((SS_Modbus_Register)(63264 + (_currentNameMaxLength / 2) * _outputIndex), data);
                SetProperty(ref _outputName, value);
            }
        }

        [Browsable(false)]
        public override IOCategory Category => IOCategory.OUTPUT;

        [Category("I/O Signals")]
        [PropertyOrder(5)]
        [Description("Output value from 0 to 100")]
        [DisplayName("VALUE")]
        [Browsable(false)]
        public string Value
        {
            get
            {
                return _value;
            }
            // Goes through SetStringValue, so text that doesn't parse or lies outside 0 to 100 is
            // dropped without error and _value stays unchanged.
            set
            {
                SetStringValue(value);
            }
        }

        [Category("I/O Signals")]
        [PropertyOrder(5)]
        [Description("Set On/OFF output")]
        [DisplayName("VALUE")]
        [Browsable(false)]
        [System.ComponentModel.Editor(typeof(PropertyGridComboxOnOFF), typeof(PropertyGridComboxOnOFF))]
        public string ValueCollection
        {
            get
            {
                return _valueCollection;
            }
            // Receives the code strings from the On/Off combo editor. The field only changes when
            // SetStringValue accepted and wrote the value.
            set
            {
                if (SetStringValue(value))
                {
                    SetProperty(ref _valueCollection, value);
                }
            }
        }

        [Category("Device Output Range/Type")]
        [PropertyOrder(1)]
        [DisplayName("Output Type")]
        [ItemsSource(typeof(OutputTypeItems))]
        [Browsable(false)]
        [Description("Please consult the selected output type in the user manual")]
        public string OutputType
        {
            get
            {
                return _type;
            }
            // Stores the type name and writes the whole packed type/option word via SetOptions
            // before DeviceVM.Init runs and the Outputs view is selected again.
            set
            {
                _type = value;
                SetOptions();
                DeviceVM.Init();
                DeviceVM.SwitchViewModel("Outputs");
            }
        }

        /// <summary>
        /// Both getters return _type, so Type and OutputType read the same value.
        /// </summary>
        public override string Type
        {
            get
            {
                return _type;
            }
            set
            {
                base.Type = value;
            }
        }

        [Category("I/O Signals")]
        [ItemsSource(typeof(OptionType1))]
        [DisplayName("Option1")]
        [Browsable(false)]
        [PropertyOrder(2)]
        [Description("Please consult the selected I/O in the user manual")]
        public string OutputOption1
        {
            get
            {
                return _option1;
            }
            // Each option change rewrites the full configuration word, combining the current type
            // with all three option selections.
            set
            {
                SetProperty(ref _option1, value);
                SetOptions();
            }
        }

        [Category("I/O Signals")]
        [ItemsSource(typeof(OptionType2))]
        [DisplayName("Option2")]
        [Browsable(false)]
        [PropertyOrder(3)]
        [Description("Please consult the selected I/O in the user manual")]
        public string OutputOption2
        {
            get
            {
                return _option2;
            }
            // Same rewrite of the full configuration word as OutputOption1.
            set
            {
                SetProperty(ref _option2, value);
                SetOptions();
            }
        }

        [Category("I/O Signals")]
        [ItemsSource(typeof(OptionType3))]
        [DisplayName("Option3")]
        [Browsable(false)]
        [PropertyOrder(4)]
        [Description("Please consult the selected I/O in the user manual")]
        public string OutputOption3
        {
            get
            {
                return _option3;
            }
            // Same rewrite of the full configuration word as OutputOption1.
            set
            {
                SetProperty(ref _option3, value);
                SetOptions();
            }
        }

        [Browsable(false)]
        public int ControlButtonFlag
        {
            get
            {
                return _controlButtonFlag;
            }
            set
            {
                // Set through SetHasControlColor, which only ever assigns 0 or 1.
                SetProperty(ref _controlButtonFlag, value, "ControlButtonFlag");
            }
        }
        #endregion Properties

        /// <summary>
        /// Order matters: the type descriptor, the option list and the name length must all be set
        /// up before RetrieveOutputs, which uses them to address registers and fill the grid.
        /// </summary>
        public OutputViewModel(DeviceViewModel vm, int index)
            : base(vm)
        {
            _outputIndex = index;
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            _isEnabled = true;
            _listOfOptions = new List<OptionDef>();
            _currentNameMaxLength = DeviceVM.DeviceVersion >= VersionManager.SmartSensorSupportedCoreVersion3_0_0_0 ? nameMaxLength16 : nameMaxLength;

            RetrieveOutputs();
        }

        /// <summary>
        /// Reads everything about the output in one pass and assigns the cached fields directly,
        /// without change notification. Because it clears the option list first, it can be called
        /// again to reload.
        /// </summary>
        public void RetrieveOutputs()
        {
            var data = new byte[_currentNameMaxLength];

            // Name slots are _currentNameMaxLength / 2 registers wide, at two bytes per register;
            // with 8-byte names the slot for output 3 starts at 63264 + 4 * 3 = 63276.
            DeviceVM.Proxy.Read((SS_Modbus_Register)(63264 + (_currentNameMaxLength / 2) * _outputIndex), out data, _currentNameMaxLength);
            var outputName = PeldenorEncoder.GetString(data);
            // An empty name from the device falls back to O plus the index, for example O0 for
            // index 0.
            _outputName = String.IsNullOrEmpty(outputName) ? string.Format("O{0}", _outputIndex) : outputName;

            float value = 0;
            // Value addresses advance by two per output; SetStringValue and GetOutputValue use the
            // same address.
            DeviceVM.Proxy.Read((SS_Modbus_Register)(61560 + _outputIndex * 2), out value);
            _value = value.ToString();
            // Both value properties start from the same read-out text.
            _valueCollection = _value;

            ushort output_Type;
            DeviceVM.Proxy.Read((SS_Modbus_Register)(61594 + _outputIndex), out output_Type);
            // Example: a read-out of 0x0203 gives output type 0x02 and device byte 0x03.
            _outputType = (SmartSensor_Output_Types)(output_Type >> 8);
            _outputDeviceByte = (byte)(output_Type & 0x00FF);
            DeviceVM.UILogger.LogDebug("RetrieveOutputs", String.Format("Output Descriptor: Readout[{0}], Output Type[{1}], Output device byte [{2}]", output_Type, _outputType, _outputDeviceByte));

            // Descriptor blocks start 32 addresses apart per output.
            int index = 0xF380 + _outputIndex * 32;
            byte[] raw_data = PeldenorIOUtils.ReadToEnd(DeviceVM.Proxy, index, 0x100, String_Escape_Codes.NO_Escape);
            DeviceVM.UILogger.LogDebug("RetrieveOutputs", String.Format("{0} hex at {1}(length {2}): [{3}]"
                                                                    , SS_Modbus_Register.OUTPUT_1_DESCRIPTION
                                                                    , index
                                                                    , raw_data.Length
                                                                    , raw_data.ToHexString()));
            DeviceVM.UILogger.LogDebug("RetrieveOutputs", String.Format("{0} at [{1}]: [{2}]"
                                                            , SS_Modbus_Register.OUTPUT_1_DESCRIPTION
                                                            , index
                                                            , StringParser.ToEncodingString(raw_data, 0, raw_data.Length, false)));
            int i = 0;

            // Cleared first because the parser only appends; without this a reload would duplicate
            // sections.
            _listOfOptions.Clear();
            // The parser picks the selected type from the type byte's low nibble, and each
            // option's current value from the device byte.
            SmartSensorUtil.ReadNextSectionTillEnd(raw_data, i, (byte)_outputType, _outputDeviceByte, ref _listOfOptions);

            // Selections are copied into the fields only when the grid lists were refreshed. That
            // refresh fails when the device reports more sections than the four properties.
            if (RefreshDynamicProperties())
            {
                _type = SmartSensorUtil.GetSelectedType(_listOfOptions[0]);
                // Options 1 to 3 are set only when the descriptor has that many sections; missing
                // ones keep their previous value.
                if (_listOfOptions.Count > 1)
                {
                    _option1 = SmartSensorUtil.GetSelectedOption(_listOfOptions[1], _outputDeviceByte);
                }
                if (_listOfOptions.Count > 2)
                {
                    _option2 = SmartSensorUtil.GetSelectedOption(_listOfOptions[2], _outputDeviceByte);
                }
                if (_listOfOptions.Count > 3)
                {
                    _option3 = SmartSensorUtil.GetSelectedOption(_listOfOptions[3], _outputDeviceByte);
                }
                // Other output types leave the visibility of both value properties unchanged.
                switch (_outputType)
                {
                    // On/Off outputs hide the numeric Value and show ValueCollection, with its
                    // On/Off combo editor, under the same Value label.
                    case SmartSensor_Output_Types.OnOff_Setpoint:
                        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Value", "Value", string.Empty, false);
                        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ValueCollection", "Value");
                        break;
                    // Analog outputs do the reverse: the numeric Value is shown and the combo
                    // property is hidden.
                    case SmartSensor_Output_Types.Analog:
                        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Value", "Value");
                        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ValueCollection", "Value", string.Empty, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false without touching the grid when no option list exists or when it has more
        /// sections than the four property slots.
        /// </summary>
        public override bool RefreshDynamicProperties()
        {
            
            if (_listOfOptions != null)
            {
                return SmartSensorUtil.UpdateAvailableOptions(_listOfOptions
                                                        , new UserDefinedItemSource[] { new OutputTypeItems(), new OptionType1(), new OptionType2(), new OptionType3() }
                                                        , new string[] { "OutputType", "OutputOption1", "OutputOption2", "OutputOption3" }
                                                        , _dynamicCustomTypeDescriptor);
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }

        public SmartSensor_Output_Types GetOutputType()
        {
            return _outputType;
        }

        /// <summary>
        /// Packs the selected names back into the descriptor word: the high byte keeps the stored
        /// type's upper nibble plus the chosen type's index, and the low byte ORs the options'
        /// field values. A name with no match adds 0. The word goes to the register RetrieveOutputs
        /// read it from.
        /// </summary>
        void SetOptions()
        {
            var configure = SmartSensorUtil.GetSensorConfig(_listOfOptions, new string[] { OutputType, OutputOption1, OutputOption2, OutputOption3 }, (byte)_outputType);
            DeviceVM.Proxy.Write(61594 + _outputIndex, configure);
        }

        /// <summary>
        /// Reads the live value from the device rather than the cached _value.
        /// </summary>
        public float GetOutputValue()
        {
            float v = float.NaN;
            DeviceVM.Proxy.Read(61560 + 2 * _outputIndex, out v);
            return v;
        }

        /// <summary>
        /// Routes through the same range check, so values outside 0 to 100 are ignored without
        /// error.
        /// </summary>
        public void SetValue(float value)
        {
            SetStringValue(value.ToString());
        }

        /// <summary>
        /// Only the output whose index matches updates its flag: 0 when count is zero, 1 otherwise.
        /// The return value tells the caller whether this output matched.
        /// </summary>
        public bool SetHasControlColor(int count, int currentOutput)
        {
            if (currentOutput == _outputIndex)
            {
                ControlButtonFlag = count == 0 ? 0 : 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless the current configuration view is a SensorConfigureViewModel.
        /// Otherwise it selects this output there before opening its control editor.
        /// </summary>
        public void OpenONOFF()
        {
            var deviceViewModel = DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
            if (deviceViewModel == null)
            {
                return;
            }
            deviceViewModel.SelectedConfigurableViewModel = this;
            deviceViewModel.InvokeControlEditor();
        }

        /// <summary>
        /// Accepts only text that parses, under the current culture, as a float from 0 to 100
        /// inclusive. Example: 42.5 is written and stored as typed, while 150, -1 or abc return
        /// false with nothing written. A throwing write also lands in the catch and returns false,
        /// leaving _value as it was.
        /// </summary>
        bool SetStringValue(string value)
        {
            try
            {
                float fvalue = float.Parse(value);
                if (fvalue < 0 || fvalue > 100)
                {
                    return false;
                }
                else
                {
                    DeviceVM.Proxy.Write((SS_Modbus_Register)(61560 + _outputIndex * 2), fvalue);
                    _value = value;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
