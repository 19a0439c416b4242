/*
 * Copies a sensor device's configuration between its registers and an in-memory ConfigurationFile
 * model that JsonWrappers serializes to, or deserializes from, a file. The Read methods pull
 * names, device registers, scaling, block and user parameters, function-block words, user
 * calibrations and output mappings through the view model's Proxy and append them to the model's
 * lists; Export adds a header and writes the model to the header's path. Import and
 * LoadConfiguration go the other way, wrapping their writes in SYSTEM_CONTROL config-mode bits,
 * then requesting a power reset and polling for it. Read and Write halves must keep the same key
 * strings and list orders, because entries are matched by name or by position.
 */
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Peldenor.Configuration.SmartSensor
{
    public class ImportExport
    {
        /// <summary>
        /// Byte length of device, channel and parameter names. ReadNames, WriteNames,
        /// WriteDeviceName, ReadHeader and SaveConfiguration use it, and WriteProgramConfiguration
        /// also encodes parameter names with it, which lines up with _paramNameSize only because
        /// both are 16.
        /// </summary>
        const int _nameMaxLength = 16;
        /// <summary>
        /// Number of user parameters ReadUserParameters reads, starting at value address 0xF040 in
        /// steps of 2. WriteProgramConfiguration instead writes as many as the PARAMETERS list
        /// holds.
        /// </summary>
        const int _userParameterSize = 16;
        /// <summary>
        /// Byte length of one user parameter name, read from 0xF740 + 8 * index.
        /// </summary>
        const int _paramNameSize = 16;
        /// <summary>
        /// Used only as the count of block-parameter floats read from 0xF300 upward.
        /// ReadFunctionBlocks has its own literal limit of 32 iterations.
        /// </summary>
        const int _functionBlockSize = 32;

        /// <summary>
        /// Supplies the Proxy for register access and the UILogger. Many methods cast it to
        /// SmartSensorDeviceViewModel, so another subclass raises InvalidCastException, which
        /// Export, Import, SaveConfiguration and LoadConfiguration catch and log.
        /// </summary>
        private DeviceViewModel _dvm;

        /// <summary>
        /// The single model the Read methods fill and the Write methods consume. The Read methods
        /// only append, so reading twice into the same instance duplicates entries, and the
        /// position-based writers would then send the extras to later addresses.
        /// </summary>
        ConfigurationFile _configuration;

        /// <summary>
        /// Starts an empty model with a blank header and empty lists, so SaveConfiguration and the
        /// Load methods can work without a file; HEADER.FullPath stays null here.
        /// </summary>
        public ImportExport(DeviceViewModel dvm)
        {
            _dvm = dvm;

            _configuration = new ConfigurationFile();
            _configuration.HEADER = new FileHeader();
            _configuration.SENSORS_NAMES = new List<ScalarConfigurable>();
            _configuration.OUTPUTS_NAMES = new List<ScalarConfigurable>();
            _configuration.DEVICE_CONFIGURABLES = new List<ScalarConfigurable>();
            _configuration.SCALING_REGISTERS = new List<ScalarConfigurable>();
            _configuration.PARAMETERS = new List<NameValueConfigurable<float>>();
            _configuration.BLOCK_PARAMETERS = new List<ScalarConfigurable>();
            _configuration.FUNCTION_BLOCKS = new List<ItemCollectionConfigurable<uint>>();
            _configuration.SENSORS_USER_CALIBRATIONS = new List<ScalarConfigurable>();
            _configuration.OUTPUTS_MAPPED_INPUT = new List<ScalarConfigurable>();
        }

        /// <summary>
        /// When inFilePath is given, that file is read, its header is kept and pointed at path, and
        /// its lists are emptied so the Read methods can refill them for Export. Otherwise path
        /// itself is the file to load, with every list kept for Import or LoadConfiguration. Either
        /// way the file is opened immediately, so a missing file throws out of the constructor.
        /// </summary>
        public ImportExport(DeviceViewModel dvm, string path, string inFilePath = "")
        {
            _dvm = dvm;

            if (!string.IsNullOrEmpty(inFilePath))
            {
                IniConfigurationFile(path, inFilePath);
                return;
            }

            // An empty outputPath tells ConfigurationFromFile to keep the lists as loaded. A null
            // deserialization result is left null here, which is what the guards in Import and
            // HardwareValidated catch.
            ConfigurationFromFile(string.Empty, path);
        }

        /// <summary>
        /// Fills the model from the device, header first, then overwrites the file at
        /// HEADER.FullPath with the whole model. Any exception in a read or in the write is logged
        /// and swallowed, so the caller gets no signal; a failing read skips the file write
        /// entirely.
        /// </summary>
        internal void Export()
        {
            try
            {
                ReadHeader();
                ReadDeviceConfiguration();
                ReadNames();
                ReadScalingConfigurations();
                ReadBlockParameterConfigurations();
                ReadUserParameters();
                ReadFunctionBlocks();
                ReadSensorUserCalibrations();
                ReadOutputMappings();

                // File.CreateText truncates an existing file. The using block disposes the writer,
                // which flushes the serialized text to disk.
                using (StreamWriter outputFile = File.CreateText(_configuration.HEADER.FullPath))
                    JsonWrappers.JsonSerialization(outputFile, _configuration);
            }
            catch (Exception e)
            {
                _dvm.UILogger.LogDebug("SaveConfiguration", "Failed: " + e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Writes the loaded model to the device and returns int.MaxValue on success or -1 after
        /// logging an exception. Names and block parameters go first; WriteProgramConfiguration and
        /// WriteDeviceConfiguration each wrap their writes in SYSTEM_CONTROL bits; the power reset
        /// follows once everything is written. The global pause flag is cleared on both the success
        /// path and the failure path.
        /// </summary>
        internal async Task<int> Import()
        {
            // A null model means the file deserialized to null. The throw happens before the pause
            // flag is set and outside the try, so callers see the exception instead of -1.
            if (_configuration == null)
            {
                throw new ArgumentNullException("_configuration");
            }

            GlobalSettings.Instance.DeviceRefreshDataPause = true;
            try
            {
                WriteNames();
                WriteBlockParameterConfiguration();
                await WriteProgramConfiguration();
                WriteDeviceName();
                await WriteDeviceConfiguration();

                // Requests a power reset. The loop then waits for the POWER_RESET bit in
                // SYSTEM_STATUS, polling every 500 ms for at most 1000 rounds, about 500 seconds.
                // Because status starts at 0, at least one delay and one read always happen.
                _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, ((ushort)(SmartSensor_Triggers.POWER_RESET)), 0);
                ushort status = 0;
                int total = 1000;
                while ((ushort)(status & (ushort)SmartSensor_Status.POWER_RESET) == 0 && total > 0)
                {
                    await Task.Delay(500);
                    _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out status);
                    // total is decremented inside this log call's arguments, and that is the only
                    // place the counter changes. Removing or moving this line would leave the loop
                    // waiting for the bit with no limit.
                    _dvm.UILogger.LogDebug("Import", string.Format("Power Reset timeout!! {0}, #{1}", status & (ushort)SmartSensor_Status.POWER_RESET, total--));
                }

                // Once the reset bit is seen, a fixed 5 s wait comes first. The second
                // WriteDeviceConfiguration then runs only when IsOutputMappingEnabledDevice is
                // false, writing the same DEVICE_CONFIGURABLES list again.
                await Task.Delay(5000);
                if (!((SmartSensorDeviceViewModel)_dvm).IsOutputMappingEnabledDevice)
                {
                    await WriteDeviceConfiguration();
                }
                GlobalSettings.Instance.DeviceRefreshDataPause = false;
            }
            catch (Exception e)
            {
                GlobalSettings.Instance.DeviceRefreshDataPause = false;
                _dvm.UILogger.LogDebug("Import", "Failed: " + e.Message + "\r\n" + e.StackTrace);
                return -1;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Compares the file's recorded hardware type with the caller's string using ordinal,
        /// case-sensitive string Equals. ReadHeader stores an enum name when the type parses as
        /// SS_Base_Module_Types, so callers must pass that same form.
        /// </summary>
        internal bool HardwareValidated(string hardwareType)
        {
            if (_configuration == null)
            {
                throw new ArgumentNullException("_configuration");
            }
            return _configuration.HEADER.HardwareType.Equals(hardwareType);
        }

        /// <summary>
        /// Refreshes the in-memory model from the device the way Export does, but among header
        /// fields it sets only DeviceName, and it writes no file. The lists are appended to, so it
        /// expects a freshly built model. Failures are logged and leave whatever was read so far in
        /// the lists.
        /// </summary>
        internal void SaveConfiguration()
        {
            try
            {
                byte[] deviceName;
                _dvm.Proxy.Read<SS_Modbus_Register, byte[]>(SS_Modbus_Register.DEVICE_NAME, out deviceName, _nameMaxLength);
                // A null read becomes an empty name, which WriteDeviceName later treats as leaving
                // the device's name untouched.
                _configuration.HEADER.DeviceName = deviceName == null ? string.Empty : PeldenorEncoder.GetString(deviceName);

                ReadDeviceConfiguration();
                ReadNames();
                ReadScalingConfigurations();
                ReadBlockParameterConfigurations();
                ReadUserParameters();
                ReadFunctionBlocks();
                ReadSensorUserCalibrations();
                ReadOutputMappings();
            }
            catch (Exception e)
            {
                _dvm.UILogger.LogDebug("SaveConfiguration", "Failed: " + e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Runs the same write sequence and power-reset wait as Import. It has no 5 s settle, no
        /// second device write and no result code, and exceptions are only logged.
        /// </summary>
        internal async Task LoadConfiguration()
        {
            GlobalSettings.Instance.DeviceRefreshDataPause = true;
            try
            {
                WriteNames();
                WriteBlockParameterConfiguration();
                await WriteProgramConfiguration();
                WriteDeviceName();
                await WriteDeviceConfiguration();

                // This power-reset request and wait match Import's loop, including the counter
                // that only the log call decrements.
                _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.TRIGGER_REQUESTS, ((ushort)(SmartSensor_Triggers.POWER_RESET)), 0);
                ushort status = 0;
                int total = 1000;
                while ((ushort)(status & (ushort)SmartSensor_Status.POWER_RESET) == 0 && total > 0)
                {
                    await Task.Delay(500);
                    _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_STATUS, out status);
                    _dvm.UILogger.LogDebug("LoadConfiguration", string.Format("Power Reset timeout!! {0}, #{1}", status & (ushort)SmartSensor_Status.POWER_RESET, total--));
                }

            }
            catch (Exception e)
            {
                _dvm.UILogger.LogDebug("LoadConfiguration", e.Message + "\r\n" + e.StackTrace);
            }
        }

        #region misc members

        /// <summary>
        /// Drops HEADER and clears each list in place, keeping the list objects themselves.
        /// </summary>
        internal void CleanUp()
        {
            _configuration.HEADER = null;
            _configuration?.BLOCK_PARAMETERS.Clear();
            _configuration?.DEVICE_CONFIGURABLES.Clear();
            _configuration?.FUNCTION_BLOCKS.Clear();
            _configuration?.OUTPUTS_MAPPED_INPUT.Clear();
            _configuration?.OUTPUTS_NAMES.Clear();
            _configuration?.PARAMETERS.Clear();
            _configuration?.SCALING_REGISTERS.Clear();
            _configuration?.SENSORS_NAMES.Clear();
            _configuration?.SENSORS_USER_CALIBRATIONS.Clear();
        }

        /// <summary>
        /// Loads inFilePath with path as the new output path, and ConfigurationFromFile clears the
        /// lists only when path is non-empty. If the file deserializes to null, a fresh model is
        /// built whose header holds only FullPath = path, so Export still has a target file.
        /// </summary>
        private void IniConfigurationFile(string path, string inFilePath = "")
        {
            ConfigurationFromFile(path, inFilePath);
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
                    SENSORS_USER_CALIBRATIONS = new List<ScalarConfigurable>(),
                    OUTPUTS_MAPPED_INPUT = new List<ScalarConfigurable>()
                };
            }
        }

        /// <summary>
        /// Deserializes the whole file text into _configuration, replacing any previous model. A
        /// non-empty outputPath keeps the header, redirects FullPath to outputPath and clears all
        /// nine lists the constructors create, so data that came from the file is not exported
        /// again alongside new reads.
        /// </summary>
        private void ConfigurationFromFile(string outputPath, string inFilePath)
        {
            using (StreamReader reader = new StreamReader(inFilePath))
            {
                _configuration = JsonWrappers.JsonDeserialization<ConfigurationFile>(reader.ReadToEnd());
                if (_configuration != null && !string.IsNullOrEmpty(outputPath))
                {
                    _configuration.HEADER.FullPath = outputPath;
                    _configuration.SENSORS_NAMES.Clear();
                    _configuration.OUTPUTS_NAMES.Clear();
                    _configuration.DEVICE_CONFIGURABLES.Clear();
                    _configuration.SCALING_REGISTERS.Clear();
                    _configuration.PARAMETERS.Clear();
                    _configuration.BLOCK_PARAMETERS.Clear();
                    _configuration.FUNCTION_BLOCKS.Clear();
                    _configuration.SENSORS_USER_CALIBRATIONS.Clear();
                    _configuration.OUTPUTS_MAPPED_INPUT.Clear();
                }
                reader.Close();
            }
        }

        #endregion

        #region Headers

        /// <summary>
        /// Fills the header from several sources: author text with the current time, the device
        /// name register, and firmware and core versions looked up by name in DeviceAttributes,
        /// which are null when no attribute matches. It also sets the hardware version register
        /// formatted by ConvertUtil, the hardware type and the view model's DeviceVersion. Revision
        /// is always blanked.
        /// </summary>
        private void ReadHeader()
        {
            SmartSensorDeviceViewModel vm = (SmartSensorDeviceViewModel)_dvm;

            _configuration.HEADER.Author = ("SYNC User" + PeldenorExtensions.GetFormattedDateTimeNowString(DateTime.Now));

            byte[] deviceName;
            _dvm.Proxy.Read<SS_Modbus_Register, byte[]>(SS_Modbus_Register.DEVICE_NAME, out deviceName, _nameMaxLength);
            _configuration.HEADER.DeviceName = deviceName == null ? string.Empty : PeldenorEncoder.GetString(deviceName);

            _configuration.HEADER.Revision = string.Empty;

            _configuration.HEADER.FirmwareVersion = _dvm.DeviceAttributes.Where(
                qq => qq.Name.Equals("Firmware")).
                Select(ss => ss.Value).FirstOrDefault();

            uint temp_ver;
            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.HARDWARE_VERSION, out temp_ver);
            _configuration.HEADER.HardwareVersion = ConvertUtil.VersionToString(ref temp_ver);

            _configuration.HEADER.CoreVersion = _dvm.DeviceAttributes.Where(
                qq => qq.Name.Equals("Core")).
                Select(ss => ss.Value).FirstOrDefault();

            SS_Base_Module_Types res;
            // Enum.TryParse also accepts numeric text, so a type whose ToString is a number maps
            // to the matching member name when one exists. Unparsable text is stored as it is, and
            // HardwareValidated compares against whichever form lands here.
            if (Enum.TryParse<SS_Base_Module_Types>(vm.HardwareType.ToString(), out res))
            {
                _configuration.HEADER.HardwareType = res.ToString();
            }
            else
            {
                _configuration.HEADER.HardwareType = vm.HardwareType.ToString();
            }

            // A null DeviceVersion leaves ConfiguratorVersion null instead of throwing.
            _configuration.HEADER.ConfiguratorVersion = vm.DeviceVersion?.ToString();
        }

        #endregion

        #region Channels/Sensors

        /// <summary>
        /// Reads 4 sensor names and 4 output names of 16 bytes each, at 0xF700 + 8i and 0xF720 +
        /// 8i; for i = 2 these are 0xF710 and 0xF730. Entries are keyed S0..S3 and O0..O3, and a
        /// name that decodes to null or empty is replaced with its key, so exported channel names
        /// are never empty.
        /// </summary>
        private void ReadNames()
        {
            byte[] name = new byte[_nameMaxLength];
            for (int i = 0; i < 4; i++)
            {
                _dvm.Proxy.Read<SS_Modbus_Register, byte[]>((SS_Modbus_Register)(0xF700 + (i * 8)), out name, _nameMaxLength);
                var s = PeldenorEncoder.GetString(name);
                s = string.IsNullOrEmpty(s) ? $"S{i}" : s;
                _configuration.SENSORS_NAMES.Add(new ScalarConfigurable
                {
                    Name = string.Format("S{0}", i),
                    DataType = "String",
                    Data = s
                });

                name = new byte[_nameMaxLength];
                _dvm.Proxy.Read<SS_Modbus_Register, byte[]>((SS_Modbus_Register)(0xF720 + (i * 8)), out name, _nameMaxLength);
                s = PeldenorEncoder.GetString(name);
                s = string.IsNullOrEmpty(s) ? $"O{i}" : s;
                _configuration.OUTPUTS_NAMES.Add(new ScalarConfigurable
                {
                    Name = string.Format("O{0}", i),
                    DataType = "String",
                    Data = s
                });
            }
        }

        /// <summary>
        /// Writes names back by list position, not by the S/O key: entry i goes to 0xF700 + 8i or
        /// 0xF720 + 8i. The sensor range starts only 32 addresses below the output range, so a
        /// fifth sensor entry (i = 4) would land on 0xF720, the first output name. Each name is
        /// encoded to the 16-byte field size.
        /// </summary>
        internal void WriteNames()
        {
            byte[] data;
            for (int i = 0; i < _configuration.SENSORS_NAMES.Count; i++)
            {
                data = PeldenorEncoder.GetBytes(_configuration.SENSORS_NAMES[i].Data.ToString(), _nameMaxLength);
                _dvm.Proxy.Write<SS_Modbus_Register, byte[]>((SS_Modbus_Register)(0xF700 + (i * 8)), data);
            }
            for (int i = 0; i < _configuration.OUTPUTS_NAMES.Count; i++)
            {
                data = PeldenorEncoder.GetBytes(_configuration.OUTPUTS_NAMES[i].Data.ToString(), _nameMaxLength);
                _dvm.Proxy.Write<SS_Modbus_Register, byte[]>((SS_Modbus_Register)(0xF720 + (i * 8)), data);
            }
        }
        #endregion

        #region Devce Profile

        /// <summary>
        /// Writes the header's device name as 16 bytes. A null model or an empty name leaves the
        /// register untouched, which covers the case where the name read during export came back
        /// null.
        /// </summary>
        internal void WriteDeviceName()
        {
            if (_configuration == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(_configuration.HEADER.DeviceName))
            {
                byte[] data = PeldenorEncoder.GetBytes(_configuration.HEADER.DeviceName, _nameMaxLength);
                _dvm.Proxy.Write<SS_Modbus_Register, byte[]>(SS_Modbus_Register.DEVICE_NAME, data);
            }
        }

        /// <summary>
        /// Reads a fixed sequence of registers and appends each one keyed by its SS_Modbus_Register
        /// name, with a DataType tag of UInt16, UInt32 or float. WriteDeviceConfiguration resolves
        /// the key back to a register and picks the write width from the tag, so key and tag must
        /// match the register's real size. Each output descriptor is followed by ReadOutputMapping,
        /// which may add scale entries, so the list length depends on how the outputs are set up.
        /// </summary>
        private void ReadDeviceConfiguration()
        {
            ushort u_temp;
            uint ui_temp;
            float f_temp;

            // This read uses the raw address 0xF006, but the entry is named
            // LIST_INDEX_BLOCK_START. On import the write goes to whatever address that enum
            // member holds, not to 0xF006 directly.
            _dvm.Proxy.Read<int, ushort>(0xF006, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.LIST_INDEX_BLOCK_START.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.USER_HOURS, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.USER_HOURS.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.EVENT_0_TIMEBASE, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.EVENT_0_TIMEBASE.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.EVENT_1_TIMEBASE, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.EVENT_1_TIMEBASE.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SYSTEM_CONTROL.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.INTERRUPT_CONTROL, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.INTERRUPT_CONTROL.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_START_TIME, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.EXTRACT_START_TIME.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.EXTRACT_END_TIME, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.EXTRACT_END_TIME.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_0_DEFINITION, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_DEFINITION.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_0_UNITS, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_UNITS.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_1_DEFINITION, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_DEFINITION.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_1_UNITS, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_UNITS.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_2_DEFINITION, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_DEFINITION.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_2_UNITS, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_UNITS.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_3_DEFINITION, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_DEFINITION.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, uint>(SS_Modbus_Register.SENSOR_3_UNITS, out ui_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_UNITS.ToString(),
                DataType = "UInt32",
                Data = ui_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.OUTPUT_0_DESCRIPTOR, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.OUTPUT_0_DESCRIPTOR.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });
            // Passing the descriptor just read places the low and high scale entries right after
            // their output's descriptor in the list, so they are written back in that same order.
            ReadOutputMapping(0, u_temp);

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.OUTPUT_1_DESCRIPTOR, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.OUTPUT_1_DESCRIPTOR.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });
            ReadOutputMapping(1, u_temp);

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.OUTPUT_2_DESCRIPTOR, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.OUTPUT_2_DESCRIPTOR.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });
            ReadOutputMapping(2, u_temp);

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.OUTPUT_3_DESCRIPTOR, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.OUTPUT_3_DESCRIPTOR.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });
            ReadOutputMapping(3, u_temp);

            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SEEK_SKIP_SIZE, out u_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SEEK_SKIP_SIZE.ToString(),
                DataType = "UInt16",
                Data = u_temp
            });


            // The four float parameters of each of the four sensors follow, sixteen entries in
            // all, each tagged float.
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_0_PARAMETER_0_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_PARAMETER_0_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_0_PARAMETER_1_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_PARAMETER_1_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_0_PARAMETER_2_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_PARAMETER_2_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_0_PARAMETER_3_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_0_PARAMETER_3_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_1_PARAMETER_0_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_PARAMETER_0_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_1_PARAMETER_1_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_PARAMETER_1_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_1_PARAMETER_2_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_PARAMETER_2_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_1_PARAMETER_3_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_1_PARAMETER_3_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_2_PARAMETER_0_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_PARAMETER_0_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_2_PARAMETER_1_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_PARAMETER_1_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_2_PARAMETER_2_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_PARAMETER_2_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_2_PARAMETER_3_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_2_PARAMETER_3_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });

            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_3_PARAMETER_0_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_PARAMETER_0_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_3_PARAMETER_1_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_PARAMETER_1_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_3_PARAMETER_2_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_PARAMETER_2_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
            _dvm.Proxy.Read<SS_Modbus_Register, float>(SS_Modbus_Register.SENSOR_3_PARAMETER_3_VALUE, out f_temp);
            _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
            {
                Name = SS_Modbus_Register.SENSOR_3_PARAMETER_3_VALUE.ToString(),
                DataType = "float",
                Data = f_temp
            });
        }

        /// <summary>
        /// Adds an output's low and high scale floats to DEVICE_CONFIGURABLES when its descriptor
        /// has the mapping bit set. Low scale is at 0xF1F0 + 4i and high scale at 0xF1F2 + 4i, so
        /// output 1 uses 0xF1F4 and 0xF1F6. Each entry's name is the enum member whose numeric
        /// value equals the address.
        /// </summary>
        private void ReadOutputMapping(int outputIndex, ushort outputDefinintion)
        {
            if (IsDeviceOutputMappingEnabled(outputDefinintion))
            {
                float temp = 0.0f;
                // Low scale
                int address = 0xF1F0 + (4 * outputIndex);
                _dvm.Proxy.Read<int, float>(address, out temp);
                string key = Enum.GetName(typeof(SS_Modbus_Register), address);
                _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
                {
                    Name = key,
                    DataType = "float",
                    Data = temp
                });

                // high scale
                address = 0xF1F2 + (4 * outputIndex);
                _dvm.Proxy.Read<int, float>(address, out temp);
                key = Enum.GetName(typeof(SS_Modbus_Register), address);
                _configuration.DEVICE_CONFIGURABLES.Add(new ScalarConfigurable
                {
                    Name = key,
                    DataType = "float",
                    Data = temp
                });
            }
        }

        /// <summary>
        /// Tests bit 12 of the descriptor: shifting right by 8 moves it to bit 4, where the 0x10
        /// mask checks it. For 0x1003 the shift gives 0x10, so mapping is on; for 0x0F03 it gives
        /// 0x0F and the mask yields 0.
        /// </summary>
        private bool IsDeviceOutputMappingEnabled(ushort outputDefinintion)
        {
            return ((outputDefinintion >> 8) & 0x10) > 0;
        }

        /// <summary>
        /// When IsOutputMappingEnabledDevice is true, returns a new list without the eight
        /// OUTPUT_n_LOW_SCALE and OUTPUT_n_HIGH_SCALE entries. Otherwise it returns the live
        /// DEVICE_CONFIGURABLES list itself, so changing that result changes the model.
        /// </summary>
        private IList<ScalarConfigurable> OutputMappingNotSupportedFilter()
        {
            if (((SmartSensorDeviceViewModel)_dvm).IsOutputMappingEnabledDevice)
            {
                return _configuration.DEVICE_CONFIGURABLES.Where(qq =>
                        qq.Name.Equals("OUTPUT_0_LOW_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_0_HIGH_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_1_LOW_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_1_HIGH_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_2_LOW_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_2_HIGH_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_3_LOW_SCALE") == false &&
                        qq.Name.Equals("OUTPUT_3_HIGH_SCALE") == false).Select(ss => ss).ToList();
            }
            else
            {
                return _configuration.DEVICE_CONFIGURABLES;
            }
        }
        #endregion

        #region User Calibration

        /// <summary>
        /// Reads calibration values only for sensors whose view model reports IsUserCalibration,
        /// using the sensor's own index rather than its position in CurrentSensors.
        /// </summary>
        private void ReadSensorUserCalibrations()
        {
            foreach (var sensorVM in ((SmartSensorDeviceViewModel)_dvm).CurrentSensors)
            {
                if (sensorVM.IsUserCalibration())
                {
                    ReadSensorUserCalibration(sensorVM.GetSensorIndex());
                }
            }
        }

        /// <summary>
        /// Each sensor's calibration registers sit 128 addresses apart (index &lt;&lt; 7): for
        /// sensor 2 the trigger is 0xF456 + 0x100 = 0xF556 and the low reading is at 0xF560. The
        /// value 0x800 is written to the trigger before reading, the same value
        /// WriteSensorUserCalibration writes. A NaN read drops that entry, so a file may hold fewer
        /// than four values per sensor, and the write side then skips the missing ones.
        /// </summary>
        private void ReadSensorUserCalibration(int sensorIndex)
        {
            ushort _calibrationTrigger = (ushort)(0xF456 + (sensorIndex << 7));
            float temp = 0;
            ushort caltrig_data = ((ushort)(0x800));
            _dvm.Proxy.Write(_calibrationTrigger, caltrig_data);

            ushort lowReading_reg = (ushort)(0xF460 + (sensorIndex << 7));
            _dvm.Proxy.Read(lowReading_reg, out temp);
            if (!float.IsNaN(temp))
            {
                _configuration.SENSORS_USER_CALIBRATIONS.Add(new ScalarConfigurable
                {
                    Name = string.Format("SENSOR_{0}_LOWREADING", sensorIndex),
                    DataType = "float",
                    Data = temp
                });
            }

            ushort lowActual_reg = (ushort)(0xF468 + (sensorIndex << 7));
            _dvm.Proxy.Read(lowActual_reg, out temp);
            if (!float.IsNaN(temp))
            {
                _configuration.SENSORS_USER_CALIBRATIONS.Add(new ScalarConfigurable
                {
                    Name = string.Format("SENSOR_{0}_LOWACTUAL", sensorIndex),
                    DataType = "float",
                    Data = temp
                });
            }

            ushort highReading_reg = (ushort)(0xF470 + (sensorIndex << 7));
            _dvm.Proxy.Read(highReading_reg, out temp);
            if (!float.IsNaN(temp))
            {
                // HEIGHREADING and HEIGHACTUAL are the exact keys WriteSensorUserCalibration
                // searches for. Changing the spelling on only one side would stop those values
                // from being written back.
                _configuration.SENSORS_USER_CALIBRATIONS.Add(new ScalarConfigurable
                {
                    Name = string.Format("SENSOR_{0}_HEIGHREADING", sensorIndex),
                    DataType = "float",
                    Data = temp
                });
            }

            ushort highActual_reg = (ushort)(0xF478 + (sensorIndex << 7));
            _dvm.Proxy.Read(highActual_reg, out temp);
            if (!float.IsNaN(temp))
            {
                _configuration.SENSORS_USER_CALIBRATIONS.Add(new ScalarConfigurable
                {
                    Name = string.Format("SENSOR_{0}_HEIGHACTUAL", sensorIndex),
                    DataType = "float",
                    Data = temp
                });
            }
        }
        #endregion

        #region Output Mappings

        /// <summary>
        /// Records each mapped output's InputMin and InputMax from the view model, not from device
        /// registers, into OUTPUTS_MAPPED_INPUT, and a null CurrentOutputs records nothing. The
        /// entry names are the same OUTPUT_n_LOW_SCALE and OUTPUT_n_HIGH_SCALE strings that
        /// OutputMappingNotSupportedFilter removes from DEVICE_CONFIGURABLES.
        /// </summary>
        private void ReadOutputMappings()
        {
            SmartSensorDeviceViewModel vm = (SmartSensorDeviceViewModel)_dvm;
            if (vm.CurrentOutputs == null)
            {
                return;
            }
            foreach (var outputVM in vm.CurrentOutputs)
            {
                if (outputVM.IsOutputMapped)
                {
                    ReadOutputMapping(outputVM._outputIndex, outputVM.InputMin, outputVM.InputMax);
                }
            }
        }

        /// <summary>
        /// Appends a low/high pair for one output. For outputIndex 2 the keys are
        /// OUTPUT_2_LOW_SCALE and OUTPUT_2_HIGH_SCALE, the names WriteOutputMappedInput looks up.
        /// </summary>
        private void ReadOutputMapping(int outputIndex, float inputMin, float inputMax)
        {
            _configuration.OUTPUTS_MAPPED_INPUT.Add(new ScalarConfigurable
            {
                Name = $"OUTPUT_{outputIndex}_LOW_SCALE",
                DataType = "float",
                Data = inputMin
            });

            _configuration.OUTPUTS_MAPPED_INPUT.Add(new ScalarConfigurable
            {
                Name = $"OUTPUT_{outputIndex}_HIGH_SCALE",
                DataType = "float",
                Data = inputMax
            });
        }

        /// <summary>
        /// Restores one sensor's calibration. It writes 0x800 to the trigger, then writes each of
        /// the four values found in the model to the addresses ReadSensorUserCalibration reads,
        /// then writes CalibrationState.Perform to the trigger and polls it. Only the first entry
        /// with a matching name is used, and missing entries are not written.
        /// </summary>
        private async Task WriteSensorUserCalibration(int sensorIndex)
        {
            ushort trigger = (ushort)(0xF456 + (sensorIndex << 7));
            ushort trigData = ((ushort)(0x800));
            _dvm.Proxy.Write(trigger, trigData);

            ushort reg_id;
            float val;
            object conf = _configuration.SENSORS_USER_CALIBRATIONS.Where(
                qq => qq.Name.Equals(string.Format("SENSOR_{0}_LOWREADING", sensorIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                reg_id = (ushort)(0xF460 + (sensorIndex << 7));
                _dvm.Proxy.Write(reg_id, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_LOWREADING - {1}", sensorIndex, val));

            }

            conf = _configuration.SENSORS_USER_CALIBRATIONS.Where(
                qq => qq.Name.Equals(string.Format("SENSOR_{0}_LOWACTUAL", sensorIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                reg_id = (ushort)(0xF468 + (sensorIndex << 7));
                _dvm.Proxy.Write(reg_id, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_LOWACTUAL - {1}", sensorIndex, val));
            }

            conf = _configuration.SENSORS_USER_CALIBRATIONS.Where(
                qq => qq.Name.Equals(string.Format("SENSOR_{0}_HEIGHREADING", sensorIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                reg_id = (ushort)(0xF470 + (sensorIndex << 7));
                _dvm.Proxy.Write(reg_id, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_HEIGHREADING - {1}", sensorIndex, val));
            }

            conf = _configuration.SENSORS_USER_CALIBRATIONS.Where(
                qq => qq.Name.Equals(string.Format("SENSOR_{0}_HEIGHACTUAL", sensorIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                reg_id = (ushort)(0xF478 + (sensorIndex << 7));
                _dvm.Proxy.Write(reg_id, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_HEIGHACTUAL - {1}", sensorIndex, val));
            }

            ushort calStatus = ((ushort)(CalibrationState.Perform));
            _dvm.Proxy.Write(trigger, calStatus);

            // Polls up to 10 times, 250 ms apart, about 2.5 s in all, and stops early when the
            // Busy bit clears. On timeout the method still returns normally, and the last status
            // read is logged but not returned.
            for (int timeout = 0; timeout < 10; timeout++)
            {
                await Task.Delay(250);
                _dvm.Proxy.Read(trigger, out calStatus);
                // Completed on success or error
                if ((calStatus & ((ushort)(CalibrationState.Busy))) == 0)
                {
                    // Finished
                    break;
                }
            }
            _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_CALIBRATE_STATUS - {0}", calStatus));
        }

        /// <summary>
        /// Writes an output's mapped low and high scale from OUTPUTS_MAPPED_INPUT to 0xF1F0 + 4i
        /// and 0xF1F2 + 4i, the addresses ReadOutputMapping(int, ushort) reads; for output 3 that
        /// is 0xF1FC and 0xF1FE. The method contains no await, so it completes synchronously.
        /// </summary>
        private async Task WriteOutputMappedInput(int outputIndex)
        {
            float val;
            int address;
            object conf = _configuration.OUTPUTS_MAPPED_INPUT.Where(
                qq => qq.Name.Equals(string.Format("OUTPUT_{0}_LOW_SCALE", outputIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                address = 0xF1F0 + (4 * outputIndex);
                _dvm.Proxy.Write(address, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_LOWACTUAL - {1}", outputIndex, val));
            }
            conf = _configuration.OUTPUTS_MAPPED_INPUT.Where(
                qq => qq.Name.Equals(string.Format("OUTPUT_{0}_HIGH_SCALE", outputIndex)))
                .Select(ss => ss.Data).FirstOrDefault();
            if (conf != null)
            {
                val = Convert.ToSingle(conf);
                address = 0xF1F2 + (4 * outputIndex);
                _dvm.Proxy.Write(address, val);
                _dvm.UILogger.LogDebug("Configurables WriteSensorUserCalibration:", string.Format("SENSOR_{0}_LOWACTUAL - {1}", outputIndex, val));
            }
        }

        /// <summary>
        /// Restores calibrations for sensors whose view model holds more than two calibration
        /// entries, using each sensor's own index. Sensors are handled one at a time, and each
        /// finishes its full trigger-and-poll cycle before the next starts.
        /// </summary>
        internal async Task LoadSensorUserCalibrations(SmartSensorDeviceViewModel vm)
        {
            int sensorIdx = 0;
            foreach (var sensorVM in vm.CurrentSensors)
            {
                if (sensorVM._calibrations.Count > 2)
                {
                    sensorIdx = sensorVM.GetSensorIndex();
                    await WriteSensorUserCalibration(sensorIdx);
                }
            }
        }

        /// <summary>
        /// Writes mapped scales for each output the view model marks IsOutputMapped, and a null
        /// CurrentOutputs does nothing. Whether the model actually holds values for that output is
        /// checked inside WriteOutputMappedInput.
        /// </summary>
        internal async Task LoadOutputsMappedInput(SmartSensorDeviceViewModel vm)
        {
            if (vm.CurrentOutputs == null)
            {
                return;
            }

            foreach (var outputVM in vm.CurrentOutputs)
            {
                if (outputVM.IsOutputMapped)
                {
                    await WriteOutputMappedInput(outputVM._outputIndex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes DEVICE_CONFIGURABLES back between two SYSTEM_CONTROL writes: bit 10 set and bit
        /// 12 cleared first, bit 12 set last. With SYSTEM_CONTROL at 0x1001, the first write sends
        /// 0x0401 and the final one sends 0x1401. SYSTEM_CONTROL is itself one of the recorded
        /// entries, so the loop also writes the file's value there before the final write replaces
        /// it. An exception from any entry ends the method before the final write.
        /// </summary>
        internal async Task WriteDeviceConfiguration()
        {
            ushort u_temp;
            uint ui_temp;
            float f_temp;
            SS_Modbus_Register address;
            ushort systemCfg = 0;
            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out systemCfg);
            systemCfg |= (1 << 10); // sets to config mode
            systemCfg = (ushort)(systemCfg & ~(1 << 12)); // clears the apply changes flag
            _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, systemCfg);

            foreach (var conf in _configuration.DEVICE_CONFIGURABLES)
            {
                // Enum.IsDefined on a name string needs an exact, case-sensitive member name, so
                // numeric text such as "123", which TryParse alone would accept, is rejected.
                // Entries that fail this check are skipped without logging.
                if (Enum.IsDefined(typeof(SS_Modbus_Register), conf.Name) && Enum.TryParse(conf.Name, out address))
                {
                    // The DataType tag picks the write width. An unknown tag writes nothing but
                    // still reaches the log line below. Convert.ToUInt16 and Convert.ToUInt32
                    // throw OverflowException for out-of-range data, for example 70000 tagged
                    // UInt16.
                    switch (conf.DataType)
                    {
                        case "UInt16":
                            u_temp = Convert.ToUInt16(conf.Data);
                            _dvm.Proxy.Write(address, u_temp);
                            break;
                        case "UInt32":
                            ui_temp = Convert.ToUInt32(conf.Data);
                            _dvm.Proxy.Write<SS_Modbus_Register, uint>(address, ui_temp);
                            break;
                        case "float":
                            f_temp = Convert.ToSingle(conf.Data);
                            _dvm.Proxy.Write<SS_Modbus_Register, float>(address, f_temp);
                            break;
                        default:
                            break;
                    }
                    _dvm.UILogger.LogDebug("Configurables WriteDeviceConfiguration:", string.Format("{0} - {1}", conf.Name, conf.Data));
                }
            }

            systemCfg |= (1 << 12); // sets to apply the changes flag
            _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, systemCfg);
        }

        #region Scaling Gain/Offset

        /// <summary>
        /// Records gain and offset floats for sensors 0 to 3, two entries per sensor and eight in
        /// all.
        /// </summary>
        private void ReadScalingConfigurations()
        {
            GetScalingRegisterConfiguration(SS_Modbus_Register.SENSOR_0_GAIN, SS_Modbus_Register.SENSOR_0_OFFSET);
            GetScalingRegisterConfiguration(SS_Modbus_Register.SENSOR_1_GAIN, SS_Modbus_Register.SENSOR_1_OFFSET);
            GetScalingRegisterConfiguration(SS_Modbus_Register.SENSOR_2_GAIN, SS_Modbus_Register.SENSOR_2_OFFSET);
            GetScalingRegisterConfiguration(SS_Modbus_Register.SENSOR_3_GAIN, SS_Modbus_Register.SENSOR_3_OFFSET);
        }

        /// <summary>
        /// Both values are read before either entry is added, so if the offset read throws, neither
        /// entry exists for that sensor.
        /// </summary>
        private void GetScalingRegisterConfiguration(SS_Modbus_Register gainReg, SS_Modbus_Register offsetReg)
        {
            float gain;
            _dvm.Proxy.Read<SS_Modbus_Register, float>(gainReg, out gain);
            float offset;
            _dvm.Proxy.Read<SS_Modbus_Register, float>(offsetReg, out offset);

            _configuration.SCALING_REGISTERS.Add(new ScalarConfigurable
            {
                Name = Enum.GetName(typeof(SS_Modbus_Register), gainReg),
                DataType = "float",
                Data = gain
            });

            _configuration.SCALING_REGISTERS.Add(new ScalarConfigurable
            {
                Name = Enum.GetName(typeof(SS_Modbus_Register), offsetReg),
                DataType = "float",
                Data = offset
            });
        }

        private void WriteScalingGainOffsetConfiguration()
        {
            WriteDeviceByConfigurationName(_configuration.SCALING_REGISTERS);
        }

        /// <summary>
        /// Pushes recorded gain and offset into each sensor's ScalingOption in the view model, not
        /// to the device. Keys are built from the sensor's own index, so SENSOR_2_GAIN reaches the
        /// sensor whose GetSensorIndex returns 2. A sensor with no matching entry keeps its current
        /// values.
        /// </summary>
        internal void LoadScalingGainOffsetConfiguration(SmartSensorDeviceViewModel vm)
        {
            int sensorIndex = 0;

            foreach (var sensorVM in vm.CurrentSensors)
            {
                sensorIndex = sensorVM.GetSensorIndex();
                object conf = _configuration.SCALING_REGISTERS.Where(
                    qq => qq.Name.Equals(string.Format("SENSOR_{0}_GAIN", sensorIndex)))
                    .Select(ss => ss.Data).FirstOrDefault();
                if (conf != null)
                {
                    float val = Convert.ToSingle(conf);
                    sensorVM.ScalingOption.Gain = val;
                    vm.UILogger.LogDebug("LoadScalingGainOffsetConfiguration", string.Format("Sensor {0}: Gain: {1}", sensorIndex, val));
                }

                conf = _configuration.SCALING_REGISTERS.Where(
                    qq => qq.Name.Equals(string.Format("SENSOR_{0}_OFFSET", sensorIndex)))
                    .Select(ss => ss.Data).FirstOrDefault();
                if (conf != null)
                {
                    float val = Convert.ToSingle(conf);
                    sensorVM.ScalingOption.Offset = val;
                    vm.UILogger.LogDebug("LoadScalingGainOffsetConfiguration", string.Format("Sensor {0}: Offse: {1}", sensorIndex, val));
                }
            }
        }

        /// <summary>
        /// Writes each field as a float to the register whose enum name matches the upper-cased
        /// key. Entries whose key does not parse or whose Data text does not parse as a float are
        /// skipped silently. Data goes through ToString and float.TryParse, which both use the
        /// current culture.
        /// </summary>
        private void WriteDeviceByConfigurationName(IList<ScalarConfigurable> fields)
        {
            SS_Modbus_Register _addr;
            float val;
            foreach (var value in fields)
            {
                if (Enum.TryParse(value.Name.ToUpper(), out _addr) && float.TryParse(value.Data.ToString(), out val))
                {
                    _dvm.Proxy.Write<SS_Modbus_Register, float>(_addr, val);
                }
            }
        }
        #endregion

        #region Block Parameters

        /// <summary>
        /// Reads 32 block-parameter floats from 0xF300 in steps of 2, so the last one is at 0xF33E.
        /// Each value is rounded to two decimals before it is stored, so 1.23456 becomes 1.23, and
        /// WriteBlockParameterConfiguration writes back the rounded value.
        /// </summary>
        private void ReadBlockParameterConfigurations()
        {
            int address = 0xF300;
            float value = 0.0f;
            for (int i = 0; i < _functionBlockSize; i++)
            {
                _dvm.Proxy.Read(address, out value);
                _configuration.BLOCK_PARAMETERS.Add(new ScalarConfigurable
                {
                    Name = $"BP{PeldenorIOUtils.ToParameterIndex(i)}",
                    DataType = "float",
                    Data = (float)Math.Round(value, 2)
                });
                address += 2;
            }
        }

        /// <summary>
        /// Writes block parameters by list position from 0xF300 and ignores the entry names. The
        /// address advances by 2 for every entry, even one whose Data fails to parse, so a bad
        /// entry leaves its register unchanged without shifting the later ones.
        /// </summary>
        private void WriteBlockParameterConfiguration()
        {
            int address = 0xF300;

            foreach (var configuration in _configuration.BLOCK_PARAMETERS)
            {
                float value;
                if (float.TryParse(configuration.Data.ToString(), out value))
                {
                    _dvm.Proxy.Write(address, value);
                }
                address += 2;
            }
        }
        #endregion

        #region User Parameters

        /// <summary>
        /// Reads 16 user parameters: value i at 0xF040 + 2i and its 16-byte name at 0xF740 + 8i, so
        /// parameter 3 uses 0xF046 and 0xF758. The decoded name is stored as ParameterName next to
        /// a positional key built from the index.
        /// </summary>
        private void ReadUserParameters()
        {
            ushort ValAddr = 0xF040;
            int ValNameAddr = 0xF740;
            float f_temp;
            byte[] name = new byte[_paramNameSize];
            string sbuff = string.Empty;
            for (int i = 0; i < _userParameterSize; i++)
            {
                _dvm.Proxy.Read<ushort, float>(ValAddr, out f_temp);
                _dvm.Proxy.Read<int, byte[]>(ValNameAddr + (8 * i), out name, _paramNameSize);
                sbuff = PeldenorEncoder.GetString(name);
                _configuration.PARAMETERS.Add(new NameValueConfigurable<float>
                {
                    Name = $"P{PeldenorIOUtils.ToParameterIndex(i)}",
                    ParameterName = sbuff,
                    Data = f_temp
                });
                ValAddr += 2;
            }
        }

        /// <summary>
        /// Walks the function-block word list from 0xF200, examining at most 32 first words. For a
        /// known block type, a block object is built only to learn its WordCount;
        /// CreateFunctionBlock reads the remaining words and returns the address of the block's
        /// last word, and the += 2 moves on to the next block's first word. An EOP type ends the
        /// walk, and an unrecognized type skips one word.
        /// </summary>
        private void ReadFunctionBlocks()
        {
            uint firstWord = 0;
            IFunctionBlock fblock = null;
            int address = 0xF200;
            for (int i = 0; i < 32; i++)
            {
                _dvm.Proxy.Read<int, uint>(address, out firstWord);
                // The case labels are cast to ushort while the switched value is uint. A constant
                // ushort converts implicitly to uint, so matching still compares numeric values.
                switch (firstWord & (uint)SmartSensor_BlockType.BLOCK_TYPE_MASK)
                {
                    case (ushort)SmartSensor_BlockType.ALARM:
                        fblock = new AlarmFunctionBlock() { FunctionBaseRegister = address };
                        address = CreateFunctionBlock(firstWord, address, fblock);
                        break;
                    case (ushort)SmartSensor_BlockType.CONTROL:
                        fblock = new ControlFunctionBlock() { FunctionBaseRegister = address };
                        address = CreateFunctionBlock(firstWord, address, fblock);
                        break;
                    case (ushort)SmartSensor_BlockType.MINMAX:
                        fblock = new MinMaxFunction() { FunctionBaseRegister = address };
                        address = CreateFunctionBlock(firstWord, address, fblock);
                        break;
                    case (ushort)SmartSensor_BlockType.MATH:
                        fblock = new MathFunction() { FunctionBaseRegister = address };
                        address = CreateFunctionBlock(firstWord, address, fblock);
                        break;
                    case (ushort)SmartSensor_BlockType.TRANSFER:
                        fblock = new TransferFunction() { FunctionBaseRegister = address };
                        address = CreateFunctionBlock(firstWord, address, fblock);
                        break;
                    case (ushort)SmartSensor_BlockType.EOP:
                        return;
                    default:
                        break;
                }
                address += 2;
                firstWord = 0;
            }
        }

        /// <summary>
        /// Writes user parameters and function-block words between the same SYSTEM_CONTROL writes
        /// WriteDeviceConfiguration uses, then waits 2 s. Parameter k goes to 0xF040 + 2k, with its
        /// name at 0xF740 + 8k, by list position. After a 1 s pause, the words of all blocks are
        /// written back to back from 0xF200, followed by the list-end word.
        /// </summary>
        private async Task WriteProgramConfiguration()
        {
            ushort systemFlags = 0;
            _dvm.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out systemFlags);
            systemFlags |= (1 << 10); // sets to config mode
            systemFlags = (ushort)(systemFlags & ~(1 << 12));  // clears the apply changes flag
            _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, systemFlags);

            int ParamValIdx = 0xF040;
            int ParamNameOffset = 0xF740;
            int paramIdx = 0;

            foreach (var item in _configuration.PARAMETERS)
            {
                ParamValIdx = 0xF040 + (2 * paramIdx);
                ParamNameOffset = 0xF740 + (8 * paramIdx);

                // Names are encoded to _nameMaxLength bytes, which equals _paramNameSize, the
                // length ReadUserParameters decodes.
                byte[] name = PeldenorEncoder.GetBytes(item.ParameterName, _nameMaxLength);
                _dvm.Proxy.Write(ParamNameOffset, name);
                _dvm.Proxy.Write(ParamValIdx, item.Data);

                paramIdx++;
            }

            await Task.Delay(1000);

            int FuncWordIdx = 0xF200;
            // Flattens the blocks in list order without writing any boundaries; each first word
            // carries its type, and ReadFunctionBlocks derives the length from that type's
            // WordCount. Two blocks of 4 and 3 words fill 0xF200 to 0xF20C, and the end word goes
            // to 0xF20E.
            var flatenFWs = (from fb in _configuration.FUNCTION_BLOCKS from fw in fb.FunctionWordList select fw).ToList();
            paramIdx = 0;
            foreach (var value in flatenFWs)
            {
                _dvm.Proxy.Write(FuncWordIdx, value);
                FuncWordIdx += 2;
                paramIdx++;
            }

            // add KF_FBLK_LIST_END to end of last function block
            uint temp2 = 0xFFFFFF7F;
            _dvm.Proxy.Write(FuncWordIdx, temp2);

            systemFlags |= (1 << 12); // sets to apply the changes flag

            // The value sent is systemFlags as read before the writes, plus bits 10 and 12, so it
            // overwrites any change the device made to SYSTEM_CONTROL in the meantime.
            _dvm.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, systemFlags);

            await Task.Delay(2000);
        }

        /// <summary>
        /// Stores a block's words in one container: first the word the caller already read, then
        /// WordCount - 1 more 32-bit reads at 2-step intervals. For WordCount 4 at 0xF200 it reads
        /// 0xF202, 0xF204 and 0xF206 and returns 0xF206; a WordCount of 1 reads nothing and returns
        /// the base unchanged. Containers are appended in the order found, and
        /// WriteProgramConfiguration writes them back in that order.
        /// </summary>
        private int CreateFunctionBlock(uint firstWord, int fbRegisterBase, IFunctionBlock block)
        {
            uint temp = 0;
            ItemCollectionConfigurable<uint> container = new ItemCollectionConfigurable<uint>();
            // Save the first word
            container.FunctionWordList.Add((uint)firstWord);
            int wordCounter = block.WordCount;
            wordCounter--;

            while (wordCounter > 0)
            {
                wordCounter--;
                fbRegisterBase += sizeof(ushort);
                _dvm.Proxy.Read<int, uint>(fbRegisterBase, out temp);
                container.FunctionWordList.Add(temp);
            }

            _configuration.FUNCTION_BLOCKS.Add(container);

            return fbRegisterBase;
        }

        #endregion
    }
}
