/*
 * Builds ASCII text commands for zwSeries register indexes and parses their CR LF separated text
 * replies into dictionaries keyed by the first token of each reply line. Encode stores the
 * register in _register, and Decode switches on that same field. A reply must therefore be decoded
 * after the Encode of its command and before the next Encode. Status and firmware replies replace
 * ConnectedDeviceStatus, which DecodeReadings then reads to flag each sensor's values as valid or
 * not. Querying status before readings is what makes that flag meaningful.
 */
namespace Peldenor.ZWRec
{
    using Peldenor.Sensor;
    using Peldenor.Sensor.Utils;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public class zwSeriesCommandEncoder : ProtocolEncoder
    {
        /// <summary>
        /// Maps a device name (first token of a reply line) to true when its status flags show no
        /// fault. It is replaced wholesale on every status or firmware decode.
        /// </summary>
        public Dictionary<string, bool> ConnectedDeviceStatus;
        /// <summary>
        /// Written by Encode and read by Decode and GetCommandWord. Before any Encode it holds the
        /// enum default 0, ZWREC_FIRMWARE.
        /// </summary>
        zwSeriesRegisters _register;

        #region Contructor
        public zwSeriesCommandEncoder(IDevice device)
            : base(device)
        {
            _protocol = ProtocolType.zwSeries;
            ConnectedDeviceStatus = new Dictionary<string, bool>();
        }

        #endregion

        #region Encode
        /// <summary>
        /// Encode the payload (including the send command and encode in the
        /// modbus format if necessary). Subclasses should override
        /// </summary>
        /// <param name="register"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public override byte[] Encode<T>(int register,
                                         T data,
                                         int length = 0,
                                         int offset = 0)
        {
            string cmdString = string.Empty;

            _register = (zwSeriesRegisters)register;

            if (IsRead)
            {
                // A read command is CmdString from the Transtable entry, then the target, then CR
                // LF. Registers of 200 and above target "ALL". Others target the offset as three
                // digits, so offset 7 gives "007".
                cmdString = string.Format("{0}{1}{2}", zwRecDevice.Transtable[register].CmdString, register >= zwSeriesContants.ALL_START_ADDRESS ? "ALL" : offset.ToString("000"), "\r\n");
            }
            else
            {
                if (data != null)
                {
                    // A write puts one space and data.ToString() after the target. With null data
                    // the command has the same form as a read.
                    cmdString = string.Format("{0}{1} {2}{3}",
                                               zwRecDevice.Transtable[register].CmdString,
                                               register >= zwSeriesContants.ALL_START_ADDRESS ? "ALL" : offset.ToString("000"),
                                               data.ToString(),
                                               "\r\n");
                }
                else
                {
                    cmdString = string.Format("{0}{1}{2}",
                                              zwRecDevice.Transtable[register].CmdString,
                                              register >= zwSeriesContants.ALL_START_ADDRESS ? "ALL" : offset.ToString("000"),
                                              "\r\n");
                }
            }

            // Encode the string to an ASCII encoded byte[]
            return Encoding.ASCII.GetBytes(cmdString);
        }
        #endregion

        #region Decoding
        /// <summary>
        /// Converts the value, can be overriden to provide device
        /// specific converters. The Converted value would be 
        /// put to the output
        /// </summary>
        /// <param name="data"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public override int Decode<T>(byte[] data, ref T output)
        {
            // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines, so each entry
            // is one device line. A double CR LF terminator adds no empty entries.
            string[] strLines = Encoding.ASCII.GetString(data).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // A reply with no text lines returns INVALID_PARAM and leaves output unchanged.
            if (strLines.Count() == 0)
                return (int)ClientErrorCodes.INVALID_PARAM;

            // The reply is interpreted by the register of the last Encode, not by anything in the
            // data.
            switch (_register)
            {
                case zwSeriesRegisters.READINGS:
                case zwSeriesRegisters.ALL_READINGS:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeReadings(strLines));
                    }
                    break;

                case zwSeriesRegisters.ALL_FW_VERSION:
                case zwSeriesRegisters.ALL_STATUS:
                    {
                        // ALL_FW_VERSION is parsed with the status decoder as well. Each result
                        // holds Name, Firmware and Status taken from the same line.
                        output = ConvertUtil.ConvertType<T>(DecodeAllStatusResults(strLines));
                        // The status map is refreshed from the same lines. The register argument
                        // does not change how DecodeDeviceStatus parses.
                        ConnectedDeviceStatus = DecodeDeviceStatus(strLines, zwSeriesRegisters.ALL_STATUS);
                    }
                    break;

                case zwSeriesRegisters.FW_VERSION:
                case zwSeriesRegisters.STATUS:
                    {
                        // Single-device firmware and status take one token per line, at the
                        // position set by the Transtable Offset.
                        output = ConvertUtil.ConvertType<T>(DecodeStringResults(strLines, _register));
                        ConnectedDeviceStatus = DecodeDeviceStatus(strLines, zwSeriesRegisters.ALL_STATUS);
                    }
                    break;

                case zwSeriesRegisters.STATE:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeStateResults(strLines, _register));
                    }
                    break;

                case zwSeriesRegisters.ALL_STATE:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeAllStateResults(strLines, _register));
                    }
                    break;

                case zwSeriesRegisters.UPDATE_INTERVAL:
                case zwSeriesRegisters.BATTERY_VOLTAGE:
                case zwSeriesRegisters.SIGNAL_STRENGTH:
                case zwSeriesRegisters.SIGNAL_QUALITY:
                case zwSeriesRegisters.NETWORK_ADDRESS:
                case zwSeriesRegisters.PARENT_ADDRESS:

                case zwSeriesRegisters.ALL_UPDATE_INTERVAL:
                case zwSeriesRegisters.ALL_BATTERY_VOLTAGE:
                case zwSeriesRegisters.ALL_SIGNAL_STRENGTH:
                case zwSeriesRegisters.ALL_SIGNAL_QUALITY:
                case zwSeriesRegisters.ALL_NETWORK_ADDRESS:
                case zwSeriesRegisters.ALL_PARENT_ADDRESS:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeIntResults(strLines, _register));
                    }
                    break;

                case zwSeriesRegisters.SET_INTERVAL:
                case zwSeriesRegisters.RESET:
                case zwSeriesRegisters.STAY_ON:
                case zwSeriesRegisters.NORMAL_OPERATION:
                case zwSeriesRegisters.ALL_SET_INTERVAL:
                case zwSeriesRegisters.ALL_RESET:
                case zwSeriesRegisters.ALL_STAY_ON:
                case zwSeriesRegisters.ALL_NORMAL_OPERATION:
                    {
                        // Only the first reply line is checked, case-insensitively. Any other text
                        // gives DEVICE_ERROR, and output is never assigned on this path.
                        if (strLines[0].ToLower() == "ok")
                            return (int)ClientErrorCodes.NO_ERROR;

                        return (int)ClientErrorCodes.DEVICE_ERROR;
                    }

                // Registers without a decoder, such as SET_NAME, leave output unchanged and still
                // report NO_ERROR.
                default:
                    break;
            }

            return (int)ClientErrorCodes.NO_ERROR;
        }
        #endregion

        #region IsValidPacket
        /// <summary>
        /// Check whether the assebled packet is valid. Assumes the framing is
        /// already the same format as the transmit packet
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool IsValidPacket(byte[] data)
        {
            return base.IsValidPacket(data);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each line is expected as name, sequence number, one ignored token, then value and unit
        /// pairs from index 3 on. For example "S1 12 x 21.5 C 40.1 %" yields S1 with two values,
        /// both with sequence 12. A line that fails partway keeps the values parsed before the
        /// failure. Names must be unique within a reply, because a repeat throws from the final
        /// Add, which is outside the try.
        /// </summary>
        private Dictionary<string, List<MeasuredValue>> DecodeReadings(string[] strLines)
        {
            Dictionary<string, List<MeasuredValue>> dicValues = new Dictionary<string, List<MeasuredValue>>();

            for (int index = 0; index < strLines.Length; index++)
            {
                string[] decodedValues = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string name = decodedValues[0];
                List<MeasuredValue> measuredValues = new List<MeasuredValue>();
                bool isValid = true;

                // With no status entry for this name, readings stay valid by default.
                if (ConnectedDeviceStatus != null && ConnectedDeviceStatus.ContainsKey(name))
                {
                    isValid = ConnectedDeviceStatus[name];
                }

                try
                {
                    for (int i = 3; i < decodedValues.Length;)
                    {
                        MeasuredValue measuredValue = new MeasuredValue();

                        // These three words stand in for a value that cannot be read. They become
                        // NaN, so the value and unit pair is still consumed.
                        if (decodedValues[i] == "Open" || decodedValues[i] == "Lost" || decodedValues[i] == "Undefined")
                        {
                            measuredValue.Value = float.NaN;
                        }
                        else
                        {
                            measuredValue.Value = float.Parse(decodedValues[i], NumberStyles.Any, CultureInfo.InvariantCulture);
                        }

                        // With an odd number of trailing tokens this index runs past the end. The
                        // exception is logged, and the values already built are kept.
                        string units = decodedValues[i + 1];

                        if (units.Contains('?'))
                        {
                            // A '?' in the unit is turned into a space and trimmed away, so "?C"
                            // becomes "C" before the meta lookup.
                            units = units.Replace('?', ' ').Trim();
                        }

                        measuredValue.Meta = MeasurementUtil.Instance.GetMeasurementMeta(units);
                        // The timestamp is the decode time in UTC ticks, not a time reported by
                        // the device.
                        measuredValue.Timestamp = DateTime.UtcNow.Ticks;
                        measuredValue.IsValid = isValid;
                        // The sequence number is parsed again for each value with the current
                        // culture. If it fails, the loop for that line stops.
                        measuredValue.SequenceNumber = int.Parse(decodedValues[1]);
                        i += 2;

                        measuredValues.Add(measuredValue);
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error(ex.Message);
                }

                dicValues.Add(name, measuredValues);
            }

            return dicValues;
        }

        /// <summary>
        /// A line that cannot be split or indexed, or that repeats a name, is logged and skipped.
        /// Parsing then continues with the next line.
        /// </summary>
        private Dictionary<string, string> DecodeStringResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, string> dicResult = new Dictionary<string, string>();

            for (int index = 0; index < strLines.Length; index++)
            {
                try
                {
                    string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    dicResult.Add(values[0], values[zwRecDevice.Transtable[(int)register].Offset]);
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error(ex.Message);
                }
            }

            return dicResult;
        }

        /// <summary>
        /// The key is token 0, Name is token 1, Firmware is the last token and the status flags are
        /// the next to last. The try wraps the whole loop, so one bad line makes the entire result
        /// null.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> DecodeAllStatusResults(string[] strLines)
        {
            Dictionary<string, Dictionary<string, string>> dicValues = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                for (int index = 0; index < strLines.Count(); index++)
                {
                    string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                    dicTemp.Add("Name", values[1]);
                    dicTemp.Add("Firmware", values[values.Length - 1]);
                    var statusArray = values[values.Length - 2];
                    // A '1' in either of the first two flag characters means a fault and gives
                    // Status "0". For example, flags "01" give "0" and "00" give "1". A flag token
                    // shorter than 2 characters throws, and the whole result becomes null.
                    if (statusArray[0] == '1' || statusArray[1] == '1')
                        dicTemp.Add("Status", "0");
                    else
                        dicTemp.Add("Status", "1");
                    dicValues.Add(values[0], dicTemp);
                }
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
                dicValues = null;
            }

            return dicValues;
        }

        /// <summary>
        /// Uses the same flag rule as DecodeAllStatusResults, with true for no fault, but handles
        /// errors line by line.
        /// </summary>
        private Dictionary<string, bool> DecodeDeviceStatus(string[] strLines, zwSeriesRegisters register)
        {

            Dictionary<string, bool> dicResult = new Dictionary<string, bool>();

            for (int index = 0; index < strLines.Length; index++)
            {
                string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    var statusArray = values[values.Length - 2];
                    if (statusArray[0] == '1' || statusArray[1] == '1')
                        dicResult.Add(values[0], false);
                    else
                        dicResult.Add(values[0], true);
                }
                catch (Exception ex)
                {
                    // A line whose flag token cannot be read still counts as connected (true), so
                    // its readings keep being marked valid.
                    dicResult.Add(values[0], true);
                    SDKLogger.Instance.Error(ex.Message);
                }
            }

            return dicResult;
        }

        /// <summary>
        /// Tokens 1 to 6 of a single device line are mapped to fixed keys. Because the keys are
        /// fixed, a second line throws on the repeated Add and the result becomes null.
        /// </summary>
        private Dictionary<string, string> DecodeStateResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>();
            try
            {
                for (int index = 0; index < strLines.Count(); index++)
                {
                    string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    dicValues.Add("SleepTime", values[1]);
                    // The battery token is divided by 1000 and rounded to 2 places, so "3612"
                    // becomes "3.61". The parse uses the invariant culture, but ToString uses the
                    // current one.
                    dicValues.Add("BatteryLevel", Math.Round((float.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture) / 1000), 2).ToString());
                    dicValues.Add("SignalStrength", values[3]);
                    dicValues.Add("SuccessRate", values[4]);
                    dicValues.Add("NetworkAddress", values[5]);
                    dicValues.Add("ParentAddress", values[6]);
                }
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
                dicValues = null;
            }

            return dicValues;
        }

        /// <summary>
        /// Same token layout as DecodeStateResults, with one nested dictionary per device keyed by
        /// token 0. Any line that fails makes the whole result null.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> DecodeAllStateResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, Dictionary<string, string>> dicValues = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                for (int index = 0; index < strLines.Count(); index++)
                {
                    string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                    dicTemp.Add("SleepTime", values[1]);
                    dicTemp.Add("BatteryLevel", Math.Round((float.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture) / 1000), 2).ToString());
                    dicTemp.Add("SignalStrength", values[3]);
                    dicTemp.Add("SuccessRate", values[4]);
                    dicTemp.Add("NetworkAddress", values[5]);
                    dicTemp.Add("ParentAddress", values[6]);

                    dicValues.Add(values[0], dicTemp);
                }
            }
            catch (Exception e)
            {
                SDKLogger.Instance.Error(e.Message);
                dicValues = null;
            }

            return dicValues;
        }

        /// <summary>
        /// The integer is read at the Transtable Offset position with NumberStyles.Any and the
        /// invariant culture. Lines that do not parse are logged and left out.
        /// </summary>
        private Dictionary<string, int> DecodeIntResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, int> dicResult = new Dictionary<string, int>();

            for (int index = 0; index < strLines.Length; index++)
            {
                try
                {
                    string[] values = strLines[index].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    dicResult.Add(values[0], int.Parse(values[zwRecDevice.Transtable[(int)register].Offset], NumberStyles.Any, CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error(ex.Message);
                }
            }

            return dicResult;
        }
       #endregion

        #region Public Methods
        /// <summary>
        /// Get the Command Word
        /// </summary>
        /// <returns></returns>
        public override int GetCommandWord()
        {
            // Returns the register of the most recent Encode, which is what Decode used to pick
            // its parser.
            return (int)_register;
        }
        #endregion
    }
}
