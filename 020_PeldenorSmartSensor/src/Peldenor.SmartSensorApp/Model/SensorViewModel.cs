/*
 * Presents one smart sensor of a device as an editable property-grid object and keeps it in step
 * with the device's registers through DeviceVM.Proxy. The full constructor reads the name, then
 * RetrieveDefinitions loads the descriptor (measurement type, units, precision, scaling, gain and
 * offset), and RetrieveSensorSpaceInfo reads and parses the sensor's descriptor page into option
 * sections, parameters and calibrations. Property setters write back to the device. Most of these
 * writes reuse the cached config and sensor bytes. The option list is shared state: parameter and
 * calibration sections must be pulled from it before RefreshDynamicProperties filters them out.
 * ScalingOption and the type descriptor must exist before RetrieveDefinitions and the parameter
 * setup run.
 */
using Newtonsoft.Json;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System.Diagnostics;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Policy;

namespace Peldenor.SmartSensor
{
    /// <summary>
    /// The CategoryOrder attributes fix the order of the grid sections, and
    /// ExpandableObjectConverter lets the sensor expand inline in a property grid.
    /// </summary>
    [DisplayName("Sensor")]
    [DefaultProperty("Name")]
    [CategoryOrder("Sensor", 1)]
    [CategoryOrder("Device Range/Type", 2)]
    [CategoryOrder("Sensor Settings", 3)]
    [CategoryOrder("Parameters", 4)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources",
                    KeyPrefix = "SensorViewModel_")]

    public class SensorViewModel : ConfigurableViewModel
    {
        const int nameMaxLength = 8;
        const int nameMaxLength16 = 16;
        /// <summary>
        /// Units are a fixed 4-byte field, and each sensor's units slot starts 4 addresses after
        /// the previous one: sensor 2 starts at comn_rgsSignalUnitsStart + 8.
        /// </summary>
        const int unitMaxLength = 4;
        /// <summary>
        /// Position of the sensor on the device. It addresses the name, units, gain, offset, config
        /// writes and the sensor's 128-address page.
        /// </summary>
        int _sensorIndex;
        /// <summary>
        /// Index of the descriptor definition used by the descriptor, gain and offset reads. A
        /// value of -1 makes RetrieveDefinitions return without reading.
        /// </summary>
        int _definitionIndex = -1;
        /// <summary>
        /// Cached copy of the config byte of the descriptor. Scaling is bit 0x20 and lock is bit
        /// 0x10. WriteSmartSensorConfiguration and SetOptions build their writes from this cache,
        /// so it must be loaded before either runs.
        /// </summary>
        byte _sensorConfig;
        /// <summary>
        /// Cached second option byte. It is passed to section parsing and to GetSelectedOption to
        /// decide which option is currently selected.
        /// </summary>
        byte _sensorByte;
        /// <summary>
        /// Config byte viewed as the SmartSensor_Config enum. Lock state is read from its 0x10 bit.
        /// </summary>
        SmartSensor_Config _sensorConfigE;
        int _currentNameMaxLength;
        /// <summary>
        /// Sections parsed from the sensor page. RetrieveSensorSpaceInfo refills it, and
        /// ConfigurableOptionsFiltered then replaces it with a new list that has no parameter,
        /// calibration or engineering-units sections.
        /// </summary>
        private List<OptionDef> _listOfConfigurableOptions;
        /// <summary>
        /// Item source behind the Input Range drop-down. SensorRangeCount counts its entries.
        /// </summary>
        internal SensorRangeTypeItems _sensorRangeItems;
        /// <summary>
        /// Parameters backing Param0..Param3, in the order SensorParameterConfiguration added them.
        /// The Param setters index this list by position, and ApplyParameters derives each write
        /// address from that position.
        /// </summary>
        internal List<Parameter> _parameters;
        /// <summary>
        /// Calibration parameters built by SensorCalibrationConfiguration. A non-empty list makes
        /// IsUserCalibration true.
        /// </summary>
        internal List<Parameter> _calibrations;
        /// <summary>
        /// Header text for the calibration list. It is assigned only inside
        /// SensorCalibrationConfiguration.
        /// </summary>
        internal string _calibrationHeader;
        /// <summary>
        /// Runtime type descriptor installed by the full constructor. SmartSensorUtil uses it to
        /// rename, describe and show or hide properties such as Units, Lock and Param0..Param3.
        /// </summary>
        public DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        /// <summary>
        /// Starts at the cast value 99999. GetDeviceIPSOObjectType tests for that same value to
        /// tell whether the device supplied a defined object type.
        /// </summary>
        [Browsable(false)]
        internal IPSO_Object_Types ipsoObjectType = (IPSO_Object_Types)99999;
        /// <summary>
        /// Number of decimal places used to round parameter and calibration values and to pick the
        /// calibration step. GetSensorIPSOPrecision keeps it between 0 and 5.
        /// </summary>
        [Browsable(false)]
        internal int ipsoPrecision = 1;

        /// <summary>
        /// Light constructor. It only sets up empty collections and loads the two option bytes,
        /// with the definition index equal to the sensor index. It does not install the type
        /// descriptor or ScalingOption, and it does not read the name or the definitions.
        /// </summary>
        public SensorViewModel(DeviceViewModel vm, int senIndex) : base(vm)
        {
            _sensorIndex = senIndex;
            _listOfConfigurableOptions = new List<OptionDef>();
            _sensorRangeItems = new SensorRangeTypeItems();
            _parameters = new List<Parameter>();
            _calibrations = new List<Parameter>();
            _definitionIndex = senIndex;
            _currentNameMaxLength = (base.DeviceVM.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_0_0_0) ? nameMaxLength : nameMaxLength16;
            try
            {
                //Get option bytes
                byte[] data = new byte[2];
                // Reads two bytes at the next address after the descriptor start. They are the
                // same config and sensor bytes that RetrieveDefinitions finds at offsets 2 and 3
                // of its 8-byte read.
                DeviceVM.Proxy.Read(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex + 1, out data, 2);
                // An empty but non-null result is retried once. If the retry is also empty,
                // data[0] throws and the catch block below logs it, leaving both bytes at zero.
                if (data != null && data.Length == 0)
                {
                    DeviceVM.Proxy.Read(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex + 1, out data, 2);
                    DeviceVM.UILogger.LogDebug("RetrieveDefinitions", "Descriptor is null.  Try again.");
                }
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", string.Format("Descriptor at {0}: {1}",
                    (Peldenor.Sensor.SmartSensor.SS_Modbus_Register)(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex + 1),
                    StringParser.ToEncodingString(data)));
                _sensorConfig = data[0];
                _sensorByte = data[1];
                DeviceVM.UILogger.LogDebug("SensorViewModel", string.Format("Descriptor: sensorConfigbyte[{0}], _sensorByte[{1}]",
                    _sensorConfig, _sensorByte));
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the object still exists with default descriptor
                // bytes.
                DeviceVM.UILogger.LogDebug($"{nameof(SensorViewModel)}", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Full constructor. The descriptor and ScalingOption are created before
        /// RetrieveDefinitions, because that method calls ScalingOption.UpdateSettingNoTrigger and
        /// the parameter setup renames properties through the descriptor.
        /// </summary>
        public SensorViewModel(DeviceViewModel vm, int senIndex, int defIndex) : base(vm)
        {
            _sensorIndex = senIndex;
            _listOfConfigurableOptions = new List<OptionDef>();
            _sensorRangeItems = new SensorRangeTypeItems();
            _parameters = new List<Parameter>();
            _calibrations = new List<Parameter>();
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            ScalingOption = new Scaling(this);
            _definitionIndex = defIndex;
            // A definition index of -1 leaves the sensor disabled and makes RetrieveDefinitions
            // skip its reads.
            if (_definitionIndex != -1)
                _isEnabled = true;
            _currentNameMaxLength = (base.DeviceVM.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_0_0_0) ? nameMaxLength : nameMaxLength16;
            //Get Sensor Name
            byte[] name = new byte[_currentNameMaxLength];
#pragma warning disable CS0618 // Type or member is obsolete
            // Each name slot starts half its byte length in addresses after the previous one. With
            // 16-byte names, sensor 2 reads from comn_ssUserTagsStart + 16.
            DeviceVM.Proxy.Read(comn_ssUserTagsStart + (_currentNameMaxLength/2 * _sensorIndex), out name, _currentNameMaxLength);
#pragma warning restore CS0618 // Type or member is obsolete
            var str = PeldenorEncoder.GetString(name);
            // A blank stored name falls back to "S" plus the index, for example "S3" for sensor 3.
            _sensorName = string.IsNullOrEmpty(str) ? $"S{_sensorIndex}" : str;
            // Definitions are loaded first, so units, measurement type and precision are known
            // before the space info rounds and converts the calibration values.
            RetrieveDefinitions();
            RetrieveSensorSpaceInfo();
        }

        string _sensorName;
        [Category("Sensor")]
        [Description("A given sensor name. Maximum length is 16 characters")]
        [PropertyOrder(0)]
        public override string Name
        {
            get { return _sensorName; }
            // Blank values are ignored and longer values are cut to the slot length. The order of
            // the steps below matters: the live data collection is renamed using the old
            // _sensorName before SetProperty overwrites it.
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                if (value.Length > _currentNameMaxLength)
                    value = value.Substring(0, _currentNameMaxLength);
                //could match others locked sensors
                var sensorNames = DeviceVM.DeviceInputData.Where(qq => qq.Name.Equals(value)).Select(ss => ss);
                // Any existing input with the same name blocks the change. This includes this
                // sensor itself, so re-entering the current name does nothing.
                if (sensorNames.ToList().Count > 0)
                    return;
                DeviceVM.DeviceLiveDataCollection.UpdateSensorName(_sensorName, value);
                // The name is encoded at the slot length, written to the sensor's name slot, and
                // stored locally before the device data is refreshed.
                byte[] name = PeldenorEncoder.GetBytes(value, _currentNameMaxLength);
                DeviceVM.Proxy.Write(comn_ssUserTagsStart + (_currentNameMaxLength / 2 * _sensorIndex), name);
                SetProperty(ref _sensorName, value);
                DeviceVM.RefreshData();
            }
        }


        /// <summary>
        /// Fixed category that marks this view model as a smart sensor.
        /// </summary>
        public override IOCategory Category
        {
            get { return IOCategory.SmartSensor; }
        }

        /// <summary>
        /// Hidden from the grid, while keeping the base enable behaviour.
        /// </summary>
        [Browsable(false)]
        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; }
        }

        /// <summary>
        /// Set only by RetrieveDefinitions, from byte 0 of the descriptor.
        /// </summary>
        SmartSensor_Measurement_Types _measurementType;
        [Category("Sensor")]
        [PropertyOrder(2)]
        [DisplayName("Measurement Type")]
        [Description("The sensor measurement type")]
        public SmartSensor_Measurement_Types MeasurementType => _measurementType;

        bool _advancedScaling;
        [Category("Sensor")]
        [PropertyOrder(3)]
        [DisplayName("Advanced Scaling")]
        [Description("Advanced scaling allow user-defined measurement conversion in unit and scaling.")]
        [RefreshProperties(RefreshProperties.All)]
        public bool AdvancedScaling
        {
            get { return _advancedScaling; }
            set
            {
                SetProperty(ref _advancedScaling, value);

                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Units", "Unit", "Measurement units. can be any thing less than 4 characters", value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "ScalingOption", "Scaling", "Allow user defined scale", value);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Lock", "Lock", "This is primarily used to allow assigning alternate unit of measure strings in cases where internal Function Blocks apply soft sensor changes \r\nto the measured value or cases where the Scaling option is to be disabled.", value);
            }
        }

        /// <summary>
        /// Returns the cached units without reading the device.
        /// </summary>
        public string GetUnits()
        {
            return _units;
        }

        string _units;
        [Category("Sensor")]
        [Description("Measurement units. can be any thing less than 4 characters")]
        [PropertyOrder(4)]
        [Browsable(false)]
        public string Units
        {
            get { return _units; }
            // Blank values are ignored and longer values are cut to 4 characters, so "mbarg"
            // becomes "mbar". The units are written to the device first. Lock is then set if it is
            // off, which writes the locked bit per the Lock description, and the local field is
            // updated last.
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                if (value.Length > unitMaxLength)
                    value = value.Substring(0, unitMaxLength);

                byte[] type = PeldenorEncoder.GetBytes(value, unitMaxLength);
                DeviceVM.Proxy.Write(comn_rgsSignalUnitsStart + (unitMaxLength * _sensorIndex), type);

                //By default, after changing unit, Lock unit will be set to true and update.
                if (!Lock)
                {
                    Lock = true;
                }
                SetProperty(ref _units, value);
            }
        }

        bool _lock;
        [Category("Sensor")]
        [PropertyOrder(5)]
        [Browsable(false)]
        [Description("The Locked bit allows ‘locking in’ the descriptor during enumeration. \r\n" +
            "For probe types, if during enumeration the same ‘type’ of probe is detected in the same order of enumeration and the lock bit is set the descriptor is not updated. \r\n" +
            "This is primarily used to allow assigning alternate unit of measure strings in cases where internal Function Blocks apply soft sensor changes \r\n" +
            "to the measured value or cases where the Scaling option is to be disabled.")]
        public bool Lock
        {
            get { return _lock; }
            // Every set writes the config byte to the device, even when the value has not changed,
            // and only then caches the new value.
            set
            {
                WriteSmartSensorConfiguration(value, SmartSensor_Config.Locked);
                SetProperty(ref _lock, value);
            }
        }

        /// <summary>
        /// Created only by the full constructor. It stays null after the light constructor.
        /// </summary>
        [Category("Sensor")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [PropertyOrder(6)]
        [Browsable(false)]
        public Scaling ScalingOption { get; set; }

        string _type;
        [Category("Device Range/Type")]
        [PropertyOrder(7)]
        [DisplayName("Input Range")]
        [Browsable(false)]
        [Description("Sensor ranges and types")]
        [ItemsSource(typeof(SensorRangeTypeItems))]
        public string SensorRangeType
        {
            get { return _type; }
            // _type is stored first because SetOptions reads SensorRangeType. The call blocks
            // until the option write has finished, so the definitions and the space info read back
            // afterwards reflect the new range. That read also resets _type from the device.
            set
            {
                _type = value;
                Task.Run(() => SetOptions()).Wait();
                RetrieveDefinitions();
                RetrieveSensorSpaceInfo();
            }
        }

        /// <summary>
        /// Reports 0 whenever no range type is selected, whatever the item source holds.
        /// </summary>
        [Browsable(false)]
        public int SensorRangeCount
        {
            get
            {
                if (!string.IsNullOrEmpty(SensorRangeType))
                    return _sensorRangeItems.Count();
                else
                    return 0;
            }
        }

        /// <summary>
        /// The getter always reports the measurement type. The setter still forwards to the base,
        /// but its value is not used by this getter.
        /// </summary>
        public override string Type
        {
            get
            {
                return MeasurementType.ToString();
            }
            set
            {
                base.Type = value;
            }
        }

        string _option1;
        [Category("Sensor Settings")]
        [PropertyOrder(8)]
        [DisplayName("Option1")]
        [ItemsSource(typeof(SensorOption1))]
        [Browsable(false)]
        [Description("Please consult the selected I/O in the user manual")]
        public string Option1
        {
            get { return _option1; }
            // Stores the selection, then starts SetOptions without awaiting it. SetOptions
            // recomputes the code from all four selections, and the setter returns before the
            // device write has finished.
            set
            {
                SetProperty(ref _option1, value);
                SetOptions();
            }
        }

        string _option2;
        [Category("Sensor Settings")]
        [PropertyOrder(9)]
        [DisplayName("Option2")]
        [ItemsSource(typeof(SensorOption2))]
        [Browsable(false)]
        [Description("Please consult the selected I/O in the user manual")]
        public string Option2
        {
            get { return _option2; }
            set
            {
                // Same flow as Option1: the full option code is rebuilt from all four selections.
                SetProperty(ref _option2, value);
                SetOptions();
            }
        }

        string _option3;
        [Category("Sensor Settings")]
        [PropertyOrder(10)]
        [DisplayName("Option3")]
        [ItemsSource(typeof(SensorOption3))]
        [Browsable(false)]
        [Description("Please consult the selected I/O in the user manual")]
        public string Option3
        {
            get { return _option3; }
            set
            {
                // Same flow as Option1 for the fourth section.
                SetProperty(ref _option3, value);
                SetOptions();
            }
        }

        float _param0;
        [Category("Parameters")]
        [PropertyOrder(11)]
        [DisplayName("Param0")]
        [Browsable(false)]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param0
        {
            // The getter formats through the Parameter whose NonBrowsableName is "Param0". If
            // there is none, for example before any parameters are loaded, it returns the raw
            // value.
            get { return GetFormattedParameterValue("Param0", _param0); }
            set
            {
                // The setter addresses _parameters[0] by position, so at least one parameter must
                // be loaded. The parameter is marked dirty only when the formatted value differs,
                // which lets ApplyParameters skip untouched entries.
                value = GetFormattedParameterValue("Param0", value);
                if (_parameters[0].Value != value)
                {
                    _parameters[0].Value = value;
                    _parameters[0].IsDirty = true;
                }
                SetProperty(ref _param0, value, "Param0");
            }
        }

        float _param1;
        [Category("Parameters")]
        [PropertyOrder(12)]
        [DisplayName("Param1")]
        [Browsable(false)]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param1
        {
            get { return GetFormattedParameterValue("Param1", _param1); }
            set
            {
                // Same pattern as Param0 for the parameter at list position 1.
                value = GetFormattedParameterValue("Param1", value);
                if (_parameters[1].Value != value)
                {
                    _parameters[1].Value = value;
                    _parameters[1].IsDirty = true;
                }
                SetProperty(ref _param1, value, "Param1");
            }
        }

        float _param2;
        [Category("Parameters")]
        [PropertyOrder(13)]
        [DisplayName("Param2")]
        [Browsable(false)]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param2
        {
            get { return GetFormattedParameterValue("Param2", _param2); }
            set
            {
                // Same pattern as Param0 for the parameter at list position 2.
                value = GetFormattedParameterValue("Param2", value);
                if (_parameters[2].Value != value)
                {
                    _parameters[2].Value = value;
                    _parameters[2].IsDirty = true;
                }
                SetProperty(ref _param2, value, "Param2");
            }
        }

        float _param3;
        [Category("Parameters")]
        [PropertyOrder(14)]
        [DisplayName("Param3")]
        [Browsable(false)]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Param3
        {
            get { return GetFormattedParameterValue("Param3", _param3); }
            set
            {
                // Same pattern as Param0 for the parameter at list position 3.
                value = GetFormattedParameterValue("Param3", value);
                if (_parameters[3].Value != value)
                {
                    _parameters[3].Value = value;
                    _parameters[3].IsDirty = true;
                }
                SetProperty(ref _param3, value, "Param3");
            }
        }

        /// <summary>
        /// Alarm state shown on the sensor's alarm button, as set by SetHasAlarm: 0 for none, 1 for
        /// a positive count, 2 for a negative count.
        /// </summary>
        int _alarmButtonFlag;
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
        /// Removes the parameter and calibration sections from the option list for good. Returns
        /// false when no remaining section has a named option. Otherwise it pairs sections 0 to 3
        /// by position with SensorRangeType and Option1 to Option3 and updates their item sources.
        /// RetrieveSensorSpaceInfo reads the current selections only when this returns true.
        /// </summary>
        public override bool RefreshDynamicProperties()
        {
            ConfigurableOptionsFiltered();
            // Sections without options or with only blank names do not count toward the check.
            if (_listOfConfigurableOptions?.Count > 0)
            {
                //filter out empty one
                if (_listOfConfigurableOptions.Where(op => op.Options.Count > 0).SelectMany(op => op.Options, (op, opp) => new { op, opp }).Where(b => !string.IsNullOrEmpty(b.opp.Name)).Select(b => b.opp).ToList().Count <= 0)
                    return false;
                UserDefinedItemSource[] _sensorOptions = { _sensorRangeItems,
                                                                  new SensorOption1(),
                                                                  new SensorOption2(),
                                                                  new SensorOption3() };
                string[] _sensorSelectedOptions = { "SensorRangeType", "Option1", "Option2", "Option3" };
                return SmartSensorUtil.UpdateAvailableOptions(_listOfConfigurableOptions, _sensorOptions, _sensorSelectedOptions, _dynamicCustomTypeDescriptor);
            }
            return false;
        }

        /// <summary>
        /// Decodes the 8-byte descriptor: byte 0 is the measurement type, byte 1 holds the smart
        /// (0x80) and calibrable (0x20) flags, which are only logged, bytes 2 and 3 are the config
        /// and sensor bytes, and bytes 4 to 7 are the units text. It then loads scaling, lock, gain
        /// and offset. Errors are logged, not thrown.
        /// </summary>
        public void RetrieveDefinitions()
        {
            if (_definitionIndex < 0)
                return;
            try
            {
                //Measurement type
                byte[] data = new byte[8];
                DeviceVM.Proxy.Read(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex, out data, 8);
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", string.Format("Descriptor at {0}: {1}",
                    (Peldenor.Sensor.SmartSensor.SS_Modbus_Register)(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex),
                   StringParser.ToEncodingString(data)));
                _measurementType = (SmartSensor_Measurement_Types)data[0];
                _units = StringParser.ToEncodingString(data, 4, 4, true);
                // Precision is read here, before RetrieveSensorSpaceInfo uses it to round
                // calibration values and pick their step.
                GetSensorIPSOPrecision();
                //SmartBit
                bool smartBit = (data[1] & 0x80) != 0;
                //CalibrableBit
                bool calibrableBit = (data[1] & 0x20) != 0;
                _sensorConfig = data[2];
                _sensorByte = data[3];
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", string.Format("Descriptor: MeasureTypebyte0[{0}], Unit4,4[{1}], smartbit[{2}], calibrablebit[{3}], sensorConfigbyte[{4}], _sensorByte[{5}]",
                    _measurementType, _units, smartBit, calibrableBit, _sensorConfig, _sensorByte));
                //sensor config
                bool scaling = (_sensorConfig & 0x20) != 0;
                _sensorConfigE = (SmartSensor_Config)(_sensorConfig & 0xff);
                _lock = ((int)_sensorConfigE & 0x10) != 0;
                //read gain and offset
                float gainV, offsetV;
                // Gain and offset use the definition index. SetGain and SetOffset write with the
                // sensor index.
                DeviceVM.Proxy.Read(comn_rgsGainStart + (comn_ssRegLen * _definitionIndex), out gainV);
                DeviceVM.Proxy.Read(comn_rgsOffsetStart + (comn_ssRegLen * _definitionIndex), out offsetV);
                // The gain is floored at 1.0, so NaN, 0 or 0.5 all become 1.0 before reaching
                // ScalingOption. The offset is passed as read.
                if (Single.IsNaN(gainV) || gainV < 1.0f)
                    gainV = 1.0f;
                ScalingOption.UpdateSettingNoTrigger(scaling, gainV, offsetV);
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", string.Format("SCALING: {0}, GAIN: {1}, OFFSET: {2}",
                    scaling, gainV, offsetV));
            }
            catch (Exception ex)
            {
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the sensor's descriptor page and rebuilds the option, range, parameter and
        /// calibration lists from it. Parameters and calibrations are extracted before
        /// RefreshDynamicProperties filters the list, since afterwards their sections are gone.
        /// </summary>
        internal void RetrieveSensorSpaceInfo()
        {
            try
            {
                //Get option bytes
                byte[] data = new byte[2];
                // The config and sensor bytes are read again here because SetOptions may just have
                // changed them.
                DeviceVM.Proxy.Read(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex + 1, out data, 2);
                DeviceVM.UILogger.LogDebug("RetrieveDefinitions", string.Format("Descriptor at {0}: {1}",
                    (Peldenor.Sensor.SmartSensor.SS_Modbus_Register)(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _definitionIndex + 1),
                    StringParser.ToEncodingString(data)));
                _sensorConfig = data[0];
                _sensorByte = data[1];
                DeviceVM.UILogger.LogDebug($"{nameof(SensorViewModel)}", string.Format("Descriptor: sensorConfigbyte[{0}], _sensorByte[{1}]",
                    _sensorConfig, _sensorByte));
                // Each sensor page is 128 addresses long, so sensor 2's page starts at
                // comn_ssRegistersStart + 256. At most 256 units are read, stopping at the
                // end-of-message escape code.
                int sensorPageIndex = comn_ssRegistersStart + (_sensorIndex << 7);
                var deviceSpace = PeldenorIOUtils.ReadToEnd(DeviceVM.Proxy, sensorPageIndex, 256, String_Escape_Codes.SS_ESC_END_OF_MESSAGE);
                // An empty page, or one that starts with the bytes 0x00 0x12, returns before the
                // lists are cleared, so the previously parsed data stays in place.
                if (deviceSpace.Length == 0 ||
                    (deviceSpace[0] == 0x00 && deviceSpace[1] == 0x12))
                    return;
                DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", string.Format("Sensor descriptor hex at {0}(length {1}): [{2}]",
                    sensorPageIndex, deviceSpace.Length, StringParser.ToHexString(deviceSpace)));
                DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", string.Format("Sensor descriptor encoding at [{0}]: [{1}]",
                    (comn_ssRegistersStart + (_sensorIndex << 7)), StringParser.ToEncodingString(deviceSpace, 0, deviceSpace.Length, false)));
                int nextSectionPos = 0;
                _listOfConfigurableOptions.Clear();
                _sensorRangeItems.Clear();
                _parameters.Clear();
                _calibrations.Clear();
                // Parsing starts at position 0 and uses the current config and sensor bytes. It
                // fills the option list passed by reference.
                SmartSensorUtil.ReadNextSectionTillEnd(deviceSpace, nextSectionPos, _sensorConfig, _sensorByte, ref _listOfConfigurableOptions);
                //check and set up parameters
                var paramList = IsParameterConfiguration();
                if (paramList != null && paramList.Count > 0)
                {
                    SensorParameterConfiguration(sensorPageIndex, paramList);
                }
                //User Calibration
                var calList = CalibrationConfiguration();
                if (calList != null && calList.Count > 0)
                {
                    SensorCalibrationConfiguration(calList);
                }
                //Sensor UI Configuration
                if (RefreshDynamicProperties())
                {
                    //sub-categoried into SensorOptions
                    if (_listOfConfigurableOptions.Count > 0)
                        _type = SmartSensorUtil.GetSelectedType(_listOfConfigurableOptions[0]);
                    if (_listOfConfigurableOptions.Count > 1)
                        _option1 = SmartSensorUtil.GetSelectedOption(_listOfConfigurableOptions[1], _sensorByte);
                    if (_listOfConfigurableOptions.Count > 2)
                        _option2 = SmartSensorUtil.GetSelectedOption(_listOfConfigurableOptions[2], _sensorByte);
                    if (_listOfConfigurableOptions.Count > 3)
                        _option3 = SmartSensorUtil.GetSelectedOption(_listOfConfigurableOptions[3], _sensorByte);
                }
            }
            catch (Exception ex)
            {
                DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", ex.Message + ",\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets lists and combo boxes show the sensor by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public int GetSensorIndex()
        {
            return _sensorIndex;
        }

        /// <summary>
        /// Clears HasControl on every call, whether or not the sensor matches. Only the sensor
        /// whose index equals currentSensor updates its flag: a count of 3 gives 1, 0 gives 0 and
        /// -1 gives 2. The return value tells the caller whether this was the matching sensor.
        /// </summary>
        public bool SetHasAlarm(int alarmCount, int currentSensor)
        {
            HasControl = false;
            if (currentSensor == _sensorIndex)
            {
                AlarmButtonFlag = (alarmCount == 0) ? 0 : (alarmCount > 0) ? 1 : 2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets or clears the scaling bit in the cached config byte and writes it.
        /// </summary>
        public void SetScaling(bool value)
        {
            WriteSmartSensorConfiguration(value, SmartSensor_Config.Scaling);
        }

        /// <summary>
        /// Writes the gain float at this sensor's stride of comn_ssRegLen from comn_rgsGainStart.
        /// </summary>
        public void SetGain(float value)
        {
            DeviceVM.Proxy.Write(comn_rgsGainStart + (comn_ssRegLen * _sensorIndex), value);
        }

        /// <summary>
        /// Writes the offset float at this sensor's stride from comn_rgsOffsetStart.
        /// </summary>
        public void SetOffset(float value)
        {
            DeviceVM.Proxy.Write(comn_rgsOffsetStart + (comn_ssRegLen * _sensorIndex), value);
        }

        /// <summary>
        /// Builds the option code from the current range and option selections plus the cached
        /// config byte. It writes the result to the address after the descriptor start on a
        /// thread-pool thread.
        /// </summary>
        public async Task SetOptions()
        {
            await Task.Run(() =>
            {
                var codes = SmartSensorUtil.GetSensorConfig(_listOfConfigurableOptions, new string[] { SensorRangeType, Option1, Option2, Option3 }, _sensorConfig);
                DeviceVM.Proxy.Write(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _sensorIndex + 1, codes);
            });
        }

        /// <summary>
        /// Parameter values start 96 addresses into the sensor's page, with 8 addresses per
        /// parameter. For sensor 1 the first is at comn_ssRegistersStart + 224 and the second at +
        /// 232. Clean entries still advance the address, so each write stays lined up with its list
        /// position. Dirty flags are not cleared here.
        /// </summary>
        public async Task ApplyParameters()
        {
            var usParamStartAddr = comn_ssRegistersStart + _sensorIndex * 128;
            int usParamAddr = usParamStartAddr + 96;
            foreach (var param in _parameters)
            {
                if (!param.IsDirty)
                {
                    usParamAddr += 8;
                    continue;
                }
                float setValue = param.Value;
                if (param.Name.ToLower().Contains("temperature"))
                {
                    // Temperature parameters are converted from the user's selected temperature
                    // unit back to the standard unit, but only when the sensor's units are
                    // recognised.
                    setValue = FoundGlobalSensorUnit ? MeasurementUtil.Instance.ConvertToStandard(setValue, "Temperature", PeldenorSFGlobalSettings.Instance.UnitSelections["Temperature"], true) : setValue;
                }
                DeviceVM.Proxy.Write(usParamAddr, setValue);
                // After writing a parameter whose name contains "tare ", the method waits 500 ms
                // before the next write.
                if (param.Name.ToLower().Contains("tare "))
                {
                    await Task.Delay(500);
                }
                usParamAddr += 8;
            }
        }

        /// <summary>
        /// Writes 0 to the calibration address at offset 24 of this sensor's calibration area, then
        /// refreshes the whole device. Offset 24 is the address SensorCalibrationConfiguration
        /// computes for a code whose low three bits are 3.
        /// </summary>
        public void ApplyTARE()
        {
            var tareReg = comn_ssCalParamStart + (_sensorIndex << 7) + 24;
            DeviceVM.Proxy.Write(tareReg, 0f);
            DeviceVM.RefreshDevice();
        }

        /// <summary>
        /// Open GUI for sensor alarms
        /// </summary>
        public void OpenAlarm()
        {
            // Does nothing unless the current configuration view is a SensorConfigureViewModel.
            // Otherwise this sensor is selected first, so the alarm editor opens for it.
            SensorConfigureViewModel mySensorConfigureVM = DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
            if (mySensorConfigureVM == null) return;
            mySensorConfigureVM.SelectedConfigurableViewModel = this;
            mySensorConfigureVM.InvokeAlarmEditor();
        }

        /// <summary>
        /// Counts only user calibration entries, not parameters.
        /// </summary>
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

        /// <summary>
        /// Sets or clears the given bit in the cached config byte, then writes the sensor byte and
        /// the config byte. For example, clearing bit 0x10 from 0x30 leaves 0x20. Lock and
        /// SetScaling both go through here, so each builds on the bits set by the other.
        /// </summary>
        private void WriteSmartSensorConfiguration(bool value, SmartSensor_Config config)
        {
            _sensorConfig = value ? _sensorConfig |= (byte)config : _sensorConfig &= (byte)~(byte)config;
            byte[] data = new byte[] { _sensorByte, _sensorConfig };
            DeviceVM.Proxy.Write(comn_rgsDescrSizesRangeTypeStart + comn_ssRegLen * _sensorIndex + 1, data);
        }

        /// <summary>
        /// True only when units are set and the measurement utility finds a measurement type for
        /// them within the standard type mapped from MeasurementType. It decides whether values are
        /// unit-converted or only rounded.
        /// </summary>
        [Browsable(false)]
        public bool FoundGlobalSensorUnit
        {
            get
            {
                if (string.IsNullOrEmpty(_units))
                    return false;
                if (!string.IsNullOrEmpty(MeasurementUtil.Instance.FindMeasurementTypeByUnit(_units, SmartSensorUIHelper.GetStandardMeasurementType(MeasurementType))))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Looks up the parameter by its hidden name and lets it format the value. Returns the
        /// input unchanged when there is no match.
        /// </summary>
        private float GetFormattedParameterValue(string paramName, float val)
        {
            Parameter param = _parameters
                                .Where(ss => ss.NonBrowsableName.Equals(paramName))
                                .FirstOrDefault();
            if (param != null)
            {
                return param.GetFormattedValue(val);
            }
            return val;
        }

        /// <summary>
        /// Sections for parameters 1 to 8. Only meaningful before ConfigurableOptionsFiltered has
        /// run, and returns null if the list is null.
        /// </summary>
        internal IList<OptionDef> IsParameterConfiguration()
        {
            return _listOfConfigurableOptions?.Where(qq =>
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_1) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_2) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_3) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_4) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_5) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_6) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_7) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_8)).ToList();
        }

        /// <summary>
        /// Sections for sensor calibrations 1 to 8 plus user parameter calibration. Like the
        /// parameter query, it finds nothing once the list has been filtered.
        /// </summary>
        internal IList<OptionDef> CalibrationConfiguration()
        {
            return _listOfConfigurableOptions?.Where(qq =>
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_1) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_2) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_3) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_4) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_5) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_6) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_7) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_8) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_USER_PARAMETER_CALIBRATION)).ToList();
        }

        /// <summary>
        /// Same predicate as CalibrationConfiguration, returned as a yes/no answer.
        /// </summary>
        internal bool IsCalibrationConfiguration()
        {
            return _listOfConfigurableOptions?.Where(qq =>
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_1) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_2) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_3) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_4) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_5) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_6) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_7) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_8) ||
                qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_USER_PARAMETER_CALIBRATION)
                ).ToList()?.Count > 0;
        }

        /// <summary>
        /// Starts at the page address combined by bitwise OR with comn_ssUserParamStart. Each
        /// parameter takes 8 addresses: value, minimum, maximum and step at +0, +2, +4 and +6. The
        /// address advances even when a parameter is skipped for NaN limits. Only the parameter 1
        /// to 4 codes map to Param0 to Param3; the others are read and dropped.
        /// </summary>
        private void SensorParameterConfiguration(int spaceReg, IList<OptionDef> paramList)
        {
            int usParamAddr = spaceReg | (int)SS_Modbus_Register.comn_ssUserParamStart;
            float pval, pmin, pmax, pstep;
            for (int a = 0; a < paramList.Count; a++)
            {
                //read 8 bytes of param info
                DeviceVM.Proxy.Read(usParamAddr, out pval);
                DeviceVM.Proxy.Read(usParamAddr + 2, out pmin);
                DeviceVM.Proxy.Read(usParamAddr + 4, out pmax);
                DeviceVM.Proxy.Read(usParamAddr + 6, out pstep);
                DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", string.Format("Sensor Param Data encoding at [{0}]: Value({1}), Min({2}), Max({3}), Step({4})",
                    usParamAddr, pval, pmin, pmax, pstep));
                usParamAddr += 8;
                if (!(Single.IsNaN(pmin) || Single.IsNaN(pmax) || Single.IsNaN(pstep)))
                {
                    switch (paramList[a].EscapeCode)
                    {
                        case String_Escape_Codes.SS_ESC_PARAMETER_1:
                            _param0 = SetDeviceParameter(paramList, "Param0", pval, pmin, pmax, pstep, a, String_Escape_Codes.SS_ESC_PARAMETER_1);
                            break;
                        case String_Escape_Codes.SS_ESC_PARAMETER_2:
                            _param1 = SetDeviceParameter(paramList, "Param1", pval, pmin, pmax, pstep, a, String_Escape_Codes.SS_ESC_PARAMETER_2);
                            break;
                        case String_Escape_Codes.SS_ESC_PARAMETER_3:
                            _param2 = SetDeviceParameter(paramList, "Param2", pval, pmin, pmax, pstep, a, String_Escape_Codes.SS_ESC_PARAMETER_3);
                            break;
                        case String_Escape_Codes.SS_ESC_PARAMETER_4:
                            _param3 = SetDeviceParameter(paramList, "Param3", pval, pmin, pmax, pstep, a, String_Escape_Codes.SS_ESC_PARAMETER_4);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sections without options keep the raw device value and create no Parameter. Otherwise
        /// the first option's name becomes the parameter name. The grid property renamed is "Param"
        /// plus the position in paramList, not the escape code.
        /// </summary>
        private float SetDeviceParameter(IList<OptionDef> paramList, string noName, float pval, float pmin, float pmax, float pstep, int paramSelected, String_Escape_Codes escapeCode)
        {
            if (paramList[paramSelected].Options.Count > 0)
            {
                Parameter param = ParameterFactory.Create(noName, paramList[paramSelected].Options[0].Name, pval, pmin, pmax, pstep, escapeCode.ToString());
                var useNative = true;
                // Target temperature values are rounded to the precision, or converted into the
                // user's temperature unit when the units are recognised. They are then shown
                // without the native display.
                if (param.Name.ToLower().Contains("target temperature"))
                {
                    param.Value = !FoundGlobalSensorUnit ? (float)Math.Round(param.Value, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(param.Value, ipsoPrecision, "Temperature", PeldenorSFGlobalSettings.Instance.UnitSelections["Temperature"], true);
                    useNative = false;
                }
                _parameters.Add(param);
                SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, string.Format("Param{0}", paramSelected), param.Name, param.ToString(), useNative);
                return param.Value;
            }
            return pval;
        }

        /// <summary>
        /// The calibration address is (code &amp; 7) * 8 plus comn_ssCalParamStart plus the
        /// sensor's 128-address page. A code with low bits 2 on sensor 1 reads at
        /// comn_ssCalParamStart + 16 + 128. The device's step is replaced by the precision-based
        /// user step, and value, minimum and maximum are rounded or unit-converted like target
        /// temperature.
        /// </summary>
        private void SensorCalibrationConfiguration(IList<OptionDef> calList)
        {
            ushort usCalAddr;
            float pval, pmin, pmax, pstep;
            //find measurement type by unit from the 7 standard measurement types
            string measurementType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(Units, SmartSensorUIHelper.GetStandardMeasurementType(MeasurementType));
            for (int a = 0; a < calList.Count; a++)
            {
                var var = calList[a].EscapeCode;
                if (!(var == String_Escape_Codes.SS_ESC_USER_PARAMETER_CALIBRATION || (var >= String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_1 && var <= String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_8)))
                {
                    // Codes that are not calibrations are skipped. An engineering-units section
                    // only sets the header, falling back to "User Calibration" when it has no
                    // options.
                    if (var == String_Escape_Codes.SS_ESC_ENGINEERING_UNITS)
                        _calibrationHeader = calList[a].Options.Count > 0 ? calList[a].Options[0].Name : "User Calibration";
                    continue;
                }
                usCalAddr = (ushort)((((ushort)var & 7) * 8) + comn_ssCalParamStart + (_sensorIndex << 7));
                DeviceVM.Proxy.Read(usCalAddr, out pval);
                DeviceVM.Proxy.Read(usCalAddr + 2, out pmin);
                DeviceVM.Proxy.Read(usCalAddr + 4, out pmax);
                DeviceVM.Proxy.Read(usCalAddr + 6, out pstep);
                float pstepUser = SmartSensorUIHelper.GetUserParameterStep(ipsoPrecision);
                if (pstep != pstepUser)
                    pstep = pstepUser;
                Parameter cal = ParameterFactory.Create(string.Format("CalParam{0}", a), calList[a].Options[0].Name, pval, pmin, pmax, pstep, var.ToString());
                cal.Value = !FoundGlobalSensorUnit ? (float)Math.Round(cal.Value, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(cal.Value, ipsoPrecision, measurementType, PeldenorSFGlobalSettings.Instance.UnitSelections[measurementType], true);
                cal.Max = !FoundGlobalSensorUnit ? (float)Math.Round(cal.Max, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(cal.Max, ipsoPrecision, measurementType, PeldenorSFGlobalSettings.Instance.UnitSelections[measurementType], true);
                cal.Min = !FoundGlobalSensorUnit ? (float)Math.Round(cal.Min, ipsoPrecision) : MeasurementUtil.Instance.ConvertToSpecified(cal.Min, ipsoPrecision, measurementType, PeldenorSFGlobalSettings.Instance.UnitSelections[measurementType], true);
                _calibrations.Add(cal);
                DeviceVM.UILogger.LogDebug("RetrieveSensorSpaceInfo", $"Sensor Param Data encoding at [{var.ToString()}]: Value({pval}), Min({pmin}), Max({pmax}), Step({pstep})");
            }
        }

        /// <summary>
        /// Replaces the shared list with a new one that has no calibration, engineering-units or
        /// parameter sections. Running it again removes nothing more.
        /// </summary>
        private void ConfigurableOptionsFiltered()
        {
            var tmpList = _listOfConfigurableOptions.Where(qq =>
                !(qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_USER_PARAMETER_CALIBRATION) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_1) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_2) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_3) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_4) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_5) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_6) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_7) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_SENSOR_CALIBRATION_8) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_ENGINEERING_UNITS) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_1) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_2) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_3) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_4) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_5) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_6) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_7) ||
                  qq.EscapeCode.Equals((String_Escape_Codes)String_Escape_Codes.SS_ESC_PARAMETER_8))
                ).Select(ss => ss).ToList();
            _listOfConfigurableOptions = tmpList;
        }

        /// <summary>
        /// Reads the 16-bit precision word at the sensor's 128-address stride. Bit 15 is the sign
        /// and the low 15 bits are the magnitude, so 0x0003 gives 3 and 0x8002 gives -2. A negative
        /// result is then forced to 1, not 0, and anything above 5 becomes 5.
        /// </summary>
        void GetSensorIPSOPrecision()
        {
            ushort prec;
#pragma warning disable CS0618 // Type or member is obsolete
            DeviceVM.Proxy.Read(SS_Modbus_Register.comn_rgsSizePrecision + (_sensorIndex << 7), out prec);
#pragma warning restore CS0618 // Type or member is obsolete
            //bit 15 (the highest bit of 16-bits number) - sign bit
            if ((prec & 0x8000) != 0)
            {
                ipsoPrecision = 0 - (prec & 0x7fff);
            }
            else
            {
                ipsoPrecision = prec;
            }
            //Should be 0 ~ 5
            ipsoPrecision = ipsoPrecision < 0 ? 1 : ipsoPrecision > 5 ? 5 : ipsoPrecision;
        }

        /// <summary>
        /// Only fetches the object type through GetDeviceIPSOObjectType.
        /// </summary>
        void SetMeasurementUnitsDisplay()
        {
            //Fetch IPSO object Type from the sensor
            GetDeviceIPSOObjectType();
        }

        /// <summary>
        /// The object type is read at a stride of 2 per sensor. Only values defined in
        /// IPSO_Object_Types replace the field, so an unknown value leaves the earlier setting. If
        /// the field still holds the starting value and the measurement includes temperature, it
        /// becomes OT_TEMPERATURE.
        /// </summary>
        void GetDeviceIPSOObjectType()
        {
            ushort ipsoobj = 0;
#pragma warning disable CS0618 // Type or member is obsolete
            DeviceVM.Proxy.Read(SS_Modbus_Register.comn_rgsSizeIPSOObject + (_sensorIndex << 1), out ipsoobj);
#pragma warning restore CS0618 // Type or member is obsolete
            if (Enum.IsDefined(typeof(IPSO_Object_Types), (IPSO_Object_Types)ipsoobj))
                Enum.TryParse(ipsoobj.ToString(), out ipsoObjectType);
            if (ipsoObjectType == (IPSO_Object_Types)99999 && MeasureTemperature())
                ipsoObjectType = IPSO_Object_Types.OT_TEMPERATURE;
            DeviceVM.UILogger.LogError($"{nameof(SensorViewModel)}", $"The sensor IPSO Objects: {ipsoObjectType} !!");
        }

        /// <summary>
        /// Counts four measurement types as temperature-bearing: RH with temperature, area velocity
        /// with RH and temperature, pressure with PT100 temperature, and plain temperature.
        /// </summary>
        private bool MeasureTemperature()
        {
            return MeasurementType.Equals(SmartSensor_Measurement_Types.MT_RH_TEMPERATURE) ||
                MeasurementType.Equals(SmartSensor_Measurement_Types.MT_AREA_VELOCITY_HFT_RH_TEMPERATURE) ||
                MeasurementType.Equals(SmartSensor_Measurement_Types.MT_PRESSURE_TEMPERATURE_PT100)||
                MeasurementType.Equals(SmartSensor_Measurement_Types.MT_TEMPERATURE) ;
        }
    }
}
