/*
 * Copies a smart sensor's configuration between its device registers and a JSON file, in both
 * directions. Export reads header data, names, device settings, scaling pairs, block parameters,
 * user parameters and function block words through the device proxy. Each part is appended to the
 * shared ConfigurationFile, and the result is serialized with indentation to the header's path.
 * Import writes the same sections back in a fixed order while device refresh is paused, then
 * writes 61459, polls a status bit, waits and writes the device settings again. For names,
 * parameters, block parameters and function words, list position rather than a stored key picks
 * the register address.
 */
using Newtonsoft.Json;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace Peldenor.SmartSensor
{
    ///<summary>basic Json wrapper</summary>
    public partial class ImportExport
    {
        /// <summary>
        /// Byte length of the device name and of each sensor and output name; at two bytes per
        /// register, 16 bytes matches the 8-register stride between name slots.
        /// </summary>
        const int _nameMaxLength = 16;
        /// <summary>
        /// Number of user parameters read, each a float at 0xF040 + 2·i with a name at 0xF740 +
        /// 8·i.
        /// </summary>
        const int _userParameterSize = 16;
        /// <summary>
        /// Byte length of each user parameter name, matching its 8-register slot.
        /// </summary>
        const int _paramNameSize = 16;
        /// <summary>
        /// Used as the number of block parameters read from 0xF300 onward; ReadFunctionBlocks uses
        /// its own limit of 32 headers.
        /// </summary>
        const int _functionBlockSize = 32;
        /// <summary>
        /// Every register read and write, the debug log and the device attribute list go through
        /// this view model.
        /// </summary>
        DeviceViewModel _dvm;
        /// <summary>
        /// Read methods append to its lists without clearing them, and Write methods walk them in
        /// list order; it stays null until the constructor's loading step sets it.
        /// </summary>
        ConfigurationFile _configuration = null;
        /// <summary>
        /// With an input file, that file is the source and path becomes the output path, with an
        /// empty configuration as fallback; otherwise path is the source and no fallback is built,
        /// so Import and HardwareValidated throw if _configuration is still null.
        /// </summary>
        public ImportExport(DeviceViewModel dvm, string path, string inFilePath = "")
        {
            _dvm = dvm;
            if (!string.IsNullOrEmpty(inFilePath))
            {
                IniConfigurationFile(path, inFilePath);
            }
            else
                ConfigurationFromFile(string.Empty, path);
        }

        /// <summary>
        /// Every Read step needs _configuration and all its lists to be non-null, as
        /// IniConfigurationFile's fallback provides; the order of the calls fixes the order in
        /// which entries are added.
        /// </summary>
        internal void Export()
        {
            ReadHeader();
            ReadDeviceConfiguration(); //device attributes / settings
            ReadNames();
            ReadScalingConfigurations(); //InputConfiguration Range, Scaling
            ReadBlockParameterConfigurations();
            ReadUserParameters();

            ReadFunctionBlocks(); //Alarms, Controls

            // File.CreateText replaces any existing file at HEADER.FullPath, and the configuration
            // is serialized wrapped in a JsonWrapper.
            using (StreamWriter configFileWriter = File.CreateText(_configuration.HEADER.FullPath))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                JsonWrapper wrapObject = new JsonWrapper { ConfigurationFile = _configuration };
                serializer.Serialize(configFileWriter, wrapObject, typeof(JsonWrapper));
            }
        }
        internal async Task<int> Import()
        {
            if (_configuration == null)
                throw new ArgumentNullException(nameof(_configuration));

            // Refresh stays paused for the whole write sequence and is released only just before
            // returning.
            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = true;
            // Order of writes: names, scaling, block parameters, program (parameters and function
            // words), device name, then device settings.
            WriteNames();
            WriteScalingGainOffsetConfiguration();
            WriteBlockParameterConfiguration();
            await WriteProgramConfiguration();
            WriteDeviceName();
            await WriteDeviceConfiguration();
            // Writes 6 to 61459; the loop below then polls 61458 until bit 0x2000 reads as set.
            _dvm.Proxy.Write((SS_Modbus_Register)61459, (ushort)6, 0);

            // ss starts at 0, so the loop body runs at least once; 500 tries at 500 ms cap the
            // wait at about 250 seconds, and the import carries on whether or not the bit
            // appeared.
            ushort ss = 0;
            int total = 500;
            while ((((ushort)(ss & 0x2000))) == 0 && total > 0)
            {
                await Task.Delay(500);
                _dvm.Proxy.Read((SS_Modbus_Register)61458, out ss);
                // A line is logged on every poll, including the one that finds the bit; total is
                // printed before it is decremented, so the first entry shows 500.
                _dvm.UILogger.LogDebug.Invoke(nameof(Import), string.Format("Power Reset timeout!! {0}, #{1}", ss & 0x2000, total--));
            }

            // After the poll ends, a further 5 second wait comes before the device settings are
            // written a second time.
            await Task.Delay(5000);
            await WriteDeviceConfiguration();

            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = false;
            // Every path that completes returns Int32.MaxValue; the value does not depend on the
            // writes.
            return Int32.MaxValue;
        }
        /// <summary>
        /// String.Equals is exact and case-sensitive, and ReadHeader stores an enum member name
        /// when it can, so callers must pass that same form.
        /// </summary>
        internal bool HardwareValidated(string hardwareType)
        {
            if (_configuration == null)
                throw new ArgumentNullException(nameof(_configuration));

            return (_configuration.HEADER.HardwareType.Equals(hardwareType));
        }
        /// <summary> inFilePath is the initial file, while path is the output file path</summary>
        void IniConfigurationFile(string path, string inFilePath = "")
        {
            // Loads with path as the first argument; if _configuration is still null afterwards, a
            // new one is built whose header points at path and whose lists are empty, ready for
            // the Read methods to append.
            ConfigurationFromFile(path, inFilePath);
            //ConfigurationFile added to at each sub method.

            if (_configuration == null)
            {
                _configuration = new ConfigurationFile
                {
                    HEADER = new FileHeader { FullPath = path },
                    SENSORS_NAMES = new List<ScalarConfigurable>(),
                    OUTPUTS_NAMES = new List<ScalarConfigurable>(),
                    DEVICE_CONFIGURABLES = new List<ScalarConfigurable>(),
                    SCALING_REGISTERS = new List<ScalarConfigurable>(),
                    BLOCK_PARAMETERS = new List<ScalarConfigurable>(),
                    PARAMETERS = new List<NameValueConfigurable<float>>(),
                    FUNCTION_BLOCKS = new List<ItemCollectionConfigurable<uint>>(),
                };
            }
        }

        void ReadHeader()
        {
            // If _dvm is not a SmartSensorDeviceViewModel, svm is null and the HardwareType access
            // below throws.
            SmartSensorDeviceViewModel svm = _dvm as SmartSensorDeviceViewModel;
            // The fixed text is followed directly by the formatted current time, with no
            // separator.
            _configuration.HEADER.Author = "SYNC User" + PeldenorExtensions.GetFormattedDateTimeNowString(DateTime.Now);
            byte[] devName;
            _dvm.Proxy.Read((SS_Modbus_Register)61552, out devName, _nameMaxLength, 0);
            // A null buffer from the 16-byte read at 61552 gives an empty device name.
            _configuration.HEADER.DeviceName = (devName == null) ? string.Empty : PeldenorEncoder.GetString(devName);
            _configuration.HEADER.Revision = string.Empty;
            // FirstOrDefault leaves FirmwareVersion, and likewise CoreVersion, null when no
            // attribute has exactly that name.
            _configuration.HEADER.FirmwareVersion = _dvm.DeviceAttributes
                    .Where(qq => qq.Name.Equals("Firmware"))
                    .Select(ss => ss.Value)
                    .FirstOrDefault();

            uint hardwareVersion;
            _dvm.Proxy.Read((SS_Modbus_Register)61444, out hardwareVersion);
            _configuration.HEADER.HardwareVersion = ConvertUtil.VersionToString(ref hardwareVersion);

            //Core Version is a function of software
            _configuration.HEADER.CoreVersion = _dvm.DeviceAttributes
                    .Where(qq => qq.Name.Equals("Core"))
                    .Select(ss => ss.Value)
                    .FirstOrDefault();

            SS_Base_Module_Types moduleType;
            // Enum.TryParse also accepts numeric text, so a hardware type whose text is "2" is
            // stored as the name of member 2 if one exists; text that fails to parse is stored
            // unchanged.
            if (Enum.TryParse(svm.HardwareType.ToString(), out moduleType))
                _configuration.HEADER.HardwareType = moduleType.ToString();
            else
                _configuration.HEADER.HardwareType = svm.HardwareType.ToString();
            _configuration.HEADER.ConfiguratorVersion = svm.DeviceConfigurationVersion.ToString();
        }
        /// <summary>
        /// Sensor names come from 63232 + 8·i and output names from 63264 + 8·i, so i = 2 reads
        /// 63248 and 63280. Name holds the slot key (S0..S3, O0..O3), and Data holds the text,
        /// which falls back to that key when the device returns an empty string.
        /// </summary>
        void ReadNames()
        {
            //Sensor and Output Names
            byte[] nameBuf = new byte[_nameMaxLength];

            for (int i = 0; i < 4; i++)
            {
                _dvm.Proxy.Read((SS_Modbus_Register)(63232 + 8 * i), out nameBuf, _nameMaxLength, 0);
                string sensorName = PeldenorEncoder.GetString(nameBuf);
                sensorName = string.IsNullOrEmpty(sensorName) ? $"S{i}" : sensorName;
                _configuration.SENSORS_NAMES.Add(new ScalarConfigurable { Name = $"S{i}", DataType = "String", Data = sensorName });
                nameBuf = new byte[_nameMaxLength];
                _dvm.Proxy.Read((SS_Modbus_Register)(63264 + 8 * i), out nameBuf, _nameMaxLength, 0);
                string outputName = PeldenorEncoder.GetString(nameBuf);
                outputName = string.IsNullOrEmpty(outputName) ? $"O{i}" : outputName;
                _configuration.OUTPUTS_NAMES.Add(new ScalarConfigurable { Name = $"O{i}", DataType = "String", Data = outputName });
            }
        }
        /// <summary>
        /// Addresses follow list position, not the Name key, using the same formula as ReadNames;
        /// each name is encoded to 16 bytes before writing.
        /// </summary>
        void WriteNames()
        {
            byte[] data;
            for (int i = 0; i < _configuration.SENSORS_NAMES.Count; i++)
            {
                data = PeldenorEncoder.GetBytes(_configuration.SENSORS_NAMES[i].Data.ToString(), _nameMaxLength);
                _dvm.Proxy.Write((SS_Modbus_Register)(63232 + 8 * i), data, 0);
            }

            for (int i = 0; i < _configuration.OUTPUTS_NAMES.Count; i++)
            {
                data = PeldenorEncoder.GetBytes(_configuration.OUTPUTS_NAMES[i].Data.ToString(), _nameMaxLength);
                _dvm.Proxy.Write((SS_Modbus_Register)(63264 + 8 * i), data, 0);
            }
        }
        internal void WriteDeviceName()
        {
            // With no configuration this returns silently; an empty DeviceName is skipped, so the
            // device keeps its current name.
            if (_configuration == null)
                return;

            if (!string.IsNullOrEmpty(_configuration.HEADER.DeviceName))
            {
                byte[] devName = PeldenorEncoder.GetBytes(_configuration.HEADER.DeviceName, _nameMaxLength);
                _dvm.Proxy.Write((SS_Modbus_Register)61552, devName, 0);
            }
        }
        /// <summary>
        /// Exports a fixed set of registers: six 16-bit values, ten 32-bit values at even steps
        /// because each spans two registers, five more 16-bit values and sixteen floats. Name is
        /// the register's enum text, and DataType is the text WriteDeviceConfiguration switches on.
        /// </summary>
        void ReadDeviceConfiguration()
        {
            ushort us;
            _dvm.Proxy.Read(61446, out us);
            // A number with no SS_Modbus_Register member turns into its digits here;
            // Enum.IsDefined with a string checks names only, so such an entry is skipped on
            // import.
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61446).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61447, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61447).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61448, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61448).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61449, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61449).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61450, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61450).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61452, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61452).ToString(), DataType = "UInt16", Data = us });

            uint u;
            _dvm.Proxy.Read((SS_Modbus_Register)61460, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61460).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61462, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61462).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61488, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61488).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61490, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61490).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61492, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61492).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61494, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61494).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61496, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61496).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61498, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61498).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61500, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61500).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61502, out u);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61502).ToString(), DataType = "UInt32", Data = u });

            _dvm.Proxy.Read((SS_Modbus_Register)61594, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61594).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61595, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61595).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61596, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61596).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61597, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61597).ToString(), DataType = "UInt16", Data = us });

            _dvm.Proxy.Read((SS_Modbus_Register)61599, out us);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)61599).ToString(), DataType = "UInt16", Data = us });

            float f;
            // The floats sit 8 registers apart within a group of four, and the groups start 128
            // registers apart: 62560, 62688, 62816, 62944.
            _dvm.Proxy.Read((SS_Modbus_Register)62560, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62560).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62568, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62568).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62576, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62576).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62584, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62584).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62688, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62688).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62696, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62696).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62704, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62704).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62712, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62712).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62816, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62816).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62824, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62824).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62832, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62832).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62840, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62840).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62944, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62944).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62952, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62952).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62960, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62960).ToString(), DataType = "float", Data = f });

            _dvm.Proxy.Read((SS_Modbus_Register)62968, out f);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable { Name = ((SS_Modbus_Register)62968).ToString(), DataType = "float", Data = f });
        }

        /// <summary>
        /// Four gain/offset float pairs from 0xF060 to 0xF06E, with two registers per value and
        /// four per pair.
        /// </summary>
        void ReadScalingConfigurations()
        {
            GetScalingRegisterConfiguration((SS_Modbus_Register)0xF060, (SS_Modbus_Register)0xF062);
            GetScalingRegisterConfiguration((SS_Modbus_Register)0xF064, (SS_Modbus_Register)0xF066);
            GetScalingRegisterConfiguration((SS_Modbus_Register)0xF068, (SS_Modbus_Register)0xF06A);
            GetScalingRegisterConfiguration((SS_Modbus_Register)0xF06C, (SS_Modbus_Register)0xF06E);
        }
        /// <summary>
        /// The gain entry is added before the offset entry; Enum.GetName gives a null Name for a
        /// number with no member.
        /// </summary>
        void GetScalingRegisterConfiguration(SS_Modbus_Register gainReg, SS_Modbus_Register offsetReg)
        {
            float val;
            _dvm.Proxy.Read(gainReg, out val, 0);
            float offset;
            _dvm.Proxy.Read(offsetReg, out offset, 0);
            _configuration.SCALING_REGISTERS.Add(new ScalarConfigurable { Name = Enum.GetName(typeof(SS_Modbus_Register), gainReg), DataType = "float", Data = val });
            _configuration.SCALING_REGISTERS.Add(new ScalarConfigurable { Name = Enum.GetName(typeof(SS_Modbus_Register), offsetReg), DataType = "float", Data = offset });
        }
        void WriteScalingGainOffsetConfiguration()
        {
            // Scaling entries are written back by name, each as a float.
            WriteDeviceByConfigurationName(_configuration.SCALING_REGISTERS);
        }
        /// <summary>
        /// Reads 61450, sets bit 10, clears bit 12, writes the saved settings, then sets bit 12.
        /// The method has no await, so it finishes synchronously before its task is returned.
        /// </summary>
        async Task WriteDeviceConfiguration()
        {
            SS_Modbus_Register tempsRegister;
            ushort systemControl = 0;

            //WriteConfigurables
            _dvm.Proxy.Read((SS_Modbus_Register)61450, out systemControl);
            // Example: a read of 0x1003 becomes 0x1403 here, 0x0403 after the mask, and 0x1403
            // again after the final OR below.
            systemControl |= 1 << 10;
            systemControl &= 0xEFFF;
            _dvm.Proxy.Write((SS_Modbus_Register)61450, systemControl);

            foreach (ScalarConfigurable dc in _configuration.DEVICE_CONFIGURABLES)
            {
                // Entries whose Name is not an enum member are skipped; an unknown DataType writes
                // nothing but is still logged.
                if (Enum.IsDefined(typeof(SS_Modbus_Register), dc.Name) && Enum.TryParse(dc.Name, out tempsRegister))
                {
                    switch (dc.DataType)
                    {
                        case "UInt16":
                            {
                                // Convert throws OverflowException for values outside the target
                                // type's range, such as 70000 for UInt16.
                                ushort usResult = Convert.ToUInt16(dc.Data);
                                _dvm.Proxy.Write(tempsRegister, usResult, 0);
                            }
                            break;
                        case "UInt32":
                            {
                                UInt32 uResult = Convert.ToUInt32(dc.Data);
                                _dvm.Proxy.Write(tempsRegister, uResult, 0);
                            }
                            break;
                        case "float":
                            {
                                Single fResult = Convert.ToSingle(dc.Data);
                                _dvm.Proxy.Write(tempsRegister, fResult, 0);
                            }
                            break;
                    }
                    _dvm.UILogger.LogDebug.Invoke("Configurables WriteDeviceConfiguration:", string.Format("{0} - {1}", dc.Name, dc.Data));
                }
            }

            // The final write uses the value read at the start, so if 61450 was among the saved
            // entries, the value the loop wrote is replaced here.
            systemControl |= 1 << 12;
            _dvm.Proxy.Write((SS_Modbus_Register)61450, systemControl);
        }
        void WriteDeviceByConfigurationName(IList<ScalarConfigurable> fields)
        {
            float value;
            SS_Modbus_Register modbusRegister;
            foreach (ScalarConfigurable csvDesc in fields)
            {
                // The upper-cased text must exactly match an enum member name; entries whose name
                // or value fails to parse are skipped silently, and every value is written as a
                // float.
                if (Enum.TryParse(csvDesc.Name.ToUpper(), out modbusRegister) && Single.TryParse(csvDesc.Data.ToString(), out value))
                {
                    _dvm.Proxy.Write(modbusRegister, value, 0);
                }
            }
        }
        void ReadBlockParameterConfigurations()
        {
            // Reads 32 floats from 0xF300 to 0xF33E, two registers each.
            int blockParameters = 0xF300;
            float _result = 0.0f;
            for (int i = 0; i < _functionBlockSize; i++)
            {
                _dvm.Proxy.Read(blockParameters, out _result);
                // Rounded to two decimals through double, so 1.23456 is stored as the nearest
                // float to 1.23.
                _configuration.BLOCK_PARAMETERS.Add(new ScalarConfigurable { Name = $"BP{PeldenorIOUtils.ToParameterIndex(i)}", DataType = "float", Data = (float)Math.Round(_result, 2) });
                blockParameters += 2;
            }
        }
        void WriteBlockParameterConfiguration()
        {
            // The address advances even when parsing fails, so an unreadable entry leaves its
            // register untouched and later entries keep their addresses.
            int blockParameters = 0xF300;
            foreach (ScalarConfigurable fbp in _configuration.BLOCK_PARAMETERS)
            {
                float result;
                if (Single.TryParse(fbp.Data.ToString(), out result))
                {
                    _dvm.Proxy.Write(blockParameters, result);
                }
                blockParameters += 2;
            }
        }

        void ReadUserParameters()
        {
            // For i = 3 the value is read from 0xF046 and the name from 0xF758; unlike ReadNames,
            // an empty name stays empty.
            ushort srcRegister = 0xF040;
            ushort nameRegister = 0xF740;
            float val = 0;
            byte[] valueName = new byte[_paramNameSize];
            string name = string.Empty;
            for (int i = 0; i < _userParameterSize; i++)
            {
                _dvm.Proxy.Read(srcRegister, out val);
                _dvm.Proxy.Read(nameRegister + 8 * i, out valueName, _paramNameSize);
                name = PeldenorEncoder.GetString(valueName);
                _configuration.PARAMETERS.Add(new NameValueConfigurable<float> { Name = $"P{PeldenorIOUtils.ToParameterIndex(i)}", ParameterName = name, Data = val });
                srcRegister += 2;
            }
        }

        void ReadFunctionBlocks()
        {
            // The block type is funcWord & 0x1e: 0 is alarm, 0x06 is control and 0x1e ends the
            // scan. Any other value skips one word. i counts headers examined, not registers, so a
            // block of several words counts once.
            uint funcWord = 0;
            IFunctionBlock fbl = null;
            int registerBase = 0xF200;
            for (int i = 0; i <= 31; i++) //0 to 31
            {
                _dvm.Proxy.Read(registerBase, out funcWord);
                switch (funcWord & 0x001e)
                {
                    case 0: //Alarms
                        fbl = new AlarmFunctionBlock();
                        fbl.FunctionBaseRegister = registerBase;
                        // CreateFunctionBlock returns the address of the block's last word, so the
                        // += 2 below lands on the next header. With WordCount 3 at 0xF200, it
                        // reads 0xF202 and 0xF204, and the next header is 0xF206.
                        registerBase = CreateFunctionBlock(funcWord, registerBase, fbl);
                        break;
                    case 0x06: //Controls
                        fbl = new ControlFunctionBlock();
                        fbl.FunctionBaseRegister = registerBase;
                        registerBase = CreateFunctionBlock(funcWord, registerBase, fbl);
                        break;
                    // The terminator WriteProgramConfiguration writes, 0xffffff7f, has all four
                    // bits of this mask set, so the scan stops there.
                    case 0x001e:
                        return;
                }
                registerBase += 2;
                funcWord = 0;
            }
        }
        async Task WriteProgramConfiguration()
        {
            // Same handling of 61450 as WriteDeviceConfiguration: bit 10 set and bit 12 cleared
            // before the writes, bit 12 set after them.
            ushort systemControl = 0;
            _dvm.Proxy.Read((SS_Modbus_Register)61450, out systemControl);
            systemControl |= 1 << 10;
            systemControl &= 0xEFFF;
            _dvm.Proxy.Write((SS_Modbus_Register)61450, systemControl);

            int i = 0;
            foreach (NameValueConfigurable<float> nvc in _configuration.PARAMETERS)
            {
                // Addresses follow list position with the same formulas as ReadUserParameters;
                // each name is written before its value.
                int srcRegister = 0xF040 + (i * 2);
                int nameRegister = 0xF740 + ((i) * 8);
                byte[] nameB = PeldenorEncoder.GetBytes(nvc.ParameterName, _paramNameSize);

                _dvm.Proxy.Write(nameRegister, nameB);
                _dvm.Proxy.Write(srcRegister, nvc.Data);
                i++;
            }
            // A 1 second pause separates the parameter writes from the function words.
            await Task.Delay(1000);

            int functionBlocksRegisterBase = 0xF200;
            int count = 0;
            // Words are flattened in block order, and each uint takes sizeof(uint)/2 = 2
            // registers. Blocks of 4, 2 and 3 words fill 0xF200 to 0xF210, and the terminator goes
            // to 0xF212.
            foreach (uint u in _configuration.FUNCTION_BLOCKS.SelectMany(ss => ss.FunctionWordList).ToList())
            {
                _dvm.Proxy.Write(functionBlocksRegisterBase, u);
                functionBlocksRegisterBase += sizeof(uint) / 2;
                count++;
            }
            // 0xffffff7f & 0x1e equals 0x1e, which ReadFunctionBlocks treats as the end marker.
            uint functionBlockTerminator = 0xffffff7f;
            _dvm.Proxy.Write(functionBlocksRegisterBase, functionBlockTerminator);

            systemControl |= 1 << 12;
            _dvm.Proxy.Write((SS_Modbus_Register)61450, systemControl);
            // Waits 2 seconds after setting bit 12 before returning to Import.
            await Task.Delay(2000);
        }
        /// <summary>
        /// The first word is already read; WordCount - 1 more are read at 2-register steps. A
        /// WordCount of 1 or less reads nothing and returns the base unchanged. All words go into
        /// FUNCTION_BLOCKS as one item, and the return value is the address of the last word read.
        /// </summary>
        int CreateFunctionBlock(uint firstWord, int fbRegisterBase, IFunctionBlock block)
        {
            uint fw2 = 0;
            ItemCollectionConfigurable<uint> _functionBlock = new ItemCollectionConfigurable<uint>();
            _functionBlock.FunctionWordList.Add(firstWord);

            int functionWordCount = block.WordCount;
            functionWordCount--;
            while (functionWordCount > 0)
            {
                functionWordCount--;
                fbRegisterBase += 2;
                _dvm.Proxy.Read(fbRegisterBase, out fw2);
                _functionBlock.FunctionWordList.Add(fw2);
            }
            _configuration.FUNCTION_BLOCKS.Add(_functionBlock);
            return fbRegisterBase;
        }
    }
}
