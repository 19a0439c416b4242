/*
 * Presents one sensor channel of a device as an editable property-grid object, reading its name,
 * definition, scaling, option space, parameters and calibration points over the device proxy and
 * writing edits straight back to device registers. The three-argument constructor loads the name,
 * then calls RetrieveDefinitions for the measurement type, units, precision and scaling, then
 * RetrieveSensorSpaceInfo, which parses the sensor's space block into option definitions. From
 * those definitions it builds the Param and calibration lists, filters them out of the option list
 * and fills the Type and Option1–Option3 choices. The config byte and sensor byte are state shared
 * between reads and writes. Each setter writes its own register, and most setters first set the
 * Lock flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// The category order attributes fix the property grid's section order, and
    /// _dynamicCustomTypeDescriptor lets the code show, hide or rename properties at runtime. Most
    /// properties are declared non-browsable and only appear when SmartSensorUtil helpers change
    /// that through the descriptor.
    /// </summary>
    [DisplayName("Sensor"),
    DefaultProperty("Name"),
    CategoryOrder("Sensor", 1),
    CategoryOrder("Device Range/Type", 2),
    CategoryOrder("Sensor Settings", 3),
    CategoryOrder("Parameters", 4),
    TypeConverter(typeof(ExpandableObjectConverter)),
    ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "SensorViewModel_")]
    public class SensorViewModel : ConfigurableViewModel
    {
        #region "IZone Base implementation"

        /// <summary>
        /// Sensor name maximum length
        /// </summary>
        private const int nameMaxLength = 8;
        /// <summary>
        /// Sensor name maximum length in firmware version 300 / device version 302
        /// </summary>
        private const int nameMaxLength16 = 16;

        /// <summary>
        /// Sensor measurement unit maximum length
        /// </summary>
        private const int unitMaxLength = 4;
        /// <summary>
        /// Channel number that addresses the name, units, space block, gain and offset writes,
        /// option writes and IPSO registers; each of these has its own per-sensor stride.
        /// </summary>
        private int _sensorIndex;
        /// <summary>
        /// Slot in the definition table that definition reads use, 4 registers (8 bytes) per slot;
        /// -1 means no definition, so RetrieveDefinitions returns at once and IsEnabled is not set.
        /// </summary>
        private int _definitionIndex = -1;
        /// <summary>
        /// Config byte and sensor byte are bytes 2 and 3 of the definition, read from the register
        /// at definition + 1. Option writes start from _sensorConfig, and
        /// WriteSmartSensorConfiguration sets or clears bits in it in place.
        /// </summary>
        private byte _sensorConfig;
        private byte _sensorByte;
        /// <summary>
        /// Typed view of _sensorConfig, used only to test the LOCKED flag when the definition is
        /// read.
        /// </summary>
        private SmartSensor_Config _sensorConfigE;
        /// <summary>
        /// 8 or 16 bytes, chosen from the device version; it sets both the name truncation length
        /// and the name register stride.
        /// </summary>
        private int _currentNameMaxLength;
        /// <summary>
        /// Option definitions parsed from the space block. RefreshDynamicProperties replaces this
        /// list with a filtered copy, so parameter and calibration entries have to be extracted
        /// before it runs.
        /// </summary>
        private List<OptionDef> _listOfConfigurableOptions;

        #endregion

        /// <summary>
        /// Items source for the Type choice and the parameter and calibration lists that
        /// RetrieveSensorSpaceInfo clears and rebuilds on every read.
        /// </summary>
        internal SensorRangeTypeItems _sensorRangeItems = new SensorRangeTypeItems();
        internal List<Parameter> _parameters = new List<Parameter>();
        internal List<Parameter> _calibrations = new List<Parameter>();
        /// <summary>
        /// Set from the last USER_CALIBRATION_NAME entry that SensorCalibrationConfiguration finds.
        /// </summary>
        internal string _calibrationHeader;
        [Browsable(false)]
        internal IPSO_Object_Types ipsoObjectType = IPSO_Object_Types.Unknown;
        [Browsable(false)]
        internal int ipsoPrecision = 1;
        /// <summary>
        /// Installed by the three-argument constructor and null otherwise; every browsable and
        /// display-name change passes through it.
        /// </summary>
        public DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor = null;

        private string _sensorName;
        private SmartSensor_Measurement_Types _measurementType;
        private bool _advancedScaling;
        private string _units;
        private bool _lock;
        private string _type;
        private string _option1;
        private string _option2;
        private string _option3;
        private float _param0;
        private float _param1;
        private float _param2;
        private float _param3;
        /// <summary>
        /// Set by SetHasAlarm: 0 for no alarm, 1 for a positive count, 2 for a negative count.
        /// </summary>
        private int _alarmButtonFlag;
        private bool _applyGlobalUnit = true;

        #region Constructor(s)

        /// <summary>
        /// Light constructor that reads only the config and sensor byte. It installs no type
        /// descriptor and no ScalingOption, and it loads no name or space info.
        /// </summary>
        public SensorViewModel(DeviceViewModel vm, int senIndex) : base(vm)
        {
            _sensorIndex = senIndex;
            _listOfConfigurableOptions = new List<OptionDef>();
            _definitionIndex = senIndex;
            // Devices older than the version constant use 8-byte names, and newer ones use 16-byte
            // names.
            _currentNameMaxLength = base.DeviceVM.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_0_0_0 ? nameMaxLength : nameMaxLength16;

            try
            {
                byte[] _senDesc = new byte[sizeof(ushort)];
                // Reads two bytes from the second register of the definition slot. An empty result
                // gets one more read, but the retry's result is not checked again, and any
                // exception from indexing below is caught and logged.
                base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex + 1, out _senDesc, sizeof(ushort), (byte)0);
                if (_senDesc != null && _senDesc.Length == 0)
                {
                    // try one more since it possibly lost communications
                    base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex + 1, out _senDesc, sizeof(ushort), (byte)0);
                    base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"Descriptor is null.  Try again.");
                }
                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"Descriptor at {SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex + 1}: {_senDesc.ToEncodingString()}");

                // Byte 0 of this register is the config byte and byte 1 is the sensor byte, the
                // same bytes as definition bytes 2 and 3 in RetrieveDefinitions.
                _sensorConfig = _senDesc[0];
                _sensorByte = _senDesc[1];

                base.DeviceVM.UILogger.LogDebug("SensorViewModel", $"Descriptor: sensorConfigbyte[{_sensorConfig}], _sensorByte[{_sensorByte}]");
            }
            catch (Exception ex)
            {
                base.DeviceVM.UILogger.LogDebug("SensorViewModel", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        public SensorViewModel(DeviceViewModel vm, int senIndex, int defIndex) : base(vm)
        {
            _sensorIndex = senIndex;
            _listOfConfigurableOptions = new List<OptionDef>();
            _sensorRangeItems = new SensorRangeTypeItems();
            // The descriptor and ScalingOption have to exist before RetrieveDefinitions runs,
            // because it calls ScalingOption.UpdateSettingNoTrigger and may hide properties
            // through the descriptor.
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            ScalingOption = new Scaling(this);
            _definitionIndex = defIndex;
            // Only a real definition slot marks the sensor enabled; with -1 the flag keeps its
            // base value.
            if (_definitionIndex != -1)
                _isEnabled = true;
            _currentNameMaxLength = base.DeviceVM.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_0_0_0 ? nameMaxLength : nameMaxLength16;
            byte[] _senNameRawBytes = new byte[_currentNameMaxLength];
            // Name registers are _currentNameMaxLength / 2 wide per sensor. For example, with
            // 16-byte names sensor 3 reads 16 bytes at SENSOR_NAMES + 24.
            base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_NAMES + _currentNameMaxLength / 2 * _sensorIndex, out _senNameRawBytes, _currentNameMaxLength, 0);
            var _senName = PeldenorEncoder.GetString(_senNameRawBytes);
            // A blank device name falls back to "S" plus the channel number, for example "S3".
            _sensorName = string.IsNullOrEmpty(_senName) ? $"S{_sensorIndex}" : _senName;

            // The definition has to be read first: RetrieveSensorSpaceInfo needs the measurement
            // type, units and ipsoPrecision that it sets, for global-unit conversion and
            // calibration steps.
            RetrieveDefinitions();
            RetrieveSensorSpaceInfo();
        }

        /// <summary>
        /// Retrieve sensor definition (8 bytes) and sensor/user calibration (128 bytes)
        /// A sensor/user calibration is optional 
        /// </summary>
        public void RetrieveDefinitions()
        {
            // A sensor with no definition slot keeps its defaults; nothing is read from the
            // device.
            if (_definitionIndex < 0) return;
            // 8 bytes defintion for sensor
            try
            {
                byte[] _senDefRawBytes = new byte[sizeof(ulong)];
                // Reads all 8 bytes of the slot: byte 0 is the measurement type, byte 1 holds flag
                // bits, bytes 2 and 3 are the config and sensor bytes, and bytes 4 to 7 are the
                // unit text.
                base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex, out _senDefRawBytes, sizeof(ulong), (byte)0);
                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"Descriptor at {SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex}: {_senDefRawBytes.ToEncodingString()}");

                _measurementType = (SmartSensor_Measurement_Types)_senDefRawBytes[0];
                // Units come from the last 4 bytes. Precision is read right after, because later
                // rounding and step choice depend on it.
                _units = _senDefRawBytes.ToEncodingString(4, 4);
                GetSensorIPSOPrecision();

                // Bit 0x80 of byte 1 gives the smart flag and bit 0x20 the calibratable flag; both
                // are only logged.
                bool _senIsSmart = ((byte)(_senDefRawBytes[1] & 0x80) != 0);
                bool _senIsCalibrable = ((byte)(_senDefRawBytes[1] & 0x20) != 0);
                _sensorConfig = _senDefRawBytes[2];
                _sensorByte = _senDefRawBytes[3];
                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"Descriptor: MeasureTypebyte0[{_measurementType}], Unit4,4[{_units}], smartbit[{_senIsSmart}], calibrablebit[{_senIsCalibrable}], sensorConfigbyte[{_sensorConfig}], _sensorByte[{_sensorByte}]");

                // Bit 0x20 of the config byte turns on scaling, and the LOCKED flag of the same
                // byte sets _lock without writing back to the device.
                bool _scaling = ((byte)(_sensorConfig & 0x20) != 0);
                _sensorConfigE = (SmartSensor_Config)(_sensorConfig & 0xff);
                _lock = ((_sensorConfigE & SmartSensor_Config.LOCKED) != 0);

                // Gain and offset are floats read from per-definition registers with a stride of
                // 4.
                base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_GAIN + 4 * _definitionIndex, out float _senGain, 0, 0);
                base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_OFFSET + 4 * _definitionIndex, out float _senOffset, 0, 0);
                // A NaN or negative gain is replaced by 1 (for example, -2.5 becomes 1). The
                // offset is passed on unchanged, and the NoTrigger update avoids writing the
                // values back.
                if (float.IsNaN(_senGain) || _senGain < 0) _senGain = 1;
                ScalingOption.UpdateSettingNoTrigger(_scaling, _senGain, _senOffset);

                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"SCALING: {_scaling}, GAIN: {_senGain}, OFFSET: {_senOffset}");

                // clamp-on does not have units. Field is blank
                if (MeasurementType == SmartSensor_Measurement_Types.CLAMP_ON)
                {
                    // Clamp-on sensors hide the advanced scaling, units, global unit, lock and
                    // scaling properties.
                    UserAdvancedScalingBrowsable(false);
                }
            }
            catch (Exception ex)
            {
                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Retrieve definition to show in UI selected description
        /// </summary>
        internal void RetrieveSensorSpaceInfo()
        {
            try
            {
                byte[] _senDesc = new byte[sizeof(ushort)];
                // The config and sensor bytes are read again here, so option decoding below uses
                // the current device values even when the definition was not re-read.
                base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex + 1, out _senDesc, sizeof(ushort), (byte)0);
                base.DeviceVM.UILogger.LogDebug("RetrieveDefinitions", $"Descriptor at {SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _definitionIndex + 1}: {_senDesc.ToEncodingString()}");

                _sensorConfig = _senDesc[0];
                _sensorByte = _senDesc[1];
                base.DeviceVM.UILogger.LogDebug("SensorViewModel", $"Descriptor: sensorConfigbyte[{_sensorConfig}], _sensorByte[{_sensorByte}]");

                // Each sensor owns a 128-register space block (256 bytes). For example, sensor 2
                // starts at SENSOR_0_SPACE + 256.
                int _spacemap2Reg = (int)SS_Modbus_Register.SENSOR_0_SPACE + (_sensorIndex << 7);
                // Reads up to 256 bytes, stopping at the ENDOFLIST escape code.
                var _rawdesc = PeldenorIOUtils.ReadToEnd(base.DeviceVM.Proxy, _spacemap2Reg, 256, String_Escape_Codes.ENDOFLIST);
                // An empty block, or one starting with byte 0 followed by 18, leaves every option
                // list as it was and returns.
                if (_rawdesc.Length == 0 || (_rawdesc[0] == 0 && _rawdesc[1] == 18))
                    return;
                base.DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", $"Sensor descriptor hex at {_spacemap2Reg}(length {_rawdesc.Length}): [{_rawdesc.ToHexString()}]");
                base.DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", $"Sensor descriptor encoding at [{(int)SS_Modbus_Register.SENSOR_0_SPACE + (_sensorIndex << 7)}]: [{_rawdesc.ToEncodingString(0, _rawdesc.Length)}]");

                int current = 0;

                // All four collections are cleared before parsing, so repeated calls rebuild them
                // rather than append to them.
                _listOfConfigurableOptions.Clear();
                _sensorRangeItems.Clear();
                _parameters.Clear();
                _calibrations.Clear();

                // Parses every section of the raw block into option definitions, using the config
                // and sensor bytes to decide what is selected.
                SmartSensorUtil.ReadNextSectionTillEnd(_rawdesc, current, _sensorConfig, _sensorByte, ref _listOfConfigurableOptions);

                // sensor parameters, these 4 parameters are predefined by the optional
                var _pdesc = IsParameterConfiguration();
                // Parameter definitions are pulled out before RefreshDynamicProperties filters
                // them from the option list.
                if (_pdesc != null && _pdesc.Count > 0)
                {
                    SensorParameterConfiguration(_spacemap2Reg, _pdesc);
                }

                // user calibration, this is for the given sensor measurement
                var _cadesc = CalibrationConfiguration();
                // Calibration definitions are read here, while they are still in the unfiltered
                // list.
                if (_cadesc != null && _cadesc.Count > 0)
                {
                    SensorCalibrationConfiguration(_cadesc);
                }

                // Current selections are read back only when the option sources were updated:
                // entry 0 gives the Type, and entries 1 to 3 give Option1 to Option3 decoded from
                // the sensor byte.
                if (RefreshDynamicProperties())
                {
                    if (_listOfConfigurableOptions.Count > 0) _type = _listOfConfigurableOptions[0].GetSelectedType();
                    if (_listOfConfigurableOptions.Count > 1) _option1 = _listOfConfigurableOptions[1].GetSelectedOption(_sensorByte);
                    if (_listOfConfigurableOptions.Count > 2) _option2 = _listOfConfigurableOptions[2].GetSelectedOption(_sensorByte);
                    if (_listOfConfigurableOptions.Count > 3) _option3 = _listOfConfigurableOptions[3].GetSelectedOption(_sensorByte);
                }
            }
            catch (Exception ex)
            {
                base.DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        public override bool RefreshDynamicProperties()
        {
            // The list is filtered first, permanently, so an option list made only of parameter
            // and calibration entries ends up empty and the method returns false.
            ConfigurableOptionsFiltered();
            if (_listOfConfigurableOptions == null || _listOfConfigurableOptions.Count <= 0) 
                return false;

            bool bValueChanged = false;
            // Also returns false when no option carries a non-empty name. Otherwise the first four
            // option definitions feed the four item sources, which pair in order with the Type,
            // Option1, Option2 and Option3 properties.
            if (_listOfConfigurableOptions.Where(op => op.Options.Count > 0).SelectMany(op => op.Options, (op, opp) => new { op, opp }).
                Where(b => !string.IsNullOrEmpty(b.opp.Name)).Select(b => b.opp).Count() <= 0)
                return bValueChanged;

            // select sensor definition (_sensorRangeItems), option1, option2 and option3
            return SmartSensorUtil.UpdateAvailableOptions(_listOfConfigurableOptions,
                new UserDefinedItemSource[] { _sensorRangeItems, new SensorOption1(), new SensorOption2(), new SensorOption3() },
                new string[] { "SensorRangeType", "Option1", "Option2", "Option3" }, _dynamicCustomTypeDescriptor);
        }
        #endregion Constructor(s)

        /// <summary>
        /// A given sensor name. Maximum length is 16 characters
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
          System.ComponentModel.Description("A given sensor name. Maximum length is 16 characters"),
          PropertyOrder(0)]
        public override string Name
        {
            get
            {
                return _sensorName;
            }
            set
            {
                // Empty input is ignored. Input is trimmed and cut to the current maximum; for
                // example, "  Boiler Return Temp  " with 16-byte names becomes "Boiler Return Te".
                if (string.IsNullOrEmpty(value)) return;
                value = value.Trim();
                if (value.Length > _currentNameMaxLength)
                {
                    value = value.Substring(0, _currentNameMaxLength);
                }
                // A name already used by any device input, this sensor's current name included, is
                // rejected without any write.
                if (base.DeviceVM.DeviceInputData.Where(qq => qq.Name.Equals(value)).Select(ss => ss).ToList().Count > 0)
                    return;

                // The live data collection is renamed before the device write, using the old name
                // as the key.
                base.DeviceVM.DeviceLiveDataCollection.UpdateSensorName(_sensorName, value);

                // The encoder pads or cuts the name to the full register width, and it is written
                // at the same per-sensor address the constructor read from.
                byte[] _rBytes = PeldenorEncoder.GetBytes(value, _currentNameMaxLength);
                base.DeviceVM.Proxy.Write((SS_Modbus_Register)(SS_Modbus_Register.SENSOR_NAMES + _currentNameMaxLength / 2 * _sensorIndex), _rBytes, (byte)0);

                // these are based upon firmware 2.0.6
                if (!Lock) Lock = true;

                // Setting Lock first writes the config byte with the LOCKED flag; the field then
                // updates and the device view refreshes.
                SetProperty(ref _sensorName, value);
                base.DeviceVM.RefreshData();
            }
        }

        public override IOCategory Category => IOCategory.Input;

        [Browsable(false)]
        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; }
        }

        /// <summary>
        /// The sensor measurement type.
        /// This is just a non-browsable viewer to monitor.
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
         System.ComponentModel.Description("The sensor measurement type"),
         System.ComponentModel.Browsable(false),
         PropertyOrder(2),
         DisplayName("Measurement Type")]
        public SmartSensor_Measurement_Types MeasurementType
        {
            get
            {
                return _measurementType;
            }
        }

        /// <summary>
        /// Same as above  MeasurementType, but for displaying 
        /// purpose, where we do not want to display it as the enum element id.
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
         System.ComponentModel.Description("The sensor measurement type"),
         PropertyOrder(2),
         DisplayName("Measurement Type")]
        public string MeasurementTypeDisplay
        {
            get 
            {
              // Clamp-on sensors show a fixed label; every other type shows the enum name.
              if (MeasurementType == SmartSensor_Measurement_Types.CLAMP_ON)
                  return "HANI Clamp";
              else
                 return _measurementType.ToString();
            }
        }

        /// <summary>
        /// Advanced scaling allow user-defined measurement conversion in unit and scaling.
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
         System.ComponentModel.Description("Advanced scaling allow user-defined measurement conversion in unit and scaling."),
        PropertyOrder(3),
         DisplayName("Advanced Scaling"),
        RefreshProperties(RefreshProperties.All)]
        public bool AdvancedScaling
        {
            get
            {
                return _advancedScaling;
            }
            set
            {
                // The new value is passed to every SetPropertyDisplayName call for the units,
                // global unit, scaling and lock properties, which RefreshProperties.All then
                // redraws.
                SetProperty(ref _advancedScaling, value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Units", "Unit", "Measurement units. can be any thing less than 4 characters", value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ApplyGlobalUnit", "Global Display Unit", "Apply SYNC global unit for the sensor for display", value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ScalingOption", "Scaling", "Allow user defined scale", value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Lock", "Lock", "This is primarily used to allow assigning alternate unit of measure strings in cases where " +
                                                                "internal Function Blocks apply soft sensor changes \r\nto the measured value or cases where the Scaling option is to be disabled.",value);
            }
        }

        public string GetUnits()
        {
            return _units;
        }

        /// <summary>
        /// Measurement units. can be any thing less than 4 
        /// characters, write a unit string to modbus. The maximum bytes is 4
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
         System.ComponentModel.Description("Measurement units. can be any thing less than 4 characters"),
         PropertyOrder(4),
         System.ComponentModel.Browsable(false)]
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                // Empty input is ignored and longer text is cut to 4 characters, for example
                // "kPa_g" becomes "kPa_".
                if (string.IsNullOrEmpty(value)) return;
                if (value.Length > unitMaxLength)
                {
                    value = value.Substring(0, unitMaxLength);
                }

                byte[] _rBytes = PeldenorEncoder.GetBytes(value, unitMaxLength);
                // The unit register stride is 4 per sensor channel, and Lock is set after the
                // write, as the name setter also does.
                base.DeviceVM.Proxy.Write((SS_Modbus_Register)(SS_Modbus_Register.SENSOR_0_UNITS + unitMaxLength * _sensorIndex), _rBytes, 0);

                // these are based upon firmware 2.0.6
                if (!Lock) Lock = true;

                SetProperty(ref _units, value);
            }
        }

        /// <summary>
        /// Apply SYNC global unit for the sensor for display
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
         System.ComponentModel.Description("Apply SYNC global unit for the sensor for display"),
         PropertyOrder(5),
         DisplayName("Global Display Unit"),
         System.ComponentModel.Browsable(false)]
        public bool ApplyGlobalUnit
        {
            get
            {
                return _applyGlobalUnit;
            }
            set
            {
                SetProperty(ref _applyGlobalUnit, value);
            }
        }

        /// <summary>
        /// The Lock bit allows ‘locking in’ the Descriptor during enumeration.
        /// For probe types, if during enumeration the same ‘type’ of probe is detected 
        /// in the same order of enumeration and the lock bit is set the descriptor is not 
        /// updated.This is primarily used to allow assigning alternate unit of measure strings
        /// in cases where internal Function Blocks apply soft sensor changes to the measured 
        /// value or cases where the Scaling option is to be disabled.
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
        System.ComponentModel.Description("The Locked bit allows ‘locking in’ the descriptor during enumeration. \r\n" +
                                           "For probe types, if during enumeration the same ‘type’ of probe is detected in the same order of enumeration and the lock bit is set the descriptor is not updated. \r\n" +
                                           "This is primarily used to allow assigning alternate unit of measure strings in cases where internal Function Blocks apply soft sensor changes \r\n" +
                                           "to the measured value or cases where the Scaling option is to be disabled."),
        PropertyOrder(6),
        System.ComponentModel.Browsable(false)]
        public bool Lock
        {
            get
            {
                return _lock;
            }
            set
            {
                // The device config byte is written before the field changes, so the device copy
                // and _sensorConfig move together.
                WriteSmartSensorConfiguration(value, SmartSensor_Config.LOCKED);
                SetProperty(ref _lock, value);
            }
        }

        /// <summary>
        /// Set only by the three-argument constructor; RetrieveDefinitions loads its scaling, gain
        /// and offset without triggering writes.
        /// </summary>
        [System.ComponentModel.Category("Sensor"),
        TypeConverter(typeof(ExpandableObjectConverter)),
        PropertyOrder(7),
        System.ComponentModel.Browsable(false)]
        public Scaling ScalingOption
        {
            get; set;
        }

        /// <summary>
        /// The installed temperature sensors range should be listed in this field
        /// The options are format by title, then each option on the device.
        /// SensorSetup object read up to the 128 bytes from the device for each installed sensor.  
        /// If the sensor does not provide information, option1 type options are initialized.
        /// Refer to the SensorSetup object note for additional information regarding the data.
        /// Byte 0 Option 1 Option Data Format: Select display setup  
        /// 0 = Option 1 Option 1: Select display setup
        ///     |-Option1 display A
        ///     |-Option1 display B
        /// </summary>
        [System.ComponentModel.Category("Device Range/Type"),
        PropertyOrder(8),
        DisplayName("Type"),
        System.ComponentModel.Description("Sensor ranges and types"),
        System.ComponentModel.Browsable(false),
        ItemsSource(typeof(Peldenor.UISupport.SensorRangeTypeItems))]
        public string SensorRangeType
        {
            get
            {
                return _type;
            }
            set
            {
                // Sets the field directly, blocks until the option bits are written, then re-reads
                // the definition and space so the option lists and selections match the device.
                _type = value;
                SetOptions().GetAwaiter().GetResult();
                RetrieveDefinitions();
                RetrieveSensorSpaceInfo();
            }
        }

        /// <summary>
        /// Sensor range options without setting option1.
        /// </summary>
        [Browsable(false)]
        public int SensorRangeCount
        {
            get
            {
                // With no type selected the count is 0, whatever the range items hold.
                if (!string.IsNullOrEmpty(SensorRangeType))
                    return _sensorRangeItems.Count();

                return 0;
            }
        }
        public override string Type
        {
            get { return MeasurementTypeDisplay; }
        }

        /// <summary>
        /// Install installed temperature sensors options.
        /// </summary>
        [Category("Sensor Settings"),
        PropertyOrder(9),
        DisplayName("Option1"),
        Browsable(false),
        System.ComponentModel.Description("Please consult the selected I/O in the user manual"),
        ItemsSource(typeof(SensorOption1))]
        public string Option1
        {
            get
            {
                return _option1;
            }
            set
            {
                // SetOptions is started without being awaited, so the register write runs on a
                // pool thread after the setter returns; Option2 and Option3 behave the same way.
                SetProperty(ref _option1, value, nameof(Option1));
                SetOptions();
            }
        }

        /// <summary>
        /// Install installed temperature sensors options.
        /// </summary>
        [Category("Sensor Settings"),
        PropertyOrder(10),
        DisplayName("Option2"),
        Browsable(false),
        System.ComponentModel.Description("Please consult the selected I/O in the user manual"),
        ItemsSource(typeof(SensorOption2))]
        public string Option2
        {
            get
            {
                return _option2;
            }
            set
            {
                SetProperty(ref _option2, value);
                SetOptions();
            }
        }

        /// <summary>
        /// Install installed temperature sensors options.
        /// </summary>
        [Category("Sensor Settings"),
        PropertyOrder(11),
        DisplayName("Option3"),
        Browsable(false),
        System.ComponentModel.Description("Please consult the selected I/O in the user manual"),
        ItemsSource(typeof(SensorOption3))]
        public string Option3
        {
            get
            {
                return _option3;
            }
            set
            {
                SetProperty(ref _option3, value);
                SetOptions();
            }
        }

        /// <summary>
        /// Sensor Parameters that are custom function
        /// </summary>
        [Category("Parameters"),
         PropertyOrder(12),
         DisplayName("Param0"),
         Browsable(false),
         Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param0
        {
            get => GetFormattedParameterValue("Param0", _param0);
            set
            {
                // The value is formatted through the matching parameter before comparison, so an
                // edit that rounds to the stored value does not mark the entry dirty.
                value = GetFormattedParameterValue("Param0", value);
                // _parameters is indexed by position, in the order SensorParameterConfiguration
                // added entries. It needs at least one entry here, or indexing throws; Param1 to
                // Param3 need two to four entries.
                if (_parameters[0].Value != value)
                {
                    _parameters[0].Value = value;
                    _parameters[0].IsDirty = true;
                }
                SetProperty(ref _param0, value, "Param0");
            }
        }

        /// <summary>
        /// Sensor Parameters that are custom function
        /// </summary>
        [Category("Parameters"),
         PropertyOrder(13),
         DisplayName("Param1"),
         Browsable(false),
         Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param1
        {
            get => GetFormattedParameterValue("Param1", _param1);
            set
            {
                value = GetFormattedParameterValue("Param1", value);
                if (_parameters[1].Value != value)
                {
                    _parameters[1].Value = value;
                    _parameters[1].IsDirty = true;
                }
                SetProperty(ref _param1, value, "Param1");
            }
        }

        /// <summary>
        /// Sensor Parameters that are custom function
        /// </summary>
        [Category("Parameters"),
         PropertyOrder(14),
         DisplayName("Param2"),
         Browsable(false),
         Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param2
        {
            get => GetFormattedParameterValue("Param2", _param2);
            set
            {
                value = GetFormattedParameterValue("Param2", value);
                if (_parameters[2].Value != value)
                {
                    _parameters[2].Value = value;
                    _parameters[2].IsDirty = true;
                }
                SetProperty(ref _param2, value, "Param2");
            }
        }

        /// <summary>
        /// Sensor Parameters that are custom function
        /// </summary>
        [Category("Parameters"),
         PropertyOrder(15),
         DisplayName("Param3"),
         Browsable(false),
         Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param3
        {
            get => GetFormattedParameterValue("Param3", _param3);
            set
            {
                value = GetFormattedParameterValue("Param3", value);
                if (_parameters[3].Value != value)
                {
                    _parameters[3].Value = value;
                    _parameters[3].IsDirty = true;
                }
                SetProperty(ref _param3, value, "Param3");
            }
        }

        [Browsable(false)]
        public int AlarmButtonFlag
        {
            get
            {
                return _alarmButtonFlag;
            }
            set
            {
                SetProperty(ref _alarmButtonFlag, value, "AlarmButtonFlag");
            }
        }

        /// <summary>
        /// Whether the sensor unit maps to a known global measurement type
        /// </summary>
        [Browsable(false)]
        public bool FoundGlobalSensorUnit
        {
            get
            {
                // Empty units never match; otherwise the unit is looked up under the standard type
                // mapped from MeasurementType.
                if (string.IsNullOrEmpty(_units))
                    return false;

                return !string.IsNullOrEmpty(MeasurementUtil.Instance.FindMeasurementTypeByUnit(_units, SmartSensorUIHelper.GetStandardMeasurementType(MeasurementType)));
            }
        }

        #region "Instance methods"

        public override string ToString()
        {
            return Name;
        }

        public int GetSensorIndex()
        {
            return _sensorIndex;
        }

        public bool SetHasAlarm(int alarmCount, int currentSensor)
        {
            // disable cursor clicking event, once we invoke the alarm config window.
            base.HasControl = false;
            // HasControl is cleared for every sensor called, but only the matching channel updates
            // its flag: count 0 gives 0, 3 gives 1, -1 gives 2.
            if (currentSensor == _sensorIndex)
            {
                // 0 = no alarm, 1 = alarm on, 2 = alarm triggered
                AlarmButtonFlag = alarmCount == 0 ? 0 : alarmCount > 0 ? 1 : 2;
                return true;
            }
            return false;
        }

        public void SetScaling(bool value)
        {
            // Sets or clears the scaling flag in the config byte and writes it at once.
            this.WriteSmartSensorConfiguration(value, SmartSensor_Config.APPLY_SCALING);
        }

        public void SetGain(float value)
        {
            // Gain and offset registers are written by channel number with a stride of 4, while
            // RetrieveDefinitions reads them by definition slot.
            base.DeviceVM.Proxy.Write((SS_Modbus_Register)(SS_Modbus_Register.SENSOR_0_GAIN + 4 * _sensorIndex), value, (byte)0);
        }

        public void SetOffset(float value)
        {
            base.DeviceVM.Proxy.Write((SS_Modbus_Register)(SS_Modbus_Register.SENSOR_0_OFFSET + 4 * _sensorIndex), value, (byte)0);
        }

        /// <summary>
        /// Store sensor desciptor back to device. 
        /// </summary>
        public async Task SetOptions()
        {
            // Builds the 16-bit descriptor from the current option selections and the config byte,
            // then writes it to the second register of this channel's definition.
            await Task.Run(() =>
            {
                // write sensor's option bits to the device at 
                ushort _newsensorDesc = SmartSensorUtil.GetSensorConfig(_listOfConfigurableOptions, new string[] { SensorRangeType, Option1, Option2, Option3 }, _sensorConfig);
                base.DeviceVM.Proxy.Write((int)SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _sensorIndex + 1, _newsensorDesc, (byte)0);
            }).ConfigureAwait(false);
        }

        public async Task ApplyParameters()
        {
            // 256 bytes for configuration setup and sensor data (sensor data value for the following parameters)
            int _spacemap2Reg = (int)SS_Modbus_Register.SENSOR_0_SPACE + (_sensorIndex << 7);
            // Parameter slots start at offset 96 of the space block, 8 registers each; the i-th
            // entry of _parameters goes to slot i.
            int _senPAddr1 = _spacemap2Reg + 96;

            foreach (var par in _parameters)
            {
                // Clean entries still advance the address, so later entries keep their slot.
                if (!par.IsDirty)
                {
                    _senPAddr1 += 8;
                    continue;
                }
                // Update FB in TEC, we need to convert the target temp to the "global"
                // unit first, apply it on UI in "temperature unit" and convert it back to
                // the from standard to "global".
                float virtualValue = par.Value;
                // Temperature values are converted from the selected global unit to the standard
                // unit only when the unit maps and ApplyGlobalUnit is set; otherwise the shown
                // value is written as is.
                if (par.Name.ToLower().Contains("temperature"))
                {
                    virtualValue = !FoundGlobalSensorUnit || !ApplyGlobalUnit ? virtualValue : MeasurementUtil.Instance.ConvertToStandard(virtualValue, "Temperature", GlobalSettings.Instance.UnitSelections["Temperature"], true);
                }
                // Only the value register of the slot is written; min, max and step are left
                // alone.
                base.DeviceVM.Proxy.Write(_senPAddr1, virtualValue, (byte)0);

                // for TARE setting, need to perform the taring function.
                if(par.Name.ToLower().Contains("tare "))
                    await Task.Delay(500);

                // Names containing "tare " wait 500 ms after the write before the next slot is
                // written.
                _senPAddr1 += 8;
            }
        }

        public void ApplyTARE()
        {
            // 256 bytes for configuration setup and sensor data (sensor data value for the following parameters)
            int _spacemap2Reg = (int)SS_Modbus_Register.SENSOR_0_SPACE + (_sensorIndex << 7);
            // Offset 96 + 24 is the value register of the fourth parameter slot (index 3); writing
            // 0 there is followed by a device refresh.
            int _senPAddr1 = _spacemap2Reg + 96 + 24;

            // user to device, perform TARE
            base.DeviceVM.Proxy.Write(_senPAddr1, 0f, (byte)0);
            base.DeviceVM.RefreshDevice();
        }

        public void OpenAlarm()
        {
            // Does nothing unless the device's current configuration view is a sensor configure
            // view; that view is then pointed at this sensor and opens the alarm editor.
            var _sv = (base.DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel);

            if (_sv == null)
                return;

            _sv.SelectedConfigurableViewModel = this;
            _sv.InvokeAlarmEditor();
        }

        internal bool IsCalibration()
        {
            return IsUserCalibration();
        }

        internal bool IsParameterCalibration()
        {
            return _parameters?.Count > 0;
        }

        internal bool IsUserCalibration()
        {
            return _calibrations?.Count > 0;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Write smart sensor configuration to specific sensor descriptor bits
        /// 
        ///  Option  Field               Meaning
        ///  0x80  Smart  **  set if sensor is smart (digital sensor with descriptor)
        ///  0x40  HighRes  **  set for high resolution temperature measurement options
        ///  0x00 bit 0x8000 is reserved for a synthesized sensor measurement function BLOCK  extended 14 bit precison
        ///  0x20  Calibrate  **  set for multipoint, thermistor, and RTD sensor calibration options
        ///  0-1F  measurement type value
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config">bit 0x8000 is reserved for a synthesized sensor measurement function BLOCK</param>
        private void WriteSmartSensorConfiguration(bool value, SmartSensor_Config config)
        {
            // Update sensor configuration in runtime
            _sensorConfig = value ? (byte)(_sensorConfig | (byte)config) : (byte)(_sensorConfig & ~(byte)config);
            // For example, with _sensorConfig 0x05 a flag worth 0x20 gives 0x25 when set and 0x05
            // when cleared. The pair of sensor byte and config byte is then written to the second
            // register of the definition.
            byte[] _rBytes = new byte[] { _sensorByte, _sensorConfig };
            base.DeviceVM.Proxy.Write((SS_Modbus_Register)(SS_Modbus_Register.SENSOR_0_DEFINITION + 4 * _sensorIndex + 1), _rBytes, 0);
        }

        /// <summary>
        /// format numeric up down value
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private float GetFormattedParameterValue(string paramName, float val)
        {
            // Uses the first parameter whose NonBrowsableName equals paramName; if none is found,
            // val comes back unchanged.
            var spar = this._parameters.Where(ss => ss.NonBrowsableName.Equals(paramName)).FirstOrDefault();
            if (spar != null)
            {
                return spar.GetFormattedValue(val);
            }
            return val;
        }

        /// <summary>
        /// List sensor custom options
        /// </summary>
        /// <returns></returns>
        internal IList<OptionDef> IsParameterConfiguration()
        {
            // Keeps the eight SENSOR_PARAMETER entries sorted by escape code; a null option list
            // gives null.
            return _listOfConfigurableOptions?.Where(qq =>
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_0) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_1) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_2) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_3) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_4) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_5) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_6) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_7)
                       ).OrderBy(oo => oo.EscapeCode).ToList();
        }

        /// <summary>
        /// List sensor interested options
        /// </summary>
        /// <returns></returns>
        internal IList<OptionDef> CalibrationConfiguration()
        {
            // Keeps the eight numbered USER_CALIBRATE entries plus the plain one, in parsed order.
            return _listOfConfigurableOptions?.Where(qq =>
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_1) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_2) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_3) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_4) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_5) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_6) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_7) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE)
                       ).ToList();
        }

        /// <summary>
        /// Determine does current sensor contain calibration
        /// </summary>
        /// <returns></returns>
        internal bool IsCalibrationConfiguration()
        {
            // Same match as CalibrationConfiguration, reduced to whether any entry exists; a null
            // list gives false.
            return _listOfConfigurableOptions?.Where(qq =>
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_1) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_2) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_3) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_4) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_5) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_6) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_7) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE)
                       ).ToList()?.Count > 0;
        }

        /// <summary>
        /// Refer to each sensor space map to processs the parameters
        /// </summary>
        /// <param name="spaceReg"></param>
        /// <param name="paramList"></param>
        private void SensorParameterConfiguration(int spaceReg, IList<OptionDef> paramList)
        {
            // read predefined extra 4 parameters for sensor customization
            int splen = paramList.Count;
            // Slots start at register spaceReg | 96 and take 8 registers each, holding four
            // 2-register floats: value, min, max and step.
            int senPAddr1 = spaceReg | 96; // option 3 offset has four custom functions
            for (int i = 0; i < splen; i++)
            {
                // value
                base.DeviceVM.Proxy.Read(senPAddr1, out float pval, 0, 0);
                // min
                base.DeviceVM.Proxy.Read(senPAddr1 + 2, out float pmin, 0, 0);
                // max
                base.DeviceVM.Proxy.Read(senPAddr1 + 4, out float pmax, 0, 0);
                // precision
                base.DeviceVM.Proxy.Read(senPAddr1 + 6, out float pstep, 0, 0);
                // The address moves forward even when a slot is then skipped, so slot i always
                // maps to definition i.
                base.DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", $"Sensor Param Data encoding at [{senPAddr1}]: Value({pval}), Min({pmin}), Max({pmax}), Step({pstep})");
                senPAddr1 += 8; // move to next page

                // A NaN min, max or step skips the slot, and no Parameter is created for it.
                if (!(float.IsNaN(pmin) || float.IsNaN(pmax) || float.IsNaN(pstep)))
                {
                    String_Escape_Codes escapeCode = paramList[i].EscapeCode;
                    // Only SENSOR_PARAMETER_0 to _3 map to the four Param fields; codes 4 to 7 are
                    // read but not kept.
                    switch (escapeCode)
                    {
                        case String_Escape_Codes.SENSOR_PARAMETER_0:
                            _param0 = SetDeviceParameter(paramList, "Param0", pval, pmin, pmax, pstep, i, escapeCode);
                            break;
                        case String_Escape_Codes.SENSOR_PARAMETER_1:
                            _param1 = SetDeviceParameter(paramList, "Param1", pval, pmin, pmax, pstep, i, escapeCode);
                            break;
                        case String_Escape_Codes.SENSOR_PARAMETER_2:
                            _param2 = SetDeviceParameter(paramList, "Param2", pval, pmin, pmax, pstep, i, escapeCode);
                            break;
                        case String_Escape_Codes.SENSOR_PARAMETER_3:
                            _param3 = SetDeviceParameter(paramList, "Param3", pval, pmin, pmax, pstep, i, escapeCode);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private float SetDeviceParameter(IList<OptionDef> paramList, string noName, float pval, float pmin, float pmax, float pstep,
                                         int paramSelected, String_Escape_Codes escapeCode)
        {
            // A definition without options creates no Parameter and returns the raw device value.
            if (paramList[paramSelected].Options.Count > 0)
            {
                var _p = ParameterFactory.Create(noName, paramList[paramSelected].Options[0].Name, pval, pmin, pmax, pstep, escapeCode.ToString());

                // update property grid members description
                bool tempzero = true;
                // A "target temperature" parameter is shown rounded to ipsoPrecision, or converted
                // to the global temperature unit when the unit maps and ApplyGlobalUnit is set,
                // and it passes false instead of true to the display-name call.
                if (_p.Name.ToLower().Contains("target temperature"))
                {
                    // for the temperature only
                    _p.Value = !FoundGlobalSensorUnit || !ApplyGlobalUnit ? (float)Math.Round(_p.Value, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(_p.Value, ipsoPrecision, "Temperature", 
                                                                                                                                                                    GlobalSettings.Instance.UnitSelections["Temperature"], true);
                    tempzero = false;
                }
                // Appending here sets the positional order that the Param setters and
                // ApplyParameters use.
                _parameters.Add(_p);
                // The display property is named by position in the parameter list, Param{i}, with
                // the parameter's text as its label and description.
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, $"Param{paramSelected}", _p.Name, _p.ToString(), tempzero);
                return _p.Value;
            }
            return pval;
        }

        /// <summary>
        /// Sensor calibration properties setup
        /// </summary>
        /// <param name="calList"></param>
        private void SensorCalibrationConfiguration(IList<OptionDef> calList)
        {
            // 256 bytes for configuration setup and sensor data (sensor data value for the following parameters)
            int calen = calList.Count;
            // User Calibration
            //|--Value
            //   |-8 points for value
            //|--Descriptor
            //   |-7 points for descriptor
            ushort cadd;
            // find the current sensor measurement type that mapping to its' synced unit name
            var _gmeasurementType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(Units, SmartSensorUIHelper.GetStandardMeasurementType(MeasurementType));

            // _gmeasurementType, found once above, picks the global unit used to convert every
            // calibration point below.
            for (int i = 0; i < calen; i++)
            {
                var escapeCode = calList[i].EscapeCode;
                // Entries that are not calibration points are skipped; a name entry sets the
                // header from its first option, or "User Calibration" when it has none.
                if ((escapeCode < String_Escape_Codes.USER_CALIBRATE_0 || escapeCode > String_Escape_Codes.USER_CALIBRATE_7) &&
                    escapeCode != String_Escape_Codes.USER_CALIBRATE)
                {
                    if (escapeCode == String_Escape_Codes.USER_CALIBRATION_NAME)
                    {
                        // keep the final calibration header name
                        _calibrationHeader = calList[i].Options.Count > 0 ? calList[i].Options[0].Name : "User Calibration";
                    }
                    continue;
                }

                // The low three bits of the escape code pick the 8-register slot after offset 96
                // of this channel's 128-register block. For example, bits 5 give offset 96 + 40.
                cadd = (ushort)((((ushort)escapeCode & 7) * 8) + (int)SS_Modbus_Register.SENSOR_0_SPACE + 96 + (_sensorIndex << 7));  // 128 * chan
                // dipslay value
                base.DeviceVM.Proxy.Read(cadd, out float pval, 0, 0);
                // min
                base.DeviceVM.Proxy.Read(cadd + 2, out float pmin, 0, 0);
                // max
                base.DeviceVM.Proxy.Read(cadd + 4, out float pmax, 0, 0);
                // precision
                base.DeviceVM.Proxy.Read(cadd + 6, out float pstep, 0, 0);

                // the step follows the sensor measurement precision
                float _stepvalue = SmartSensorUIHelper.GetUserParameterStep(ipsoPrecision);
                // The device step is replaced by the step derived from ipsoPrecision, so
                // calibration edits move in the sensor's own resolution.
                if (pstep != _stepvalue)
                {
                    pstep = _stepvalue;
                }

                // update property grid members description
                var calp = ParameterFactory.Create($"CalParam{i}", calList[i].Options[0].Name, pval, pmin, pmax, pstep, escapeCode.ToString());
                // Value, max and min are each rounded to ipsoPrecision, or converted to the global
                // unit under the same test that FoundGlobalSensorUnit and ApplyGlobalUnit drive;
                // the label comes from the entry's first option.
                calp.Value = !FoundGlobalSensorUnit || !ApplyGlobalUnit ? (float)Math.Round(calp.Value, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(calp.Value, ipsoPrecision, _gmeasurementType, GlobalSettings.Instance.UnitSelections[_gmeasurementType], true);
                calp.Max = !FoundGlobalSensorUnit || !ApplyGlobalUnit ? (float)Math.Round(calp.Max, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(calp.Max, ipsoPrecision, _gmeasurementType, GlobalSettings.Instance.UnitSelections[_gmeasurementType], true);
                calp.Min = !FoundGlobalSensorUnit || !ApplyGlobalUnit ? (float)Math.Round(calp.Min, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(calp.Min, ipsoPrecision, _gmeasurementType, GlobalSettings.Instance.UnitSelections[_gmeasurementType], true);
                _calibrations.Add(calp);
                base.DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", $"Sensor Param Data encoding at [{escapeCode.ToString()}]: Value({pval}), Min({pmin}), Max({pmax}), Step({pstep})");
            }
        }

        /// <summary>
        /// Avoid pages control with less not necessary parameters
        /// </summary>
        private void ConfigurableOptionsFiltered()
        {
            // Drops the 18 parameter, calibration and calibration-name codes so that only Type and
            // option definitions remain, and replaces the field with a new list.
            var opt = _listOfConfigurableOptions.Where(qq =>
                       !(qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_1) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_2) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_3) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_4) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_5) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_6) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_7) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATION_NAME) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_0) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_1) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_2) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_3) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_4) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_5) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_6) ||
                       qq.EscapeCode.Equals(String_Escape_Codes.SENSOR_PARAMETER_7))
                      ).Select(ss => ss).ToList();
            _listOfConfigurableOptions = opt;
        }

        private void GetSensorIPSOPrecision()
        {
            ushort _ipsoObjItemPrecision;
            base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_IPSO_PRECISION + (_sensorIndex << 7), out _ipsoObjItemPrecision, 0, 0);

            // The register holds a sign bit and a 15-bit magnitude: for example, 0x8002 gives -2,
            // and 0x0003 gives 3.
            if ((_ipsoObjItemPrecision & 0x8000) != 0)
            {
                ipsoPrecision = 0 - (_ipsoObjItemPrecision & 0x7fff);
            }
            else
            {
                ipsoPrecision = _ipsoObjItemPrecision;
            }
            // Negative precision becomes 1 and values above 5 become 5, so 0x8002 ends as 1, 7
            // ends as 5, and 0 stays 0.
            ipsoPrecision = ipsoPrecision < 0 ? 1 : ipsoPrecision > 5 ? 5 : ipsoPrecision;
        }

        private void SetMeasurementUnitsDisplay()
        {
            // Display units on device chart display
            GetDeviceIPSOObjectType();
        }

        private void GetDeviceIPSOObjectType()
        {
            // IPSO Objects Instance Resource ID for all supported Sensors on the device. 
            // This register contains the IPSO Object Instance ID for each of the 8 possible sensors on the module.  
            // For sensors that do not report standard IPSO Objects but for which there is a similar standard IPSO Object type (such as Thermocouple), the defined standard IPSO Object is reported as the objId (object type) for the object instance.

            // Sensor 1 resource
            // Sensor 2 resource        = (Sensor 1 resource + 4)
            // Sensor 3 resource        = (Sensor 1 resource + 8)
            // Sensor 4 resource        = (Sensor 1 resource + 12)
            // Sensor N resource        = (Sensor 1 resource + (N-1)*4 
            ushort _measuretype;
            // The IPSO object type register sits inside this channel's 128-register block.
            base.DeviceVM.Proxy.Read(SS_Modbus_Register.SENSOR_0_IPSO_OBJECTTYPE + (_sensorIndex << 7), out _measuretype, 0, 0);

            // make sure the type is one of the currently defined types
            if (Enum.IsDefined(typeof(IPSO_Object_Types), (IPSO_Object_Types)_measuretype))
            {
                Enum.TryParse(_measuretype.ToString(), out ipsoObjectType);
            }
            // An unknown type on a temperature-like sensor falls back to the IPSO temperature
            // object.
            if (ipsoObjectType == IPSO_Object_Types.Unknown && this.MeasureTemperature())
            {
                ipsoObjectType = IPSO_Object_Types.IPSO_TEMPERATURE;
            }
            base.DeviceVM.UILogger.LogError("SensorViewModel", $"The sensor IPSO Objects: {ipsoObjectType} !!");
        }

        private bool MeasureTemperature()
        {
            // Temperature, thermocouple, IR and RTD sensors count as temperature measurements.
            return MeasurementType == SmartSensor_Measurement_Types.TEMPERATURE || MeasurementType == SmartSensor_Measurement_Types.TC ||
                   MeasurementType == SmartSensor_Measurement_Types.IR || MeasurementType == SmartSensor_Measurement_Types.RTD;
        }

        private void UserAdvancedScalingBrowsable(bool browsable = true)
        {
            // Shows or hides the same five advanced-scaling properties together through the
            // dynamic descriptor.
            SmartSensorUtil.SetPropertyBrowsable(_dynamicCustomTypeDescriptor, "AdvancedScaling", browsable); 
            SmartSensorUtil.SetPropertyBrowsable(_dynamicCustomTypeDescriptor, "Units", browsable);
            SmartSensorUtil.SetPropertyBrowsable(_dynamicCustomTypeDescriptor, "ApplyGlobalUnit", browsable);
            SmartSensorUtil.SetPropertyBrowsable(_dynamicCustomTypeDescriptor, "Lock", browsable);
            SmartSensorUtil.SetPropertyBrowsable(_dynamicCustomTypeDescriptor, "ScalingOption", browsable);
        }
        #endregion
    }
}
