/*
 * Turns zw-series register requests into ASCII command lines and parses the text replies into
 * dictionaries keyed by device name. Encode looks the register up in zwRecDevice.Transtable and
 * stores it in _register. Decode switches on that stored register, so each reply is decoded by the
 * register of the most recent Encode. Each decoder splits the reply into lines and each line into
 * space-separated tokens, reading fields by fixed position or by the table entry's Offset. Status
 * and firmware decodes also rebuild ConnectedDeviceStatus, which later reading decodes use to mark
 * values valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.Utils;
using System.Globalization;

namespace Peldenor.Sensor
{
    public class zwSeriesCommandEncoder : ProtocolEncoder
    {
        /// <summary>
        /// Maps device name to an online flag, taken from the last status or firmware decode. The
        /// whole dictionary is replaced each time, and DecodeReadings reads it to set IsValid.
        /// </summary>
        public Dictionary<string, bool> ConnectedDeviceStatus;
        /// <summary>
        /// Register of the most recent Encode. It selects the decoder in Decode and is what
        /// GetCommandWord returns.
        /// </summary>
        private zwSeriesRegisters _register;
        public zwSeriesCommandEncoder()
        {
            _protocol = ProtocolType.zwSeries;
            ConnectedDeviceStatus = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Builds CmdString, then either ALL (for a register at or above
        /// zwSeriesContants.ALL_START_ADDRESS) or the offset argument as three digits. Writes with
        /// data add a space and data.ToString(), and the line ends in CRLF. Here offset is the
        /// end-point number, not the table's token Offset. For example, reading register 106 for
        /// end point 5 gives EQPE005, and writing 30 to register 105 for end point 7 gives EQPE007
        /// 30. A register missing from Transtable throws KeyNotFoundException.
        /// </summary>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            string send_str = string.Empty;
            _register = (zwSeriesRegisters)register;
            if (IsRead)
            {
                send_str = string.Format("{0}{1}\r\n", zwRecDevice.Transtable[register].CmdString,
                    register >= zwSeriesContants.ALL_START_ADDRESS? "ALL": offset.ToString("000"));
            }
            else
            {
                if (data != null)
                {
                    send_str = string.Format("{0}{1} {2}\r\n", zwRecDevice.Transtable[register].CmdString,
                        register >= zwSeriesContants.ALL_START_ADDRESS ? "ALL" : offset.ToString("000"), data.ToString());
                }
                else
                {
                    send_str = string.Format("{0}{1}\r\n", zwRecDevice.Transtable[register].CmdString,
                        register >= zwSeriesContants.ALL_START_ADDRESS ? "ALL" : offset.ToString("000"));
                }
            }

            return Encoding.ASCII.GetBytes(send_str);
        }

        public override int Decode<T>(byte[] data, ref T output)
        {
            // Splitting on CR and LF with empty entries removed drops blank lines, including the
            // blank line that ends multi-line replies. A reply made only of line breaks returns
            // -2.
            string[] strLines = Encoding.ASCII.GetString(data).Split(
                   new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (strLines.Length == 0)
            {
                return -2;
            }
          
            // For data registers, the result goes into output and 0 is returned. Command
            // acknowledgements return 0 when the first line is OK in any case and -1 otherwise,
            // leaving output untouched. An unlisted register also returns 0 and leaves output
            // untouched.
            switch (_register)
            {
                 case zwSeriesRegisters.READINGS:
                 case zwSeriesRegisters.ALL_READINGS:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeReadings(strLines));
                        break;
                    }
                case zwSeriesRegisters.ALL_FW_VERSION:
                case zwSeriesRegisters.ALL_STATUS:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeAllStatusResults(strLines));
                        ConnectedDeviceStatus = DecodeDeviceStatus(strLines, zwSeriesRegisters.ALL_STATUS); //Get status by FW result
                        break;
                    }
                // ConnectedDeviceStatus is replaced, not merged, so after a single-device read it
                // holds only the devices present in that reply.
                case zwSeriesRegisters.FW_VERSION:
                case zwSeriesRegisters.STATUS:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeStringResults(strLines, _register));
                        ConnectedDeviceStatus = DecodeDeviceStatus(strLines, zwSeriesRegisters.ALL_STATUS); //Get status by FW result
                        break;
                    }
                case zwSeriesRegisters.STATE:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeStateResults(strLines, _register));
                        break;
                    }
                case zwSeriesRegisters.ALL_STATE:
                    {
                        output = ConvertUtil.ConvertType<T>(DecodeAllStateResults(strLines, _register));
                        break;
                    }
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
                        break;
                    }
                case zwSeriesRegisters.SET_INTERVAL:
                case zwSeriesRegisters.RESET:
                case zwSeriesRegisters.STAY_ON:
                case zwSeriesRegisters.NORMAL_OPERATION:
                case zwSeriesRegisters.ALL_SET_INTERVAL:
                case zwSeriesRegisters.ALL_RESET:
                case zwSeriesRegisters.ALL_STAY_ON:
                case zwSeriesRegisters.ALL_NORMAL_OPERATION:
                    {
                        if (strLines[0].ToLower() == "ok")
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                default:
                    {
                        break;
                    }
            }

            
            return 0;

        }

        public override bool IsValidPacket(byte[] data)
        {
            return base.IsValidPacket(data);
        }

        /// <summary>
        /// Each line holds the name, a sequence number, one token that is not read, then value and
        /// unit pairs from index 3. For example, tokens D1 17 x 23.5 u1 Open u2 give two values,
        /// 23.5 and NaN, both with sequence 17. IsValid comes from ConnectedDeviceStatus and
        /// defaults to true for a device with no status yet.
        /// </summary>
        private Dictionary<string, List<MeasuredValue>> DecodeReadings(string[] strLines)
        {
            Dictionary<string, List<MeasuredValue>> results = new Dictionary<string, List<MeasuredValue>>();
            for (int i = 0; i < strLines.Length; i++)
            {
                string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string deviceName = strItems[0];
                List<MeasuredValue> valueList = new List<MeasuredValue>();

                bool deviceStatus = true;
                if (this.ConnectedDeviceStatus != null && this.ConnectedDeviceStatus.ContainsKey(deviceName))
                {
                    deviceStatus = this.ConnectedDeviceStatus[deviceName];
                }

                //to avoid the exception, for the data packet is not correct.
                try
                {
                    // A bad number, or a final value with no unit after it, ends the line at that
                    // point. Values parsed before it are kept, and the device is still added.
                    for (int j = 3; j < strItems.Length; j += 2)
                    {
                        MeasuredValue value = new MeasuredValue();
                        if (strItems[j] == "Open" || strItems[j] == "Lost")
                        {
                            value.Value = float.NaN;
                        }
                        else
                        {
                            value.Value = float.Parse(strItems[j],
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture);
                        }

                        value.Meta = MeasurementUtil.GetMeasurementMeta(strItems[j + 1]);
                        // The timestamp is the decode time in UTC ticks, shared by all values
                        // decoded in the same instant.
                        value.Timestamp = DateTime.UtcNow.Ticks;
                        value.IsValid = deviceStatus;
                        value.SequenceNumber = Int32.Parse(strItems[1]);
                        valueList.Add(value);
                    }
                }catch (Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
                results.Add(deviceName, valueList);
                
            }

            return results;
        }

        /// <summary>
        /// Maps token 0 to the token at the register's table Offset. A line that is too short, or
        /// that repeats a device name, is logged and skipped.
        /// </summary>
        private Dictionary<string, string> DecodeStringResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            for (int i = 0; i < strLines.Length; i++)
            {
                try
                {
                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    results.Add(strItems[0], strItems[zwRecDevice.Transtable[(int)register].Offset]);
                }catch(Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }


        /// <summary>
        /// Reads token 1 as Name, token 3 as Firmware and token 2 as the status code. Status is 0
        /// when either of the first two status characters is 1, else 1, so 8301 gives 1 while 1301
        /// or 0101 give 0. A line with fewer than four tokens, or a repeated device, is logged and
        /// skipped.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> DecodeAllStatusResults(string[] strLines)
        {
            Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < strLines.Count(); i++)
            {
                try
                {

                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Status        32       8301
                    Dictionary<string, string> statusData = new Dictionary<string, string>();
                    statusData.Add("Name", strItems[1]);
                    statusData.Add("Firmware", strItems[3]);
                    string status = strItems[2];
                    if (status[0] == '1' || status[1] == '1')
                    {
                        statusData.Add("Status", "0");
                    }
                    else
                    {
                        statusData.Add("Status", "1");
                    }

                    results.Add(strItems[0], statusData);
                }catch(Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }

        /// <summary>
        /// Applies the same rule as the Status field above, but as a flag: true unless either of
        /// the first two characters is 1. The status token is chosen by the table Offset of the
        /// register passed in.
        /// </summary>
        private Dictionary<string, bool> DecodeDeviceStatus(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, bool> results = new Dictionary<string, bool>();
            for (int i = 0; i < strLines.Length; i++)
            {
                try
                {
                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Status        32       8301

                    string status = strItems[zwRecDevice.Transtable[(int)register].Offset];
                    if (status[0] == '1' || status[1] == '1')
                    {
                        results.Add(strItems[0], false);
                    }
                    else
                    {
                        results.Add(strItems[0], true);
                    }
                }catch (Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }


        /// <summary>
        /// Single-device state: the six tokens after the first fill fixed keys. BatteryLevel is
        /// token 2 divided by 1000 and rounded to two places, so 3872 becomes 3.87, written in the
        /// current culture. All lines share one dictionary, so a second line fails on its first
        /// duplicate key and is logged. A line that fails midway keeps the keys added before the
        /// failure.
        /// </summary>
        private Dictionary<string, string> DecodeStateResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            for (int i = 0; i < strLines.Count(); i++)
            {
                //EQNG000     2000    3872    85      34        8301   8301   
                try
                {
                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    results.Add("SleepTime", strItems[1]);
                    results.Add("BatteryLevel", (Math.Round(float.Parse(strItems[2], System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture) / 1000f, 2)).ToString());
                    results.Add("SignalStrength", strItems[3]);
                    results.Add("SuccessRate", strItems[4]);
                    results.Add("NetworkAddress", strItems[5]);
                    results.Add("ParentAddress", strItems[6]);
                }catch (Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }


        /// <summary>
        /// Per-device version of DecodeStateResults, keyed by token 0. A device's dictionary is
        /// added only after all six fields parse, so a bad line leaves that device out entirely.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> DecodeAllStateResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < strLines.Count(); i++)
            {
                //EQNG000     2000    3872    85      34        8301   8301  
                try
                {
                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, string> state = new Dictionary<string, string>();
                    state.Add("SleepTime", strItems[1]);
                    state.Add("BatteryLevel", (Math.Round(float.Parse(strItems[2],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture) / 1000f, 2)).ToString());
                    state.Add("SignalStrength", strItems[3]);
                    state.Add("SuccessRate", strItems[4]);
                    state.Add("NetworkAddress", strItems[5]);
                    state.Add("ParentAddress", strItems[6]);
                    results.Add(strItems[0], state);
                }
                catch (Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }

        /// <summary>
        /// Parses the token at the register's table Offset as an integer for each device. For
        /// example, an entry with Offset 2 reads 3872 from the line EQNG000 2000 3872 85. Missing
        /// or unparseable tokens and repeated names are logged and skipped.
        /// </summary>
        private Dictionary<string, int> DecodeIntResults(string[] strLines, zwSeriesRegisters register)
        {
            Dictionary<string, int> results = new Dictionary<string, int>();
            for (int i = 0; i < strLines.Length; i++)
            {
                try
                {
                    string[] strItems = strLines[i].Split(
                   new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    results.Add(strItems[0], Int32.Parse(strItems[zwRecDevice.Transtable[(int)register].Offset],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture));
                }catch (Exception e)
                {
                    SDKLogger.Instance.Error(e.Message);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the register of the last Encode, or zero before any Encode has run.
        /// </summary>
        public override int GetCommandWord()
        {
            return (int)_register;
        }
    }
}
