/*
 * Moves Platinum device settings between the device's registers and a configuration file. The
 * constructor loads a PlatinumConfigurationFile in one of two ways: from JSON, or by reading a
 * tab-separated text file over a JSON template found beside the assembly. Export reads the device
 * through _dvm.Proxy into that object and writes it as text to HEADER.FullPath. Import writes the
 * object back to the device. Ramp/soak profiles and segments are reached through selector
 * registers at fixed offsets from _baseRampSoakReg: a profile or segment number is written first,
 * and the other offsets then read or write that entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Globalization;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Holds one configuration object per instance. The constructor fills it, and Export or Import
    /// then uses it, both through the proxy of the supplied view model.
    /// </summary>
    public class ImportExport
    {
        /// <summary>
        /// View model whose Proxy performs every register read and write in Export and Import; the
        /// constructor does not use it.
        /// </summary>
        private UISupport.DeviceViewModel _dvm;
        /// <summary>
        /// The configuration being imported or exported. The constructor may replace the caller's
        /// object with one deserialized from JSON, and null here makes Import throw.
        /// </summary>
        private PlatinumConfigurationFile _configurationFile;
        /// <summary>
        /// When true, Export and Import clear the CONFIGURATION, TUNING and SIMULATOR lists, so
        /// only ramp/soak data is saved or sent to the device.
        /// </summary>
        private bool _profileOnly;

        /// <summary>
        /// Set only when the constructor loads a JSON file directly; it stays null for the text and
        /// template paths.
        /// </summary>
        public string ImportedConfigurationType { get; set; }

        /// <summary>
        /// The arguments choose one of three modes. A non-empty inFilePath loads that JSON template
        /// aimed at path. A path containing ".json" loads that file as is. Any other path is parsed
        /// as exported text laid over the bundled template.
        /// </summary>
        public ImportExport(IConfigurationFile configuration, UISupport.DeviceViewModel dvm, string path, bool profileOnly = false, string inFilePath = "")
        {
            _dvm = dvm;
            // The as-cast yields null for any other IConfigurationFile type, and every mode below
            // then skips loading.
            _configurationFile = configuration as PlatinumConfigurationFile;
            _profileOnly = profileOnly;
           
            if (!string.IsNullOrEmpty(inFilePath))
            {
                if (_configurationFile != null)
                {
                    // Replaces _configurationFile with the template. When path is non-empty, the
                    // header path is set to path and the profile list is emptied, ready for Export
                    // to fill.
                    IniConfigurationFile(path, inFilePath);
                }

                // Skips text parsing, so in this mode the object holds only template data.
                return;
            }

            if (_configurationFile != null)
            {
                try
                {
                    // This is a substring test, so a path containing ".json" anywhere, for example
                    // in a folder name, takes this branch.
                    if (path.Contains(".json"))
                    {
                        // An empty outputPath keeps the file's own header path and profiles.
                        FromConfigurationFielTemplate(string.Empty, path);
                        ImportedConfigurationType = _configurationFile.ConfigurationType;
                    }
                    else
                    {
                        // The template is read from the running assembly's folder; a missing file
                        // makes StreamReader throw, and the catch below rethrows that.
                        inFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        inFilePath = Path.Combine(inFilePath, "PlatinumConfigurableTemplate.json");
                        // The template supplies every scalar's name, location and data type; the
                        // text only overrides Data values by name. Profiles start empty so the
                        // file's %Profile blocks rebuild them. RAMPSOAK_CONTROL is not in the text
                        // format, so it keeps the template's values.
                        IniConfigurationFile(path, inFilePath);

                        using (var streamReader = new StreamReader(path))
                        {
                            string item = string.Empty;

                            // The profile and segment being built, passed by ref so they carry
                            // over from one line to the next.
                            PROFILE_CONFIGURABLES profile = null;
                            SEGMENT_CONFIGURABLES segment = null;
                            while ((item = streamReader.ReadLine()) != null)
                            {
                                // These are substring tests, so any line containing one of these
                                // header tags anywhere is skipped, not only the five header lines
                                // Export writes.
                                if (
                                    !item.Contains("%Platinum") &&
                                    !item.Contains("%File") &&
                                    !item.Contains("%Date") &&
                                    !item.Contains("%Device_ID") &&
                                    !item.Contains("%Version"))
                                {
                                    // Only lines with exactly one tab give two parts; the
                                    // RAMP_SOAK_PROFILES marker, for example, gives one part and
                                    // is ignored.
                                    var nameValue = item.Split('\t');
                                    // The scalar lists are tried in the order CONFIGURATION,
                                    // TUNING, SIMULATOR, and the && chain stops at the first list
                                    // that claims the name. Only unmatched names reach the profile
                                    // parser, so "SOAK_LINK\t3" goes to profiles unless some
                                    // scalar has that name.
                                    if (
                                        nameValue.Length == 2 &&
                                        !PrepareConfigurationValue(_configurationFile.CONFIGURATION, nameValue) &&
                                        !PrepareConfigurationValue(_configurationFile.TUNING, nameValue) &&
                                        !PrepareConfigurationValue(_configurationFile.SIMULATOR, nameValue))
                                    {
                                        PrepareConfigurationProfiles(nameValue, ref profile, ref segment);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a bad number or a profile key before the first
                    // %Profile, surfaces as a new Exception whose message carries the original
                    // message and stack trace.
                    throw new Exception(ex.Message + "\r\n" + ex.StackTrace, ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Reads the device state, then writes the text format that the constructor parses. The
        /// order of the lines written below is what that parser relies on.
        /// </summary>
        internal void Export()  // save file
        {
            // Runs before the null check and talks to the device, filling DeviceID,
            // FirmwareVersion and ConfigurationType for the header.
            ReadHeader();

            if (_configurationFile != null)
            {
                try
                {

                    if (!_profileOnly)
                    {
                        ReadScalarConfigurations();
                    }
                    else
                    {
                        // Emptied lists produce no scalar lines, giving a profile-only file; the
                        // lists in the object itself are cleared too.
                        _configurationFile.CONFIGURATION.Clear();
                        _configurationFile.TUNING.Clear();
                        _configurationFile.SIMULATOR.Clear();
                    }

                    // Appends 99 profiles read from the device to RAMPSOAK_PROFILES.
                    ReadRampSoakProfiles();

                    // File.CreateText overwrites any existing file at this path.
                    using (StreamWriter streamWriter = File.CreateText(_configurationFile.HEADER.FullPath))
                    {
                        // If HEADER is not a FileHeader, header is null and the next header line
                        // throws.
                        FileHeader header = _configurationFile.HEADER as FileHeader;
                        streamWriter.WriteLine("%Platinum");
                        streamWriter.WriteLine("%File" + "\t" + header.FullPath);
                        streamWriter.WriteLine("%Date" + "\t" + header.Datetime);
                        streamWriter.WriteLine("%Device_ID" + "\t" + header.DeviceID);
                        streamWriter.WriteLine("%Version" + "\t" + header.FirmwareVersion);

                        foreach (var item in _configurationFile.CONFIGURATION)
                        {
                            streamWriter.WriteLine(
                                string.Format(
                                                "{0}" + "\t" + "{1}",
                                                item.Name,
                                                item.Data
                                                )
                                               );
                        }

                        foreach (var item in _configurationFile.TUNING)
                        {
                            streamWriter.WriteLine(
                                string.Format(
                                                "{0}" + "\t" + "{1}",
                                                item.Name,
                                                item.Data
                                                )
                                               );
                        }

                        foreach (var item in _configurationFile.SIMULATOR)
                        {
                            streamWriter.WriteLine(
                                string.Format(
                                                "{0}" + "\t" + "{1}",
                                                item.Name,
                                                item.Data
                                                )
                                               );
                        }

                        // A marker line with no tab. The parser ignores it, but it separates
                        // scalars from profiles for a reader.
                        streamWriter.WriteLine("RAMP_SOAK_PROFILES");

                        foreach (var profileItem in _configurationFile.RAMPSOAK_PROFILES)
                        {
                            streamWriter.WriteLine(string.Format("%Profile" + "\t" + "{0}", profileItem.PROFILE_NUMBER));
                            streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SEGMENTS_PER_PROFILE", profileItem.SEGMENTS_PER_PROFILE));
                            // Enum names are stored as strings in the object but written as
                            // numeric codes; PrepareConfigurationProfiles turns the codes back
                            // into names with Enum.GetName.
                            EndActions enumSoakAction = EndActions.HOLD;
                            Enum.TryParse<EndActions>(profileItem.SOAK_ACTION, out enumSoakAction);
                            streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SOAK_ACTION", (ushort)enumSoakAction));


                            streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SOAK_LINK", profileItem.SOAK_LINK));
                            TrackingModes enumTrackingMode = TrackingModes.RAMP;
                            Enum.TryParse<TrackingModes>(profileItem.TRACKING_TYPE, out enumTrackingMode);
                            streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "TRACKING_TYPE", (ushort)enumTrackingMode));



                            // Each segment block must end with SOAK_EVENT, because the parser adds
                            // a segment to its profile only when it reads that key.
                            foreach (var segmentItem in profileItem.SEGMENTS)
                            {
                                streamWriter.WriteLine(string.Format("%Segment" + "\t" + "{0}", segmentItem.SEGMENT));
                                streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "RAMP_TIME", segmentItem.RAMP_TIME));
                                // Booleans are written as 1 or 0, and the parser treats only 1 as
                                // true.
                                int rampValue = segmentItem.RAMP_EVENT ? 1 : 0;
                                streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "RAMP_EVENT", rampValue));
                                streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SOAK_PROCESS_VALUE", segmentItem.SOAK_PROCESS_VALUE));
                                streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SOAK_TIME", segmentItem.SOAK_TIME));
                                int soakValue = segmentItem.SOAK_EVENT ? 1 : 0;
                                streamWriter.WriteLine(string.Format("{0}" + "\t" + "{1}", "SOAK_EVENT", soakValue));
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    throw new Exception("Platinum configuration export" + "\r\r" + ex.StackTrace, ex.InnerException);
                }
            }
        }


        /// <summary>
        /// Contains no await, so it runs synchronously and returns a completed task whose result is
        /// int.MaxValue on success. Scalars are written before profiles.
        /// </summary>
        internal async Task<int> Import()
        {
      

            // Null when the constructor was given a configuration that is not a
            // PlatinumConfigurationFile, or when deserialization returned null.
            if (_configurationFile == null)
            {
                throw new ArgumentNullException("_configurationFile");
            }

            try
            {
                if (!_profileOnly)
                {
                    // Only entries with non-null Data are written; see WriteScalarConfigurations.
                    WriteScalarConfigurations(_configurationFile.CONFIGURATION);
                    WriteScalarConfigurations(_configurationFile.TUNING);
                    WriteScalarConfigurations(_configurationFile.SIMULATOR);
                }
                else
                {
                    // Clears the loaded object itself, so its scalar data is gone after a
                    // profile-only import.
                    _configurationFile.CONFIGURATION.Clear();
                    _configurationFile.TUNING.Clear();
                    _configurationFile.SIMULATOR.Clear();
                }


                // Only profiles in the list are written; profiles on the device that are absent
                // from the file keep their values.
                WriteProfiles();
                return int.MaxValue;
            }
            catch (Exception ex)
            {
                throw new Exception("Platinum import exeption \r\n" + ex.StackTrace, ex.InnerException);
            }
        }

        /// <summary>
        /// A thin wrapper; an empty path leaves the template's header path and profiles as they
        /// are.
        /// </summary>
        private void IniConfigurationFile(string path, string inFilePath = "")
        {
            FromConfigurationFielTemplate(path, inFilePath);
        }


        /// <summary>
        /// A non-empty outputPath means template mode: the header is redirected and profiles are
        /// emptied. An empty one loads the file unchanged. _configurationFile is reassigned either
        /// way.
        /// </summary>
        private void FromConfigurationFielTemplate(string outputPath, string inFilePath)
        {
            using (var reader = new StreamReader(inFilePath))
            {
                _configurationFile = UISupport.JsonWrappers.JsonDeserialization<PlatinumConfigurationFile>(reader.ReadToEnd());
                if (_configurationFile != null && !string.IsNullOrEmpty(outputPath))
                {
                    _configurationFile.HEADER.FullPath = outputPath;
                    _configurationFile.RAMPSOAK_PROFILES.Clear();
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Base register of the ramp/soak block; each profile and segment field is this base plus a
        /// fixed offset. Offsets used: 0 mode, 1 profile select, 2 current profile selector, 3
        /// segment selector, 4 segment count, 5 soak action, 6 soak link, 7 tracking type, 8 and 9
        /// ramp and soak events, 10 soak process value, 12 ramp time, 14 soak time. It is static,
        /// so a change affects all instances.
        /// </summary>
        private static int _baseRampSoakReg = 608;

        /// <summary>
        /// Fills the header and ConfigurationType for export, reading two device registers.
        /// </summary>
        private void ReadHeader()
        {
            FileHeader header = _configurationFile.HEADER as FileHeader;
            // Author is "SYNC User" followed by the current time as formatted by
            // GetFormattedDateTimeNowString.
            header.Author = "SYNC User" + UISupport.PeldenorExtensions.GetFormattedDateTimeNowString(DateTime.Now);

            uint deviceID = 0;
            _dvm.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.DEVICE_ID, out deviceID);
            // Eight uppercase hex digits, zero-padded: 0x1A2B gives "00001A2B".
            header.DeviceID = deviceID.ToString("X8");

            // Reuses deviceID as the buffer for the version register; the ID string is already
            // stored above.
            _dvm.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.VERSION, out deviceID);
            header.FirmwareVersion = UISupport.VersionManager.ConvertToVersion(deviceID).ToString();

            _configurationFile.ConfigurationType = _profileOnly ? "Platinum RampSoak Profiles" : "Platinum Configurations";
        }

        /// <summary>
        /// Each list is read on its own; entries with an unknown DataType keep the Data they were
        /// loaded with.
        /// </summary>
        private void ReadScalarConfigurations()
        {
            ReadScalarConfigurations(_configurationFile.CONFIGURATION);
            ReadScalarConfigurations(_configurationFile.TUNING);
            ReadScalarConfigurations(_configurationFile.SIMULATOR);
        }

        private void ReadScalarConfigurations(IList<ScalarConfigurable> configurables)
        {

 
            foreach (var configurable in configurables)
            {
                // Substring(2) drops the first two characters of Location and parses the rest as
                // hex; for example, "0x01A0" gives register 416.
                int reg = int.Parse(configurable.Location.Substring(2), NumberStyles.HexNumber);

                // ToLower makes the match case-insensitive, so "UInt16" and "uint16" both match.
                switch (configurable.DataType.ToLower())
                {
                    case "uint16":
                        {
                            ushort uInt16 = 0;
                            // Only the 16-bit read passes an explicit size of 2; the 32-bit and
                            // float reads leave it out.
                            _dvm.Proxy.Read<int, ushort>(reg, out uInt16, 2);
                            configurable.Data = uInt16;
                        }
                        break;
                    case "uint32":
                        {
                            uint uInt32 = 0;
                            _dvm.Proxy.Read<int, uint>(reg, out uInt32);
                            configurable.Data = uInt32;
                        }
                        break;
                    case "float":
                        {
                            float singleFloat = 0;
                            _dvm.Proxy.Read<int, float>(reg, out singleFloat);
                            configurable.Data = singleFloat;
                        }
                        break;
                    // Unknown types leave Data as it was loaded.
                    default:
                        break;
                }
             }
 
        }

        /// <summary>
        /// Reads the ramp/soak control values and all 99 profiles. Each ReadProfile call moves the
        /// profile selector at offset 2, so the starting selection is saved first and written back
        /// at the end.
        /// </summary>
        private void ReadRampSoakProfiles()
        {
            // Writes 1 to RUN_MODE before any ramp/soak register access; this method does not
            // restore the previous value.
            _dvm.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.RUN_MODE, (ushort)1);


            ushort value = 0;
            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 2), out value, 2);
            _configurationFile.RAMPSOAK_CONTROL.CURRENT_PROFILE = value;

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 0), out value, 2);
            // A value not defined in Ramp_Soak_Modes is stored as OFF rather than as a number, so
            // the stored name is always a member name.
            _configurationFile.RAMPSOAK_CONTROL.RAMP_SOAK_MODE = Enum.IsDefined(typeof(Ramp_Soak_Modes), (Ramp_Soak_Modes)value) ? Enum.GetName(typeof(Ramp_Soak_Modes), (Ramp_Soak_Modes)value) : Ramp_Soak_Modes.OFF.ToString();

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 1), out value, 2);
            _configurationFile.RAMPSOAK_CONTROL.PROFILE_SELECT = value;


            // Profiles 1 through 99 are always read, whatever the device holds; at eight segments
            // each, that is 792 segment reads.
            for (int profileIndex = 1; profileIndex <= 99; profileIndex++)
            {
                PROFILE_CONFIGURABLES profile = ReadProfile(profileIndex);
                _configurationFile.RAMPSOAK_PROFILES.Add(profile);
            }


            // Restores the selector saved at the start, since the loop left it at 99.
            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 2), (ushort)_configurationFile.RAMPSOAK_CONTROL.CURRENT_PROFILE);
        }

        /// <summary>
        /// First writes profileSequence to the selector, so that offsets 4 to 7 reflect this
        /// profile. ReadProfileSegments relies on the same selection.
        /// </summary>
        private PROFILE_CONFIGURABLES ReadProfile(int profileSequence)
        {
            PROFILE_CONFIGURABLES profile = new PROFILE_CONFIGURABLES();
            profile.PROFILE_NUMBER = profileSequence;

            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 2), (ushort)profileSequence);

            ushort value = 0;
            _dvm.Proxy.Read<int, ushort>(_baseRampSoakReg + 5, out value, 2);
            // Read with an int register key rather than the enum. Undefined values fall back to
            // the name HOLD.
            profile.SOAK_ACTION = Enum.IsDefined(typeof(EndActions), (EndActions)value) ? Enum.GetName(typeof(EndActions), (EndActions)value) : EndActions.HOLD.ToString();

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 7), out value, 2);
            // Undefined tracking values fall back to the name RAMP.
            profile.TRACKING_TYPE = Enum.IsDefined(typeof(TrackingModes), (TrackingModes)value) ? Enum.GetName(typeof(TrackingModes), (TrackingModes)value) : TrackingModes.RAMP.ToString();

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 6), out value, 2);
            profile.SOAK_LINK = value;

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 4), out value, 2);
            profile.SEGMENTS_PER_PROFILE = value;


            // Always reads eight segments, whatever SEGMENTS_PER_PROFILE holds.
            for (int segmentIndex = 1; segmentIndex <= 8; segmentIndex++)
            {
                SEGMENT_CONFIGURABLES segment = ReadProfileSegments(segmentIndex);
                profile.SEGMENTS.Add(segment);
            }

            return profile;
        }

        /// <summary>
        /// Reads one segment of the currently selected profile, so the caller must have written the
        /// profile selector first.
        /// </summary>
        private SEGMENT_CONFIGURABLES ReadProfileSegments(int segmentSequence)
        {
            SEGMENT_CONFIGURABLES segment = new SEGMENT_CONFIGURABLES();
            segment.SEGMENT = segmentSequence;

            // Segment selector; offsets 8 to 15 then address this segment's fields.
            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 3), (ushort)segmentSequence);

            ushort uint16value;
            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 8), out uint16value, 2);
            // Only exactly 1 counts as true; 2 or any other nonzero value becomes false.
            segment.RAMP_EVENT = uint16value == 1 ? true : false;

            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 9), out uint16value, 2);
            segment.SOAK_EVENT = uint16value == 1 ? true : false;

            uint uint32value;
            // The time fields are 32-bit reads of size 4, cast to int. In an unchecked context,
            // values above int.MaxValue turn negative, so 0xFFFFFFFF becomes -1.
            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, uint>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 12), out uint32value, 4);
            segment.RAMP_TIME = (int)uint32value;



            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, uint>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 14), out uint32value, 4);
            segment.SOAK_TIME = (int)uint32value;

            float value;
            // The float at offset 10 is read without an explicit size.
            _dvm.Proxy.Read<MB_Ramp_Soak_Registers, float>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 10), out value);
            segment.SOAK_PROCESS_VALUE = value;

            return segment;
        }


        /// <summary>
        /// Sets the first scalar whose Name equals the key exactly (case-sensitive); later
        /// duplicates are never set. Data receives the raw text, which WriteScalarConfigurations
        /// converts to the register type during Import.
        /// </summary>
        private bool PrepareConfigurationValue(IList<ScalarConfigurable> configurations, string[] nameValue)
        {
            var value = configurations.Where(qq => qq.Name.Equals(nameValue[0])).FirstOrDefault();

            if (value != null)
            {
                value.Data = nameValue[1];
                return true;
            }

            return false;
        }

        /// <summary>
        /// A line-by-line state machine over Export's profile format. %Profile starts a profile and
        /// adds it at once, and profile keys update that profile. %Segment starts a segment, and
        /// SOAK_EVENT closes it by adding it to the current profile. A key that arrives before its
        /// %Profile or %Segment finds a null reference and throws; unknown keys are ignored.
        /// </summary>
        private void PrepareConfigurationProfiles(string[] lineNameValue, ref PROFILE_CONFIGURABLES profile, ref SEGMENT_CONFIGURABLES segment)
        {
            switch (lineNameValue[0])
            {
                case "%Profile":
                    profile = new PROFILE_CONFIGURABLES();
                    // int.Parse throws on non-numeric text, which aborts the whole import.
                    profile.PROFILE_NUMBER = int.Parse(lineNameValue[1]);
                    _configurationFile.RAMPSOAK_PROFILES.Add(profile);
                    break;
                case "SEGMENTS_PER_PROFILE":
                    profile.SEGMENTS_PER_PROFILE = int.Parse(lineNameValue[1]);
                    break;
                case "SOAK_ACTION":
                    // Turns the numeric code written by Export back into the member name stored in
                    // the object.
                    profile.SOAK_ACTION = Enum.GetName(typeof(EndActions), int.Parse(lineNameValue[1]));
                    break;
                case "SOAK_LINK":
                    profile.SOAK_LINK = int.Parse(lineNameValue[1]);
                    break;
                case "TRACKING_TYPE":
                    profile.TRACKING_TYPE = Enum.GetName(typeof(TrackingModes), int.Parse(lineNameValue[1]));
                    break;
                // The new segment is not attached until SOAK_EVENT, so a block without that line
                // is dropped.
                case "%Segment":
                    segment = new SEGMENT_CONFIGURABLES();
                    segment.SEGMENT = int.Parse(lineNameValue[1]);
                    break;
                case "RAMP_TIME":
                    segment.RAMP_TIME = int.Parse(lineNameValue[1]);
                    break;
                case "RAMP_EVENT":
                    segment.RAMP_EVENT = (int.Parse(lineNameValue[1]) == 1);
                    break;
                case "SOAK_PROCESS_VALUE":
                    segment.SOAK_PROCESS_VALUE = float.Parse(lineNameValue[1]);
                    break;
                case "SOAK_TIME":
                    segment.SOAK_TIME = int.Parse(lineNameValue[1]);
                    break;
                case "SOAK_EVENT":
                    segment.SOAK_EVENT = (int.Parse(lineNameValue[1]) == 1);
                    // Segments are added in file order; SEGMENTS_PER_PROFILE is kept as read and
                    // not checked against their count.
                    profile.SEGMENTS.Add(segment);
                    break;

            }
        }

        /// <summary>
        /// Data is converted with Convert, so a string from the text parser is parsed with the
        /// current culture, and an out-of-range value such as "70000" for uint16 throws
        /// OverflowException.
        /// </summary>
        private void WriteScalarConfigurations(IList<ScalarConfigurable> configurables)
        {
            foreach (var configurable in configurables)
            {
                // Null Data means there is no value to write, and the register is left untouched.
                if (configurable.Data != null)
                {

                    // Same Location decoding as the read side: the two-character prefix is dropped
                    // and the rest is parsed as hex.
                    int reg = int.Parse(configurable.Location.Substring(2), NumberStyles.HexNumber);

                    switch (configurable.DataType.ToLower())
                    {
                        case "uint16":
                            _dvm.Proxy.Write<int, UInt16>(reg, Convert.ToUInt16(configurable.Data));
                            break;
                        case "uint32":
                            _dvm.Proxy.Write<int, UInt32>(reg, Convert.ToUInt32(configurable.Data));
                            break;
                        case "float":
                            // NaN floats are skipped, leaving the register unchanged; an unknown
                            // DataType also falls through with no write.
                            if (!Single.IsNaN(Convert.ToSingle(configurable.Data)))
                            {
                                _dvm.Proxy.Write<int, float>(reg, Convert.ToSingle(configurable.Data));
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the control values, then each profile in the list with its segments. Each profile
        /// and segment is selected through offsets 2 and 3 before its fields are written, and
        /// CURRENT_PROFILE is written back to offset 2 at the end.
        /// </summary>
        private void WriteProfiles()
        {
            Ramp_Soak_Modes ramptmp = Ramp_Soak_Modes.OFF;
            // Converts the mode name stored in the object back to its numeric code for offset 0.
            Enum.TryParse<Ramp_Soak_Modes>(_configurationFile.RAMPSOAK_CONTROL.RAMP_SOAK_MODE, out ramptmp);
            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 0), (ushort)ramptmp);

            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 1), (ushort)_configurationFile.RAMPSOAK_CONTROL.PROFILE_SELECT);

            TrackingModes tmpType = TrackingModes.RAMP;
            EndActions tmpAction = EndActions.HOLD;

            foreach (var profile in _configurationFile.RAMPSOAK_PROFILES)
            {
                // This selector write must come before the field writes; otherwise they land in
                // whichever profile the device has selected.
                _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 2), (ushort)profile.PROFILE_NUMBER);

                Enum.TryParse<TrackingModes>(profile.TRACKING_TYPE, out tmpType);

                _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 7), (ushort)tmpType);

                Enum.TryParse<EndActions>(profile.SOAK_ACTION, out tmpAction);
                _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 5), (ushort)tmpAction);
                _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 6), (ushort)profile.SOAK_LINK);

                _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 4), (ushort)profile.SEGMENTS_PER_PROFILE);
               
                // Only segments in the list are written; the profile's other segments keep their
                // device values.
                foreach (var segment in profile.SEGMENTS)
                {
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 3), (ushort)segment.SEGMENT);
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 8), segment.RAMP_EVENT ? (ushort)1 : (ushort)0);
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 9), segment.SOAK_EVENT ? (ushort)1 : (ushort)0);
                    // Times are written as signed int to the offsets that ReadProfileSegments
                    // reads as uint.
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, int>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 12), segment.RAMP_TIME);
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, int>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 14), segment.SOAK_TIME);
                    _dvm.Proxy.Write<MB_Ramp_Soak_Registers, float>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 10), segment.SOAK_PROCESS_VALUE);
                }
            }

            // The loop left the selector on the last profile written. This restores the value from
            // RAMPSOAK_CONTROL, which for a text import comes from the template.
            _dvm.Proxy.Write<MB_Ramp_Soak_Registers, ushort>((MB_Ramp_Soak_Registers)(_baseRampSoakReg + 2), (ushort)_configurationFile.RAMPSOAK_CONTROL.CURRENT_PROFILE);

        }
    }
}
