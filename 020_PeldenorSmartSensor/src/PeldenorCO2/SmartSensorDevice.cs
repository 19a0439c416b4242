/*
 * Runs a Modbus RTU smart sensor as a SensingDevice. The constructors attach the shared meta
 * provider and mark device meta as read-write, and the encoder and assembler setters hook Modbus
 * RTU handling onto the communication proxy. AliasPopulatedFromDeviceAtRuntime rebuilds the
 * per-channel metadata from device registers, enables and types the matching pull registers, and
 * returns the result as a DeviceAlias. SetRuntimeParams and SetAdditionalDeviceConfig write
 * 16-byte device and channel names back to the device. The alias checks read that rebuilt
 * metadata, so AliasPopulatedFromDeviceAtRuntime must run first; before it the checks throw, the
 * exception is swallowed, and no alias is written.
 */
namespace Peldenor.SmartSensor
{
    using Peldenor.Sensor;
    using Peldenor.Sensor.CommLib;
    using Peldenor.Sensor.SmartSensor;
    using Peldenor.Sensor.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;

    public class SmartSensorDevice : SensingDevice
    {
        /// <summary>
        /// Per-channel metadata keyed "Channel0", "Channel1" and so on; it stays null until
        /// AliasPopulatedFromDeviceAtRuntime creates a fresh dictionary.
        /// </summary>
        private Dictionary<String, SensorDeviceDirectMetaData> _deviceMetaData;

        #region Constructors

        public SmartSensorDevice() : base()
        {
            this.MetaProvider = SmartSensorMetaProvider.Instance;
            // Both device states and Meta are marked ReadWrite; SetRuntimeParams checks the Meta
            // flag before it writes the name register.
            _deviceStates.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;
            this.Meta.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;
        }

        public SmartSensorDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
           : base(settings, proxy, meta)
        {
            this.MetaProvider = SmartSensorMetaProvider.Instance;
            // A zero transaction timeout is replaced with 100 so that transactions always have a
            // nonzero limit.
            if (Settings.CommParams.TransactionTimeout == 0) { Settings.CommParams.TransactionTimeout = 100; }
            // ReadAttachedDeviceMeta queries this list with Where, so it must not be null.
            if (Settings.DevicePullDefs.RegisterRequestList == null) { Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>(); }
            _deviceStates.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;
            this.Meta.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;
        }

        #endregion

        #region Protected methods

        protected override List<RegisterDescripter> GetAvailableRegisters()
        {
            // The register set depends only on the configured model and comes from the singleton
            // meta provider.
            return SmartSensorMetaProvider.Instance.GetRegisterDescripters(Settings.Model);
        }

        #endregion

        #region Public methods

        public override void SetCommandEncoder()
        {
            // With no proxy there is nothing to configure, so the call does nothing.
            if (this._commProxy == null) { return; }

            this._commProxy.SetEncoder(new ModbusRTUEncoder(this));
            this._commProxy.Encoder.SetModel(Settings.Model);
        }

        public override void SetFrameAssembler()
        {
            if (this._commProxy == null) { return; }
            this._commProxy.SetAssembler(new ModbusRTUFrameAssembler() { Model = this.Settings.Model });
        }

        /// <summary>
        /// Runs the base meta read first, then adds the firmware version. Any exception, including
        /// one from the base call, is swallowed, so a failed read simply leaves the firmware unset.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            try
            {
                base.ReadDeviceMeta();

                UInt32 firmwareversion;
                // Firmware is read as one UInt32. It is converted and stored only when the read
                // reports NoErrors.
                if (Read<int, UInt32>((int)DeviceRegisters.FIRMWARE_VERSION, out firmwareversion) == (int)CommunicationError.NoErrors)
                {
                    String firmware = ConvertUtil.VersionToString(ref firmwareversion);
                    _deviceStates.Firmware = firmware;
                    Meta.UpdateDescAttr("Firmware", firmware);
                }
            }
            catch { }
        }

        public override bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            // A null param or an empty name returns false without calling the base implementation.
            if (string.IsNullOrEmpty(param?.DeviceRuntimeName))
            { return false; }

            if (this.Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite && !string.IsNullOrEmpty(param.DeviceRuntimeName))
            {
                try
                {
                    // Truncation changes param in place, so the base call also sees the name cut
                    // to 16 characters.
                    if (param.DeviceRuntimeName.Length > 16) { param.DeviceRuntimeName = param.DeviceRuntimeName.Substring(0, 16); }
                    byte[] Name = SmartSensorEncoder.GetBytes(param.DeviceRuntimeName, 16);
                    // The write status is ignored and any exception is swallowed; the base call
                    // still runs either way.
                    Write<int, byte[]>((int)DeviceRegisters.BASE_REG_DEVICE_RUNTIME_NAME, Name);
                }
                catch { }
            }

            return base.SetRuntimeParams(param);
        }

        public override bool SetAdditionalDeviceConfig(string config)
        {
            //parse Json Config data.
            try
            {
                var alias = JsonUtil.ParseJsonString<DeviceAlias>(config);
                // Channels with blank aliases are dropped before validation, so they are neither
                // checked nor written.
                alias.AliasChannels.RemoveAll(o => String.IsNullOrEmpty(o.Alias));

                // An alias used by two different channels in the config, or already used as a name
                // by another channel on the device, returns false without calling base. Aliases
                // written in earlier iterations stay on the device.
                foreach (var chn in alias.AliasChannels)
                {
                    if (String.IsNullOrEmpty(chn.Alias)) { continue; }
                    //Lets prevent two aliases with sam name
                    if (alias.AliasChannels.Where(qq => qq.Alias.Equals(chn.Alias) && !qq.Channel.Equals(chn.Channel)).Any())
                    { return false; }

                    if (_deviceMetaData.Where(qq => qq.Value.MeasurementMetaExt.Name.Equals(chn.Alias) && !qq.Value.MeasurementMetaExt.Channel.Equals(chn.Channel)).Select(ss => ss.Value).FirstOrDefault() != null)
                    { return false; }

                    // The alias is written only when that channel does not already carry it as its
                    // name, which avoids a redundant write.
                    if (_deviceMetaData.Where(qq => qq.Value.MeasurementMetaExt.Name.Equals(chn.Alias) && qq.Value.MeasurementMetaExt.Channel.Equals(chn.Channel)).Select(ss => ss.Value).FirstOrDefault() == null)
                    {
                        //set Channel Alias
                        if (chn.Alias.Length > 16) { chn.Alias = chn.Alias.Substring(0, 16); }
                        // The alias is cut to 16 characters and encoded into a fixed 16-byte
                        // buffer.
                        byte[] Alias = SmartSensorEncoder.GetBytes(chn.Alias, 16);
                        int chnIndx = 0;
                        // Channel names other than Channel0 to Channel3 leave the index at 0, so
                        // they overwrite Channel0's name.
                        switch (chn.Channel)
                        {
                            case "Channel0": chnIndx = 0; break;
                            case "Channel1": chnIndx = 1; break;
                            case "Channel2": chnIndx = 2; break;
                            case "Channel3": chnIndx = 3; break;
                        }
                        // Each channel name takes 8 registers, or 16 bytes. For example, Channel2
                        // writes at 63232 + 16 = 63248.
                        Write<int, byte[]>((int)(DeviceRegisters.BASE_REG_CHANNEL_RUNTIME_NAME + 8 * chnIndx), Alias);
                    }
                }
            }
            catch { }

            // Parse or write failures are swallowed and the config is still passed to the base
            // implementation.
            return base.SetAdditionalDeviceConfig(config);
        }

        public override DeviceAlias AliasPopulatedFromDeviceAtRuntime(DeviceSettings deviceSettings)
        {
            try
            {
                // A new dictionary is created before reading, so a read that fails partway returns
                // only the channels completed before the exception.
                _deviceMetaData = new Dictionary<string, SensorDeviceDirectMetaData>();
                ReadAttachedDeviceMeta(deviceSettings);
            }
            catch { }

            DeviceAlias alias = new DeviceAlias();
            alias.DeviceID = Settings.GetDeviceID();
            foreach (var chn in _deviceMetaData)
            {
                // Every channel carries the same device runtime name, so AliasName ends up as that
                // name whenever at least one channel was read.
                alias.AliasName = chn.Value.DeviceProbeName;
                alias.AliasChannels.Add(new DeviceAlias.ChannelAlias()
                {
                    Channel = chn.Value.MeasurementMetaExt.Channel,
                    Alias = chn.Value.MeasurementMetaExt.Name
                });
            }

            return alias;
        }

        #endregion

        #region private Functions

        private void ReadAttachedDeviceMeta(DeviceSettings deviceSettings)
        {
            int numOfChanel = 0;
            UInt16 modbusMapVersion;
            if (Read<int, UInt16>((int)DeviceRegisters.NUMBEROFIO, out modbusMapVersion) == (int)CommunicationError.NoErrors)
            {
                // The channel count is the high byte of the register. For example, 0x0300 gives 3
                // channels. A failed read or a zero high byte leaves the dictionary empty.
                numOfChanel = modbusMapVersion >> 8;
            }
            if (numOfChanel > 0)
            {
                byte[] tmpArray;
                // The read status is ignored here; only a null buffer falls back to an empty name,
                // and the name is reduced to printable characters.
                Read<int, byte[]>((int)DeviceRegisters.BASE_REG_DEVICE_RUNTIME_NAME, out tmpArray, 16);
                string devRuntimeName = (tmpArray == null) ? String.Empty : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(tmpArray));

                for (int chanIndx = 0; chanIndx < numOfChanel; chanIndx++)
                {
                    var metaData = new SensorDeviceDirectMetaData();
                    // The device runtime name is copied into the base name, both settings fields
                    // and the probe name, once per channel.
                    base.Name = deviceSettings.DeviceName = deviceSettings.RuntimeParams.DeviceRuntimeName = metaData.DeviceProbeName = devRuntimeName;
                    metaData.MeasurementMetaExt.DeviceID = this.GetDeviceID();

                    // The same "ChannelN" request is looked up both in the passed settings and in
                    // this device's own settings, so both lists get updated.
                    var reg = deviceSettings.DevicePullDefs.RegisterRequestList.Where(qq => qq.Name.Equals($"Channel{chanIndx}")).FirstOrDefault();
                    var regDevice = Settings.DevicePullDefs.RegisterRequestList.Where(qq => qq.Name.Equals($"Channel{chanIndx}")).FirstOrDefault();

                    // Reads the 16-byte channel name at 63232 + 8 × index. Only a successful read
                    // enables the matching pull registers.
                    if (Read<int, byte[]>((int)(DeviceRegisters.BASE_REG_CHANNEL_RUNTIME_NAME + 8 * chanIndx), out tmpArray, 16) == (int)CommunicationError.NoErrors)
                    {
                        string channelRuntimeName = (tmpArray == null) ? String.Empty : SmartSensorEncoder.GetString(tmpArray);
                        metaData.MeasurementMetaExt.Name = channelRuntimeName;

                        if (regDevice != null) { regDevice.Enabled = true; }
                        if (reg != null) { reg.Enabled = true; }
                    }

                    byte[] Measurements = new byte[8];
                    // Reads an 8-byte measurement block at 61488 + 4 × index. Its first byte is
                    // the measurement type code.
                    var retErr = Read((SS_Modbus_Register)((UInt16)DeviceRegisters.BASE_REG_MEASUREMENT + 4 * chanIndx), out Measurements, 8);

                    string measureMent = String.Empty;

                    if (retErr == (int)CommunicationError.NoErrors)
                    {
                        var measurementType = (SmartSensor_Measurement_Types)Measurements[0];
                        // Only codes defined in the enum are mapped; any other byte leaves the
                        // measurement unsupported.
                        if (Enum.IsDefined(typeof(SmartSensor_Measurement_Types), measurementType))
                        {
                            measureMent = MeasurementUtil.Instance.GetStandardMeasurementType(measurementType.ToString());
                            // A type counts as supported only if it has a standard unit and is not
                            // Unknown.
                            if (!String.IsNullOrEmpty(MeasurementUtil.Instance.GetStandardUnit(measureMent, string.Empty))
                                && !measureMent.Equals(MeasurementTypes.Unknown.ToString()))
                            {
                                metaData.MeasurementSupported = true;
                                metaData.MeasurementMetaExt.Type = measureMent;
                                if (regDevice != null) { reg.Type = regDevice.Type = metaData.MeasurementMetaExt.Type; }
                            }
                        }
                    }

                    UInt32 units = 0;
                    // Units sit at 61490 + 4 × index, so channel 1 reads from 61494. Everything
                    // below, including Channel and Source, is set only when this read succeeds.
                    if (Read<SS_Modbus_Register, UInt32>((SS_Modbus_Register)((UInt16)DeviceRegisters.BASE_REG_MEASUREMENT_UNITS + 4 * chanIndx), out units) == (int)CommunicationError.NoErrors)
                    {
                        string unitString = ConvertUtil.UnitsToString(units);
                        string measureMentName = MeasurementUtil.Instance.FindMeasurementTypeByUnit(unitString, measureMent);

                        // The type derived from units is used only when the type-code path did not
                        // mark the measurement supported.
                        if (!metaData.MeasurementSupported)
                        {
                            if (!String.IsNullOrEmpty(measureMentName))
                            {
                                metaData.MeasurementMetaExt.Type = measureMentName;
                                if (regDevice != null) { reg.Type = regDevice.Type = metaData.MeasurementMetaExt.Type; }
                            }
                        }

                        if (String.IsNullOrEmpty(metaData.MeasurementMetaExt.Name))
                        {
                            // A channel with no runtime name is named after its measurement type.
                            metaData.MeasurementMetaExt.Name = metaData.MeasurementMetaExt.Type;
                        }

                        // The degree sign is stripped only when the unit maps to a known
                        // measurement type. For example, "°C" would become "C".
                        if (unitString.Contains("°") && !String.IsNullOrEmpty(measureMentName))
                        {
                            unitString = unitString.Replace("°", "");
                        }

                        metaData.MeasurementMetaExt.Source = metaData.MeasurementMetaExt.Channel = $"Channel{chanIndx}";
                        metaData.MeasurementMetaExt.Unit = unitString;
                        // An empty unit string is never copied onto the pull registers.
                        if (regDevice != null && !String.IsNullOrEmpty(unitString)) { reg.Unit = regDevice.Unit = unitString; }
                    }

                    // Each channel is added even if all of its reads failed, and keys stay unique
                    // because the dictionary is new and the index rises on every pass.
                    _deviceMetaData.Add($"Channel{chanIndx}", metaData);

                }
            }
        }
        #endregion
    }
}
