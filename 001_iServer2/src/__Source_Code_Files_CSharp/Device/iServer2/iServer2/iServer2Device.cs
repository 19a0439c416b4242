/*
 * Drives an iServer2 unit over Modbus TCP. It installs a Modbus TCP encoder and frame assembler on
 * the communication proxy, reads the firmware version into device state, and at runtime finds the
 * attached sensor channels to build a device alias. AliasPopulatedFromDeviceAtRuntime resets the
 * shared metadata dictionary and calls ReadAttachedDeviceData. That method picks probe groups by
 * Settings.Model, reads their sensor counts and hands each group to ReadAttachedProbeMeta, which
 * walks the per-channel registers and fills the dictionary keyed by channel source. Along the way
 * it writes back into matching settings register descriptors, enabling them and setting their type
 * and unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.iServer2
{
    public class iServer2Device : SensingDevice
    {
        /// <summary>
        /// Per-channel metadata keyed by source, such as "TC_CH1" or "Probe2_CH3". It stays null
        /// until the first alias population and is recreated on each one, because Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        private Dictionary<string, SensorDeviceDirectMetaData> _deviceMetaData;

        /// <summary>
        /// Both constructors end in IniDevice, so either path gets the meta provider, the protocol
        /// name and direct read/write metadata mode.
        /// </summary>
        public iServer2Device()
        {
            IniDevice();
        }


        public iServer2Device(DeviceSettings settings, CommunicationProxy proxy = null,
            DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            IniDevice();
        }

        /// <summary>
        /// Both calls are null-conditional, so without a proxy nothing is installed. The model is
        /// then set on whatever encoder the proxy exposes after the new one is installed.
        /// </summary>
        public override void SetCommandEncoder()
        {
            _commProxy?.SetEncoder(new ModbusTCPIPEncoder(this));
            base._commProxy?.Encoder?.SetModel(Settings.Model);
        }

        public override void SetFrameAssembler()
        {
            var proxy = _commProxy;

            proxy?.SetAssembler(new ModbusTCPFrameAssembler { Model = Settings.Model });
        }

        /// <summary>
        /// An already connected proxy short-circuits to true before Settings is checked. Otherwise
        /// null Settings throws, and everything else is left to the base connect.
        /// </summary>
        public override bool Connect()
        {
            if (_commProxy != null)
                if (_commProxy.IsConnected) return true;

            if (Settings == null)
                throw new InvalidParametersException("Device parameters is empty");

            return base.Connect();
        }

        /// <summary>
        /// Disposes and drops the proxy and always reports success. A later Connect therefore skips
        /// the early return and goes through the base path.
        /// </summary>
        public override bool Disconnect()
        {
            _commProxy?.Dispose();
            _commProxy = null;
            return true;
        }

        public override void ReadDeviceMeta()
        {
            base.ReadDeviceMeta();

            // A return of 0 is taken as success. On failure, the firmware fields keep whatever the
            // base read left in them.
            if (Read((int)iServer2SystemRegisters.FW_VERSION, out uint firmware) == 0)
            {
                var strFirmware = ConvertUtil.VersionToString(ref firmware);
                _deviceStates.Firmware = strFirmware;
                Meta.UpdateDescAttr("Firmware", strFirmware);
            }
        }

        protected override List<RegisterDescripter> GetAvailableRegisters()
        {
            return iServer2DeviceMetaProvider.Instance.GetRegisterDescripters(this.Settings.Model);
        }

        /// <summary>
        /// Discovery errors are swallowed, so the alias is built from whatever channels were added
        /// before a failure, possibly none, and always carries the settings device ID.
        /// </summary>
        public override DeviceAlias AliasPopulatedFromDeviceAtRuntime(DeviceSettings deviceSettings)
        {
            try
            {
                _deviceMetaData = new Dictionary<string, SensorDeviceDirectMetaData>();
                ReadAttachedDeviceData(deviceSettings);
            }
            catch
            {
                // ignored
            }


            var deviceAlias = new DeviceAlias()
            {
                DeviceID = Settings.GetDeviceID()
            };

            foreach (var meta in _deviceMetaData)
            {
                // Overwritten on every pass, so the alias ends up with the device name of the last
                // entry enumerated.
                deviceAlias.AliasName = meta.Value.SensorDeviceName;
                deviceAlias.AliasChannels.Add(new DeviceAlias.ChannelAlias()
                {
                    Channel = meta.Value.MeasurementMetaExt.Channel,
                    Alias = meta.Value.ChannelProbeAlias
                });
            }

            return deviceAlias;
        }

        #region Private

        /// <summary>
        /// Fills in a default length only for multi-byte reads. For example, a MultipleBytes read
        /// with length 0 asks for 16, while the unit read passes 4 and keeps it. The response kind
        /// itself is not forwarded.
        /// </summary>
        private int Read<T>(int register, out T value, int length = 0, CommandResponseType response = CommandResponseType.SingleValue)
        {
            return Read<int, T>(register, out value, length == 0 && response == CommandResponseType.MultipleBytes ? 16 : length);
        }

        /// <summary>
        /// The same read/write mode is set on both the runtime state and Meta.
        /// </summary>
        void IniDevice()
        {
            MetaProvider = iServer2DeviceMetaProvider.Instance;

            _deviceStates.Protocol = "Modbus";
            //target target meta read from device, no from file.
            _deviceStates.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;
            Meta.SensorDeviceMetaDirectReadWrite = SensorDeviceMetaDirectReadWrite.ReadWrite;

        }

        /// <summary>
        /// Only the "TC" and "Probes" models are handled; any other model adds no channels. Each
        /// case catches its own exceptions.
        /// </summary>
        private void ReadAttachedDeviceData(DeviceSettings deviceSettings = null)
        {
            byte[] buffer;

            switch (this.Settings.Model)
            {
                case "TC":

                    try
                    {
                        Read((int)iServer2SystemRegisters.TC_SensorCount, out ushort tcSensorCount);

                        // This break leaves the switch, so a zero thermocouple count reads no
                        // names and adds no channels.
                        if (tcSensorCount == 0)
                            break;

                        Read((int)iServer2SystemRegisters.DEVICE_NAME, out buffer, response: CommandResponseType.MultipleBytes);
                        var iServer2DeviceName = buffer == null ? "iServer2" : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(buffer));

                        Read((int)iServer2SystemRegisters.TCProbeName, out buffer, response: CommandResponseType.MultipleBytes);
                        var deviceName = SmartSensorEncoder.GetString(buffer);
                        var deviceProbeName = buffer == null ? "TC" : SmartSensorEncoder.ToPrintableString(deviceName);

                        var nameStartOffset = (int)iServer2SystemRegisters.TC01_Name;
                        var measureStartOffset = (int)iServer2SystemRegisters.TC01_Measurement;
                        var unitStartOffset = (int)iServer2SystemRegisters.TC01_Unit;
                        ReadAttachedProbeMeta(iServer2ProbeType.TC.ToString(), iServer2DeviceName, deviceProbeName, tcSensorCount, nameStartOffset,
                            measureStartOffset, unitStartOffset, deviceSettings);
                    }
                    catch
                    {
                        // ignored
                    }

                    break;

                case "Probes":

                    // Both smart probes share this try, so an exception while reading Probe1 also
                    // skips Probe2.
                    try
                    {
                        Read((int)iServer2SystemRegisters.SP1_SensorCount, out ushort sp1SensorCount);

                        var nameStartOffset = (int)iServer2SystemRegisters.Probe1_CH1_Name;
                        var measureStartOffset = (int)iServer2SystemRegisters.Probe1_CH1_Measurement;
                        var unitStartOffset = (int)iServer2SystemRegisters.Probe1_CH1_Unit;
                        if (sp1SensorCount > 0)
                        {
                            Read((int)iServer2SystemRegisters.DEVICE_NAME, out buffer, response: CommandResponseType.MultipleBytes);
                            var iServer2DeviceName = buffer == null ? "iServer2" : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(buffer));

                            Read((int)iServer2SystemRegisters.SmartProbe1Name, out buffer, response: CommandResponseType.MultipleBytes);
                            var deviceName = buffer == null ? "Probe1" : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(buffer));

                            ReadAttachedProbeMeta("Probe1", iServer2DeviceName, deviceName, sp1SensorCount, nameStartOffset,
                                measureStartOffset, unitStartOffset, deviceSettings);
                        }


                        Read((int)iServer2SystemRegisters.SP2_SensorCount, out ushort sp2SensorCount);
                        if (sp2SensorCount > 0)
                        {
                            Read((int)iServer2SystemRegisters.DEVICE_NAME, out buffer, response: CommandResponseType.MultipleBytes);
                            var iServer2DeviceName = buffer == null ? "iServer2" : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(buffer));

                            Read((int)iServer2SystemRegisters.SmartProbe2Name, out buffer, response: CommandResponseType.MultipleBytes);
                            var deviceName = buffer == null ? "Probe2" : SmartSensorEncoder.ToPrintableString(SmartSensorEncoder.GetString(buffer));

                            // Moves the channel start registers to the Probe2 block before walking
                            // it.
                            nameStartOffset = (int)iServer2SystemRegisters.Probe2_CH1_Name;
                            measureStartOffset = (int)iServer2SystemRegisters.Probe2_CH1_Measurement;
                            unitStartOffset = (int)iServer2SystemRegisters.Probe2_CH1_Unit;
                            ReadAttachedProbeMeta("Probe2", iServer2DeviceName, deviceName, sp2SensorCount, nameStartOffset,
                                measureStartOffset, unitStartOffset, deviceSettings);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads one block of sensorCount channels, starting from the given first-channel
        /// registers, and adds one metadata entry per channel. It also updates the same-named
        /// register descriptors in both the passed settings and this device's own Settings.
        /// </summary>
        private void ReadAttachedProbeMeta(string probePredefinedName, string deviceName,
            string sensorProbeName,
            int sensorCount, int channelNameReg, int channelMeasurementReg, int channelUnitReg,
            DeviceSettings deviceSettings = null)
        {
            byte[] buffer;


            for (int i = 1; i <= sensorCount; i++)
            {
                var meta = new SensorDeviceDirectMetaData();
                // Also renames this device itself, with the same value on every iteration.
                meta.SensorDeviceName = this.Name = deviceName;
                meta.MeasurementMetaExt.DeviceID = this.GetDeviceID();

                var source = $"{probePredefinedName}_CH{i}";
                meta.MeasurementMetaExt.Source = source;

                if (deviceSettings != null)
                {
                    deviceSettings.DeviceName = deviceName;
                    deviceSettings.RuntimeParams.DeviceRuntimeName = deviceName;
                }

                meta.DeviceProbeName = !string.IsNullOrEmpty(sensorProbeName)
                    ? sensorProbeName
                    : probePredefinedName;

                // Descriptors are matched by a Name equal to the channel source. FirstOrDefault
                // leaves null when none matches, and every later update checks for that.
                RegisterDescripter deviceSettingsPullDefsRegisterDescripter = null;
                if (deviceSettings != null)
                   deviceSettingsPullDefsRegisterDescripter = deviceSettings.DevicePullDefs.RegisterRequestList
                        .Where(qq => qq.Name.Equals(source))
                        .FirstOrDefault();

                var settingsDevicePullDefsRegisterDescripter = Settings.DevicePullDefs.RegisterRequestList
                    .Where(qq => qq.Name.Equals(source))
                    .FirstOrDefault();

                string measurementType = string.Empty;


                // A successful name read enables both matching descriptors, even when the name
                // turns out empty.
                if (Read(channelNameReg, out buffer, response: CommandResponseType.MultipleBytes) == 0)
                {
                    var chName = buffer == null ? string.Empty : SmartSensorEncoder.GetString(buffer);
                    meta.MeasurementMetaExt.Name = SmartSensorEncoder.ToPrintableString(chName);

                    if (deviceSettingsPullDefsRegisterDescripter != null)
                        deviceSettingsPullDefsRegisterDescripter.Enabled = true;

                    if (settingsDevicePullDefsRegisterDescripter != null)
                        settingsDevicePullDefsRegisterDescripter.Enabled = true;
                }

                // The registers advance by fixed strides: name +8, measurement +1, unit +2. For
                // Probe2 channel 3, the name register is 528+8+8 = 544, the measurement register
                // is 445+2 = 447 and the unit register is 576+4 = 580, matching the enum.
                channelNameReg += 8;


                // A type is adopted only if the raw code is a defined enum value and its standard
                // type has a non-empty standard unit. Only then is MeasurementSupported set.
                if (Read(channelMeasurementReg, out ushort measurement) == 0)
                {
                    var measurementCode = (SmartSensor_Measurement_Types)measurement;
                    if (Enum.IsDefined(typeof(SmartSensor_Measurement_Types), measurementCode))
                    {
                        measurementType =
                            MeasurementUtil.Instance.GetStandardMeasurementType(measurementCode.ToString());
                        var stdUnit = MeasurementUtil.Instance.GetStandardUnit(measurementType, string.Empty);
                        if (!string.IsNullOrEmpty(stdUnit))
                        {
                            meta.MeasurementSupported = true;

                            meta.MeasurementMetaExt.Type = measurementType;
                            if (deviceSettingsPullDefsRegisterDescripter != null)
                                deviceSettingsPullDefsRegisterDescripter.Type = measurementType;
                            if (settingsDevicePullDefsRegisterDescripter != null)
                                settingsDevicePullDefsRegisterDescripter.Type = measurementType;

                        }
                    }
                }

                channelMeasurementReg++;


                // The unit-derived type replaces the measurement type only when the code lookup
                // did not mark it supported. The name falls back to the type when the channel name
                // was empty.
                if (Read(channelUnitReg, out buffer, 4) == 0)
                {
                    var strUnit = buffer == null ? string.Empty : SmartSensorEncoder.GetString(buffer);
                    strUnit = SmartSensorEncoder.ToPrintableString(strUnit);
                    //find measurement type by unit
                    var tmpMeasurementType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(strUnit, measurementType);
                    if (!meta.MeasurementSupported && !string.IsNullOrEmpty(tmpMeasurementType))
                    {
                        meta.MeasurementMetaExt.Type = tmpMeasurementType;
                        if (deviceSettingsPullDefsRegisterDescripter != null)
                            deviceSettingsPullDefsRegisterDescripter.Type = tmpMeasurementType;
                        if (settingsDevicePullDefsRegisterDescripter != null)
                            settingsDevicePullDefsRegisterDescripter.Type = tmpMeasurementType;
                    }


                    if (string.IsNullOrEmpty(meta.MeasurementMetaExt.Name))
                        meta.MeasurementMetaExt.Name = meta.MeasurementMetaExt.Type;

                    // The degree sign is dropped only when the unit maps to a known measurement
                    // type.
                    if (strUnit.Contains("°") && !string.IsNullOrEmpty(tmpMeasurementType))
                    {
                        strUnit = strUnit.Replace("°", "");
                    }

                    // Channel is assigned only inside this block, so a channel whose unit read
                    // fails keeps the initial Channel value that the alias then uses.
                    meta.MeasurementMetaExt.Channel = meta.MeasurementMetaExt.Source = source;
                    meta.MeasurementMetaExt.Unit = strUnit;
                    // Units are copied only when this device's own descriptor exists, and the
                    // passed descriptor is updated only in that same case.
                    if (settingsDevicePullDefsRegisterDescripter is { } && !string.IsNullOrEmpty(strUnit))
                    {
                        settingsDevicePullDefsRegisterDescripter.Unit = strUnit;
                        if (deviceSettingsPullDefsRegisterDescripter != null)
                            deviceSettingsPullDefsRegisterDescripter.Unit = strUnit;
                    }
                }

                channelUnitReg += 2;


                // Every counted channel is added even if all three reads failed.
                _deviceMetaData.Add(source, meta);
            }
        }

        #endregion
    }
}
