/*
 * Speaks a text protocol for iServer devices. Encode looks up a register's command string in
 * iServerDevice.Transtable for the current DeviceModel and remembers the register, and Decode
 * parses the reply by the rule for that remembered register. A reply must therefore be decoded
 * before another register is encoded on the same instance. Decode returns 0 on success, -1 on
 * failure, and -2 for an empty reply or one that mentions "Probe".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{

    public class iServerCommandEncoder : ProtocolEncoder
    {

        /// <summary>
        /// The last register encoded; Decode relies on it to choose the parsing rule.
        /// </summary>
        iServerRegisters _register;


        public iServerCommandEncoder()
            : base()
        {
            _protocol = ProtocolType.iServer;
        }

        private byte[] Encode(int register)
        {
            _register = (iServerRegisters)register; 

            // A register missing from the model's list makes FirstOrDefault return null, and
            // reading CmdString then throws.
            string cmd = iServerDevice.Transtable[DeviceModel].Where(o=>o.Register == register).FirstOrDefault().CmdString; 
            string s = string.Empty;

            // A non-zero Offset is appended as three digits: CmdString "CMD" with Offset 5 gives
            // "*CMD005\r", and otherwise the line is just "*CMD\r".
            if (iServerDevice.Transtable[DeviceModel].Where(o => o.Register == register).FirstOrDefault().Offset != 0)
            {
                s = string.Format("*{0}{1}\r",
                    cmd,
                    iServerDevice.Transtable[DeviceModel].Where(o => o.Register == register).FirstOrDefault().Offset.ToString("000"));
            }
            else
            {
                s = string.Format("*{0}\r", cmd);
            }

            return Encoding.ASCII.GetBytes(s);
        }

        /// <summary>
        /// Data, length and offset are ignored; only the register selects the command.
        /// </summary>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            return Encode(register);
        }


        public override int Decode<T>(byte[] data, ref T output)
        {
            int res = 0;
            string[] lines = Encoding.ASCII.GetString(data).Split(
                    new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return -2;

            // Removes the echoed command from the start of the first line; Replace removes every
            // occurrence of it, not only the prefix.
            RegisterDescripter d = iServerDevice.Transtable[DeviceModel].Find(o => o.Register == (int)_register);
            if (d != null)
            {
                string cmd = d.CmdString;
                if (lines[0].StartsWith(cmd))
                    lines[0] = lines[0].Replace(cmd, "");
            }

            if (lines[0].Contains("Probe"))
                return -2;


            try
            {
                switch (_register)
                {
                    case iServerRegisters.TEMPERETURE_1:
                    case iServerRegisters.TEMPERETURE_2:
                    case iServerRegisters.PRESSURE:
                    case iServerRegisters.HUMIDITY:
                    case iServerRegisters.DEWPOINT:
                        string temp = lines[0].Trim();
                        if (temp[0] < '+' && temp[0] > '9')
                        {
                            output = float.NaN.ConvertType<T>();
                            res = -1;
                        }
                        else
                        {
                            // Invariant culture with NumberStyles.Any accepts forms such as
                            // "+23.5" or "1,234.5" whatever the system locale.
                            output = float.Parse(temp, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture).ConvertType<T>();
                        }
                        break;
                    case iServerRegisters.POWER_SOURCE:
                    case iServerRegisters.RELAY_STATE:
                    case iServerRegisters.ALL_READINGS:
                        output = lines[0].ConvertType<T>();
                        break;
                    // Strips a leading three-character "X01" echo if present, so "X0123.4" yields
                    // "23.4"; otherwise the line is parsed as a float.
                    case iServerRegisters.X01READING:
                        if (lines[0].Contains("X01"))
                        {
                            string v = lines[0].Substring(3, lines[0].Length - 3);
                            output = v.ConvertType<T>();
                        }
                        else
                        {
                            output = float.Parse(lines[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture).ConvertType<T>();
                        }
                        break;
                        
                    // Action commands report only success or failure through a case-insensitive
                    // "ok"; output is left unchanged.
                    case iServerRegisters.RESET:
                    case iServerRegisters.DISABLE_RELAY_ALARM_CONDITION_CHK:
                    case iServerRegisters.RESET_RELAY_LATCH_CONDITION:
                    case iServerRegisters.ENABLE_RELAY_ALARM_CONDITION_CHK:
                    case iServerRegisters.CLOSE_RELAY_LESS_200MS:
                    case iServerRegisters.CLOSE_RELAY:
                    case iServerRegisters.OPEN_RELAY:
                        if (lines[0].ToLower() == "ok")
                            res = 0;
                        else
                            res = -1;
                        break;
                    default:
                        // Any register not listed above is parsed as a float.
                        output = float.Parse(lines[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture).ConvertType<T>();
                        break;
                }
            }
            catch
            {
                // The counter is never reset here, and the increment comes before the check
                // against 20, so only the first 19 failures are logged.
                this._failedDecodeError++;
                res = -1;
                output = float.NaN.ConvertType<T>();
                if (_failedDecodeError < 20)
                {
                    SDKLogger.Instance.Error("iServer protocol failed decoding response message.");
                }
            }

            return res;
        }

        public override bool IsValidPacket(byte[] data)
        {
            return base.IsValidPacket(data);
        }

        /// <summary>
        /// Returns the shared list for the model, or null when the model has no entry.
        /// </summary>
        public override List<RegisterDescripter> GetRegiserDescripters()
        {
            if (iServerDevice.Transtable != null && iServerDevice.Transtable.ContainsKey(DeviceModel))
            {
                return iServerDevice.Transtable[DeviceModel];
            }

            return null;
        }
    }
}
