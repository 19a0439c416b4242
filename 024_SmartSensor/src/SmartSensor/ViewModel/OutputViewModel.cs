/*
 * Presents one device output as an editable property-grid object whose values live in device
 * registers read and written through DeviceVM.Proxy. The constructor calls RetrieveOutputs, which
 * loads the name, value, configuration word and option list and then shows or hides properties
 * through the dynamic type descriptor. Each setter writes straight to the output's registers; the
 * type, option and mapping setters then call DeviceVM.Init and switch back to the "Outputs" view.
 * Mapping ties an output to an input sensor, and scaling limits are converted between that
 * sensor's display unit and its standard unit. UserParameter, a small named value with a display
 * name, sits alongside.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.SmartSensor
{
  /// <summary>
  /// Every per-output register block below is addressed as a base plus a stride times _outputIndex,
  /// so this one field selects the output's slice of each block.
  /// </summary>
  [ClassResource(BaseName = "DynamicTypeDescriptorApp.Properties.Resources", KeyPrefix = "SensorViewModel_")]
  [CategoryOrder("Device Output", 0)]
  [CategoryOrder("Device Output Range/Type", 1)]
  [CategoryOrder("Output Configuration", 2)]
  [CategoryOrder("Output Mapping", 3)]
  [DisplayName("Output")]
  [DefaultProperty("Name")]
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class OutputViewModel : ConfigurableViewModel
  {
    #region Private members

    private const int nameMaxLength = 8;
    private const int nameMaxLength16 = 16;
    internal int _outputIndex;
    /// <summary>
    /// Set from bit 15 of the configuration word in RetrieveOutputs and by the MappingItem setter;
    /// while true, RefreshDynamicProperties re-reads the scaling limits.
    /// </summary>
    internal bool IsOutputMapped;

    private const string _dutyCycleName = "Duty Cycle(%)";
    private const string _angularTravel = "Angular Travel(%)";
    private const string _dutyCycleDescription = "Output value from 0 to 100";

    private int _currentNameMaxLength;
    private byte _outputDeviceByte;
    private SmartSensor_Output_Types _outputType;
    /// <summary>
    /// Raw configuration word captured only by RetrieveOutputs and read only by IsOutputRangemA.
    /// </summary>
    private ushort _currentOutputConfig;

    private DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

    private string _outputName;
    private string _value;
    private string _valueCollection;
    private string _type;
    private string _option1;
    private string _option2;
    private string _option3;
    private float _inputMin;
    private float _inputMax;
    private int _controlButtonFlag;

    /// <summary>
    /// Option sections parsed from the device: entry 0 holds the type, and entries 1 to 3 hold the
    /// options in the same order as the item sources in RefreshDynamicProperties.
    /// </summary>
    private List<OptionDef> _listOfOptions;
    /// <summary>
    /// "0" means not mapped; "1" to "4" are one-based mapping table indices.
    /// </summary>
    private string _mappingItem = "0";
    #endregion
    public OutputViewModel(DeviceViewModel vm, int index) : base(vm)
    {
      this._outputIndex = index;
      // Installed before RetrieveOutputs runs, because every visibility change made there goes
      // through this descriptor.
      _dynamicCustomTypeDescriptor =
           ProviderInstaller.Install(this);

      _isEnabled = true;
      _listOfOptions = new List<OptionDef>();
      _currentNameMaxLength = DeviceVM.DeviceVersion < VersionManager.SmartSensorSupportedCoreVersion3_0_0_0 ? nameMaxLength : nameMaxLength16;
      RetrieveOutputs();
    }

    #region Properties
    [Browsable(false)]
    public override bool IsEnabled
    {
      get
      {
        return base.IsEnabled;
      }
    }


    [Category("Device Output")]
    [PropertyOrder(0)]
    [Description("A given output name. Maximum length is 16 characters")]
    public override string Name
    {
      get { return _outputName; }
      set
      {
        // Null or empty input is ignored: the previous name stays and nothing is written.
        if (string.IsNullOrEmpty(value))
        {
          return;
        }

        // Trim, then truncate. With an 8-character limit, "  Heater Relay " becomes "Heater R".
        value = value.Trim();
        if (value.Length > _currentNameMaxLength)
        {
          value = value.Substring(0, _currentNameMaxLength);
        }
        byte[] outputNameBytes = PeldenorEncoder.GetBytes(value, _currentNameMaxLength);

        // Each name takes width/2 registers, so with 16 characters output 2 starts at 0xF720 + 8*2
        // = 0xF730. RetrieveOutputs reads from the same address.
        DeviceVM.Proxy.Write((SS_Modbus_Register)(0xF720 + (_currentNameMaxLength / 2) * _outputIndex), outputNameBytes);

        SetProperty(ref _outputName, value);
      }
    }

    [Browsable(false)]
    public override IOCategory Category
    {
      get { return IOCategory.Output; }
    }

    // Display Duty Cycle
    [Category("Output Configuration")]
    [PropertyOrder(5)]
    [Description("Output value from 0 to 100")]
    [DisplayName(_dutyCycleName)]
    [Browsable(false)]
    public string Value
    {
      get { return _value; }
      set
      {
        // The result of SetStringValue is ignored here, so an unparsable or out-of-range entry
        // leaves _value unchanged without any error.
        SetStringValue(value);
      }
    }

    // Display On/Off Collection, using to replace Duty Cycle
    [Category("Output Configuration")]
    [PropertyOrder(5)]
    [Description("Set On/OFF output")]
    [DisplayName("VALUE")]
    [Browsable(false)]
    [Editor(typeof(PropertyGridComboxOnOFF), typeof(PropertyGridComboxOnOFF))]
    public string ValueCollection
    {
      get { return _valueCollection; }
      set
      {
        // The displayed text is stored only when the device write succeeded.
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
      get { return _type; }
      set
      {
        // _type must be set before SetOptions, because SetOptions reads OutputType back to build
        // the configuration word.
        this._type = value;
        SetOptions();
        DeviceVM.Init();
        DeviceVM.SwitchViewModel("Outputs");
      }
    }
    public override string Type
    {
      get
      {
        return this._type;
      }

      set
      {
        // Assignments go to the base class, while the getter above still returns _type.
        base.Type = value;
      }
    }

    [Category("Output Configuration")]
    [ItemsSource(typeof(OptionType1))]
    [DisplayName("Option1")]
    [Browsable(false)]
    [PropertyOrder(2)]
    [Description("Please consult the selected output option in the user manual")]
    public string OutputOption1
    {
      get { return _option1; }
      set
      {
        // The new option is stored first because SetOptions reads all four selections through
        // their getters.
        SetProperty(ref _option1, value);
        // if there is dynamic option
        SetOptions();
      }
    }
    [Category("Output Configuration")]
    [ItemsSource(typeof(OptionType2))]
    [DisplayName("Option2")]
    [Browsable(false)]
    [PropertyOrder(3)]
    [Description("Please consult the selected output option in the user manual")]
    public string OutputOption2
    {
      get { return _option2; }
      set
      {
        SetProperty(ref _option2, value);
        SetOptions();
      }
    }
    [Category("Output Configuration")]
    [ItemsSource(typeof(OptionType3))]
    [DisplayName("Option3")]
    [Browsable(false)]
    [PropertyOrder(4)]
    [Description("Please consult the selected output option in the user manual")]
    public string OutputOption3
    {
      get { return _option3; }
      set
      {
        SetProperty(ref _option3, value);
        SetOptions();
      }
    }

    [Category("Output Mapping")]
    [DisplayName("Output Mapping")]
    [Browsable(false)]
    [PropertyOrder(5)]
    [Description("Please consult the selected parameter in the user manual")]
    [Editor(typeof(PropertyGridComboxMappingInputs), typeof(PropertyGridComboxMappingInputs))]
    public string MappingItem
    {
      get { return _mappingItem; }
      set
      {
        ushort outputConfig;
        // Read-modify-write: the current configuration word is fetched so that its lower bits
        // survive the write below.
        DeviceVM.Proxy.Read((SS_Modbus_Register)(0xF09A + _outputIndex), out outputConfig);

        // Keeps bits 0 to 12 and clears bits 13 to 15, so any value not matched by a case
        // (including "0") writes the word with no mapping.
        ushort outputConfigHex = (ushort)(outputConfig & 0x1fff);
        switch (value)
        {
          case "0":
            {
              SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMin", "Scaling Minimum", "", false);
              SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMax", "Scaling Maximum", "", false);
              IsOutputMapped = false;
              // Unmapping also writes 0 to this output's value register.
              DeviceVM.Proxy.Write((SS_Modbus_Register)(0xF078 + _outputIndex * 2), 0);
              break;
            }
          case "1":
          case "2":
          case "3":
          case "4":
            {
              // For "3": (3-1)<<13 = 0x4000, and with 0x8000 added the top bits become 0xC000.
              // RetrieveOutputs decodes these same bits. _mappingItem is not assigned here; it is
              // set only in RetrieveOutputs.
              outputConfigHex += (ushort)((ushort.Parse(value) - 1) << 13);//Set table index to bit position 13-14
              outputConfigHex |= 0x8000;//Set mapping bit position 15

              SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMin", "Scaling Minimum", scalingDescription, true);
              SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMax", "Scaling Maximum", scalingDescription, true);
              IsOutputMapped = true;
              break;
            }
          default: break;
        }

        DeviceVM.Proxy.Write(0xF09A + _outputIndex, outputConfigHex);

        DeviceVM.Init();
        DeviceVM.SwitchViewModel("Outputs");
      }
    }

    [Category("Output Mapping")]
    [DisplayName("Scaling Minimum")]
    [Browsable(false)]
    [PropertyOrder(6)]
    [Description("Please consult the selected parameter in the user manual")]
    public float InputMin
    {
      get { return _inputMin; }
      set
      {
        //Takes current Unit and convert it to standard unit
        var standardValue = ConvertToStandardUnit(value);
        // Each output has two floats in this block, the minimum and then the maximum, so output 1
        // uses 0xF1F4 for the minimum and 0xF1F6 for the maximum.
        var address = 0xF1F0 + (4 * _outputIndex);
        DeviceVM.Proxy.Write(address, standardValue);

        SetProperty(ref _inputMin, value, "InputMin");
      }
    }


    [Category("Output Mapping")]
    [DisplayName("Scaling Maximum")]
    [Browsable(false)]
    [PropertyOrder(7)]
    [Description("Please consult the selected parameter in the user manual")]
    public float InputMax
    {
      get { return _inputMax; }
      set
      {
        //Takes current Unit and convert it to standard unit
        var standardValue = ConvertToStandardUnit(value);
        var address = 0xF1F2 + (4 * _outputIndex);
        DeviceVM.Proxy.Write(address, standardValue);

        SetProperty(ref _inputMax, value, "InputMax");
      }
    }

    /// <summary>
    /// 0: Normal
    /// 1: Has Control
    /// 2: Control Effective
    /// 3: Interlock
    /// </summary>
    [Browsable(false)]
    public int ControlButtonFlag
    {
      get
      {
        return _controlButtonFlag;
      }
      set { SetProperty(ref _controlButtonFlag, value, nameof(ControlButtonFlag)); }
    }

    #endregion

    #region Methods

    public void RetrieveOutputs()
    {
      //Name
      byte[] nameBytes = new byte[_currentNameMaxLength];
      DeviceVM.Proxy.Read((SS_Modbus_Register)(0xF720 + (_currentNameMaxLength / 2) * _outputIndex),
        out nameBytes, _currentNameMaxLength);

      string name = PeldenorEncoder.GetString(nameBytes);
      // An empty stored name falls back to "O" plus the index, for example "O3".
      _outputName = string.IsNullOrEmpty(name) ? string.Format("O{0}", _outputIndex) : name;

      // Value
      float value = 0;
      // Values are floats two registers apart, so output 1 reads from 0xF07A.
      DeviceVM.Proxy.Read((SS_Modbus_Register)(0xF078 + (_outputIndex) * 2), out value);
      _value = value.ToString();
      _valueCollection = _value;

      // Output configuration block
      ushort outputConfigVal;
      DeviceVM.Proxy.Read((SS_Modbus_Register)(0xF09A + _outputIndex), out outputConfigVal);
      _currentOutputConfig = outputConfigVal;

      // The high byte becomes the output type and the low byte the device byte; the option parsing
      // and the selected-option lookups below use both.
      _outputType = (SmartSensor_Output_Types)(outputConfigVal >> 8);
      _outputDeviceByte = (byte)(outputConfigVal & 0xff);

      DeviceVM.UILogger.LogDebug($"RetrieveOutputs", $"Output Descriptor: Readout[{outputConfigVal}], Output Type[{_outputType}], Output device byte [{_outputDeviceByte}]");
      // Dynamic options
      var addr = 0xF380 + (_outputIndex * 32);
      // Each output's option name list starts 32 registers after the previous one and is read up
      // to the end-of-list code, capped at 256.
      byte[] buf = PeldenorIOUtils.ReadToEnd(DeviceVM.Proxy, addr, 256, String_Escape_Codes.ENDOFLIST);

      DeviceVM.UILogger.LogDebug($"RetrieveOutputs", $"{SS_Modbus_Register.OUTPUT_0_CONFIG_NAME_LIST } hex at {addr}(length {buf.Length}): [{StringParser.ToHexString(buf)}]");
      DeviceVM.UILogger.LogDebug($"RetrieveOutputs", $"{SS_Modbus_Register.OUTPUT_0_CONFIG_NAME_LIST} at [{addr}]: [{StringParser.ToEncodingString(buf, 0, buf.Length, false)}]");

      int index = 0;
      _listOfOptions.Clear();
      SmartSensorUtil.ReadNextSectionTillEnd(buf, index, (byte)_outputType, _outputDeviceByte, ref _listOfOptions);

      SetDutyCycleVisible();

      // Update option displays
      if (RefreshDynamicProperties())
      {
        // Type
        _type = SmartSensorUtil.GetSelectedType(_listOfOptions[0]);
        // Option1
        if (_listOfOptions.Count > 1)
        {
          _option1 = SmartSensorUtil.GetSelectedOption(_listOfOptions[1], _outputDeviceByte);
        }
        // Option2
        if (_listOfOptions.Count > 2)
        {
          _option2 = SmartSensorUtil.GetSelectedOption(_listOfOptions[2], _outputDeviceByte);
        }
        // Option3
        if (_listOfOptions.Count > 3)
        {
          _option3 = SmartSensorUtil.GetSelectedOption(_listOfOptions[3], _outputDeviceByte);
        }

        // device output mapping
        int cfg = outputConfigVal >> 8;
        SmartSensorDeviceViewModel svm = DeviceVM as SmartSensorDeviceViewModel;
        // The cast expects DeviceVM to be a SmartSensorDeviceViewModel.
        svm.IsOutputMappingEnabledDevice = (cfg & 0x10) > 0;
        if (svm.IsOutputMappingEnabledDevice)
        {
          SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "MappingItem", "Sensor", false);
          int mapIdxSection = (cfg >> 5) & 0x3;

          IsOutputMapped = (cfg & 0x80) > 0;
          if (IsOutputMapped)
          {
            // Bits 13 and 14 hold a zero-based index; MappingItem shows it as one-based, so table
            // index 2 displays as "3".
            _mappingItem = (mapIdxSection + 1).ToString();
            ReadSensorScalingMinMax();

            SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMin", "Scaling Minimum", scalingDescription, true);
            SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMax", "Scaling Maximum", scalingDescription, true);

            // While the output is mapped the Value property is hidden, whatever the output type.
            SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Value", GetOutputValueLabel(), _dutyCycleDescription, false);
          }
          else
          {
            _mappingItem = "0";
            //Undo scaling when not mapped
            SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMin", "Scaling Minimum", "", false);
            SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "InputMax", "Scaling Maximum", "", false);
            // When the output is not mapped, Value visibility again depends on the output type.
            SetDutyCycleVisible();
          }
        }
      }
    }

    private void SetDutyCycleVisible()
    {
      // Value is shown only for PWM and servo outputs, labelled by GetOutputValueLabel.
      if (_outputType == SmartSensor_Output_Types.PWM_OUTPUT || _outputType == SmartSensor_Output_Types.SERVO_OUTPUT)
      {
        // Set visible
        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Value", GetOutputValueLabel(), _dutyCycleDescription, true);
      }
      else
      {
        // Set invisible
        SmartSensorUtil.SetPropertyDisplayName(_dynamicCustomTypeDescriptor, "Value", GetOutputValueLabel(), _dutyCycleDescription, false);
      }
    }

    private string GetOutputValueLabel()
    {
      switch (_outputType)
      {
        case SmartSensor_Output_Types.PWM_OUTPUT:
          return _dutyCycleName;
        case SmartSensor_Output_Types.SERVO_OUTPUT:
          return _angularTravel;
      }

      return string.Empty;
    }

    public override bool RefreshDynamicProperties()
    {
      // Re-reads the scaling limits from the device and passes them through SetProperty so the
      // grid can pick them up.
      if (IsOutputMapped)
      {
        ReadSensorScalingMinMax();
        SetProperty(ref _inputMin, _inputMin, "InputMin");
        SetProperty(ref _inputMax, _inputMax, "InputMax");
      }

      if (_listOfOptions == null)
        return false;

      // Start update names from top
      return SmartSensorUtil.UpdateAvailableOptions(_listOfOptions, new UserDefinedItemSource[]{new OutputTypeItems() ,new OptionType1(),new OptionType2(),new OptionType3()},
        new string[] { "OutputType", "OutputOption1", "OutputOption2", "OutputOption3" }, this._dynamicCustomTypeDescriptor);
    }

    public override string ToString()
    {
      return this.Name;
    }

    public SmartSensor_Output_Types GetOutputType()
    {
      return _outputType;
    }

    // if output configuration is current then returns true.
    public bool IsOutputRangemA()
    {
      // True only when the masked bits of the configuration word from the last RetrieveOutputs
      // equal one fixed pattern; later writes are not reflected.
      return (this._currentOutputConfig & 40704) == 37888;
    }

    /// <summary>
    /// Set output option and check if output conflict or not.
    /// </summary>
    private void SetOptions()
    {
      // Combine all options and check conflict
      ushort outputConfigVal = SmartSensorUtil.GetSensorConfig(_listOfOptions, new string[] { this.OutputType, this.OutputOption1, this.OutputOption2, this.OutputOption3 }, (byte)_outputType);
      DeviceVM.Proxy.Write(0xF09A + _outputIndex, outputConfigVal);
    }

    public float GetOutputValue()
    {
      float val = float.NaN;
      // Reads the live register instead of the cached _value.
      DeviceVM.Proxy.Read(0xF078 + 2 * _outputIndex, out val);
      return val;
    }

    public void SetValue(float value)
    {
      SetStringValue(value.ToString());
    }

    public bool SetHasControlColor(int count, int currentOutput)
    {
      if (currentOutput == _outputIndex)
      {
        // Only the output whose index matches is updated: a count of 0 gives flag 0 (Normal) and
        // any other count gives 1 (Has Control).
        ControlButtonFlag = count == 0 ? 0 : 1;
        return true;
      }

      return false;
    }

    public void OpenONOFF()
    {
      SensorConfigureViewModel configureVm = DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
      configureVm.SelectedConfigurableViewModel = this;
      configureVm?.InvokeControlEditor();
      SmartSensorDeviceViewModel smartsensorVM=DeviceVM as SmartSensorDeviceViewModel;
      if (smartsensorVM.IsOutputMappingEnabledDevice)
      {
        // Switching away and back forces the grid to rebuild its source, as the existing note
        // says.
        DeviceVM.SwitchViewModel("Device Settings");
        DeviceVM.SwitchViewModel("Outputs");//We need to reset GridView source to fix [KNOW ISSUE]of UI.
      }

    }

    private bool SetStringValue(string value)
    {
      try
      {
        float newVal = float.Parse(value);
        // The accepted range is 0 to 100 inclusive; "150" returns false and nothing is written.
        if (newVal < 0 || newVal > 100)
        {
          return false;
        }

        DeviceVM.Proxy.Write((SS_Modbus_Register)(0xF078 + _outputIndex * 2), newVal);
        // _value is assigned directly, with no change notification.
        _value = value;
        return true;
      }
      catch
      {
        return false;
      }
    }

    #endregion
    #region Measurement Scaling

    public ObservableObjects GetMappingInputs()
    {
      // Get all sensors
      List<SensorViewModel> sensors = (DeviceVM as SmartSensorDeviceViewModel).CurrentSensors;
      List<SensorViewModel> inputsConfiguration = sensors?.Select(ss => (ss)).ToList();
      ObservableObjects objects = new ObservableObjects();
      SensorViewModel clampSensor = inputsConfiguration.Where(qq => qq.MeasurementType.Equals(SmartSensor_Measurement_Types.CLAMP_ON)).FirstOrDefault();
      // "No Mapping" is offered only when no sensor has the clamp-on measurement type.
      if (clampSensor == null)
      {
        // No map option should be there always
        objects.Add(new ObjectCodeName() { Code = "0", Name = "No Mapping" });
      }

      for (int i = 0; i < inputsConfiguration.Count; i++)
      {
        // Codes are one-based list positions, matching the one-based MappingItem index that
        // GetMappedSensorVM turns back into a list position.
        objects.Add(new ObjectCodeName() { Code = string.Format("{0}", i + 1), Name = inputsConfiguration[i].Name });
      }

      return objects;
    }

    /// <summary>
    /// Check if an output mapped to any function
    /// </summary>
    /// <returns></returns>
    public bool OutputAvailableToMap()
    {
      SmartSensorDeviceViewModel devVm = DeviceVM as SmartSensorDeviceViewModel;
      if (devVm.ProgramManager == null)
      {
        return false;
      }

      // An output is available only when no alarm function and no control function of the program
      // uses it; without a program manager it is not available.
      return !devVm.ProgramManager.FunctionAlarmsHasOutput(_outputIndex) && !devVm.ProgramManager.FunctionControlHasOutput(_outputIndex);
    }

    static string scalingDescription = "Please consult the selected parameter in the user manual.";

    internal float ConvertToStandardUnit(float value)
    {
      SensorViewModel mappedSensorVM = GetMappedSensorVM();
      float retVal = value;
      // With no mapped sensor the value passes through unchanged.
      if (mappedSensorVM != null)
      {
        retVal = SmartSensorUIHelper.ConvertToStandardUnit(mappedSensorVM, value);
      }
      return retVal;
    }

    internal float DisplayGlobalUnitValue(float value)
    {
      SensorViewModel mappedSensorVM = GetMappedSensorVM();
      // This method dereferences the mapped sensor, so it expects the output to be mapped.
      string measurementType = Peldenor.Sensor.Utils.MeasurementUtil.Instance.FindMeasurementTypeByUnit(mappedSensorVM.Units,
        SmartSensorUIHelper.GetStandardMeasurementType(mappedSensorVM.MeasurementType));

      // To handle if sensor unit is encoded or user manually changed the register
      if (mappedSensorVM.FoundGlobalSensorUnit && mappedSensorVM.ApplyGlobalUnit)
      {
        try
        {
          // Converts from the sensor's own unit to the standard unit, then to the globally
          // selected unit at the sensor's precision. If either call throws, value keeps its last
          // assigned result.
          value = Peldenor.Sensor.Utils.MeasurementUtil.Instance.ConvertToStandard(value, measurementType, mappedSensorVM.Units, true);
          value = Peldenor.Sensor.Utils.MeasurementUtil.Instance.ConvertToSpecified(value, mappedSensorVM.ipsoPrecision, measurementType, GlobalSettings.Instance.UnitSelections[measurementType]);
        }
        catch { }
      }
      else
      {
        // For example, 12.3456 at precision 2 becomes 12.35.
        value = (float)Math.Round(value, mappedSensorVM.ipsoPrecision);
      }

      return value;
    }

    private void ReadSensorScalingMinMax()
    {
      var value = 0f;
      var address = 0xF1F0 + (4 * _outputIndex);
      DeviceVM.Proxy.Read(address, out value);
      var mappedSensorVM = GetMappedSensorVM();
      // The device stores the limits in the standard unit; they are converted to the display unit
      // only when a mapped sensor is found. The fields are set without notification.
      _inputMin = mappedSensorVM == null
          ? value
          : SmartSensorUIHelper.ConvertToDisplayUnit(mappedSensorVM, value);

      address = 0xF1F2 + (4 * _outputIndex);
      DeviceVM.Proxy.Read(address, out value);
      _inputMax = mappedSensorVM == null
          ? value
          : SmartSensorUIHelper.ConvertToDisplayUnit(mappedSensorVM, value);
    }

    private SensorViewModel GetMappedSensorVM()
    {
      ObservableCollection<ConfigurableViewModel> configurableVMs = (DeviceVM as SmartSensorDeviceViewModel).DeviceConfigurableViewModels;
      // Looks for the configurable view model named "Inputs" and uses only its Input-category
      // entries as the mapping list.
      SensorConfigureViewModel inputsCVM = (configurableVMs?.Where(qq => qq.Name.Equals("Inputs")))?.FirstOrDefault() as SensorConfigureViewModel;
      if (inputsCVM != null)
      {
        List<SensorViewModel> sensorVMs = inputsCVM.IOs.Where(qq => qq.Category.Equals(IOCategory.Input)).Cast<SensorViewModel>().Select(ss => (ss)).ToList();

        if (sensorVMs == null)
        {
          return null;
        }

        // MappingItem is one-based: "2" returns sensorVMs[1], and "0" or an index beyond the list
        // returns null. A non-numeric value makes int.Parse throw.
        int idx = int.Parse(this.MappingItem);
        if (idx > 0 && sensorVMs.Count >= idx)
        {
          return sensorVMs[idx - 1];
        }
      }

      return null;
    }

    #endregion
  }

  /// <summary>
  /// A named value with an optional user display name and the register numbers where its value and
  /// name are kept.
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class UserParameter : ViewModel
  {
    private string _displayName;
    private float _value;

    [Browsable(false)]
    public string Name { get; set; }
    public ushort ValueRegister { get; set; }
    public ushort NameRegister { get; set; }
    public int ObjectIndex { get; set; }

    [PropertyOrder(1)]
    [DisplayName("Display Name")]
    [Description("Rename the parameter.")]
    public string DisplayName { get => _displayName; set => SetProperty(ref _displayName, value); }

    [PropertyOrder(2)]
    [Description("Set value for the parameter.")]
    public float Value { get => _value; set => SetProperty(ref _value, value); }

    public bool FoundDisplayNamePrefixMatched(string prefix)
    {
      // Case-insensitive match of the text anywhere in DisplayName; a null DisplayName gives
      // false.
      return DisplayName != null && DisplayName.ToLower().Contains(prefix.ToLower());
    }

    public override int GetHashCode()
    {
      // Combines Name and Value with XOR, so Name must not be null.
      return Name.GetHashCode() ^ Value.GetHashCode();
    }

    public override string ToString()
    {
      // DisplayName is preferred over Name when it is set, for example "Gain: 2.5".
      if (string.IsNullOrEmpty(DisplayName))
        return $"{Name}: {Value}";
      return $"{DisplayName}: {Value}";
    }
  }
}
