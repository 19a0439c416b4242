/*
 * Turns register requests into ASCII command frames and turns the device's ASCII replies back into
 * typed values. Encode looks up the register's command string for the current model and bus
 * address, builds the frame and records the register in _register. Decode parses the reply against
 * that stored register, so each Decode must follow the Encode of the request it answers. Replies
 * become floats, packed hex setpoints, hex alarm flags, text or an ok acknowledgement, and
 * failures come back as DecodeError codes instead of exceptions.
 */
using System;
using Peldenor.Sensor.Utils;
using Peldenor.Sensor;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO.Ports;


namespace Peldenor.iSeries
{
    public class iSeriesDeviceProtocolEncoder : ProtocolEncoder
    {
        /// <summary>
        /// The register of the last encoded request
        /// </summary>
        iSeriesRegisters _register;

        /// <summary>
        /// Must do: assign the protocol type of the device
        /// </summary>
        public iSeriesDeviceProtocolEncoder()
        {
            _protocol = ProtocolType.iSeries;
        }

        /// <summary>
        /// A helper function to get command string
        /// </summary>
        /// <param name="register"></param>
        /// <param name="includeCR"></param>
        /// <returns></returns>
        private string GetCmd(int register, bool includeCR = true)
        {
            string cmdStr = string.Empty;
            RegisterDescripter reg = iSeriesDeviceMetaProvider.Instance.GetRegisterDescripter(DeviceModel, register);
            // A register with no descriptor for this model yields an empty command, which Encode
            // turns into zero bytes.
            if (reg == null)
                return string.Empty;
            if(includeCR)
            {
                // A bus address above zero is written as two digits after the star: for BusAddress
                // 5 and CmdString "R1" the frame is "*05R1\r\n", and with includeCR false it is
                // "05R1", the echo prefix Decode strips.
                if(0 < BusAddress)
                cmdStr = string.Format("*{0:D2}{1}\r\n", BusAddress, reg.CmdString);
                else
                    cmdStr = string.Format("*{0}\r\n", reg.CmdString);
            }
            else
            {
                if (0 < BusAddress)
                    cmdStr = string.Format("{0:D2}{1}", BusAddress, reg.CmdString);
                else
                    cmdStr = string.Format("{0}", reg.CmdString);
            }
            return cmdStr;
        }

        /// <summary>
        /// Encodes the request register to an ASCII command
        /// </summary>
        /// <param name="register">request register</param>
        /// <returns>encoded protocol command</returns>
        private byte[] Encode(int register)
        {
            byte[] encoded = null;
            string cmdStr = GetCmd(register);
            
            _register = (iSeriesRegisters)register;

            encoded = Encoding.ASCII.GetBytes(cmdStr);
            return encoded;
        }

        /// <summary>
        /// Generic encode method to support variable length and offset.
        /// In this version, data, length and offset are ignored.
        /// </summary>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            return Encode(register);
        }

        public override int Decode<T>(byte[] data, ref T output)
        {
            if (data == null || data.Length == 0)
                return (int)DecodeError.Invalid_Response;
            int startIdx = 0;
            // A leading zero byte is skipped before the bytes are read as ASCII text.
            if (data!=null && data[0] == 0)
                startIdx = 1;
            // Splitting on CR and LF with empty entries removed leaves the reply lines; only the
            // first line is parsed below.
            string[] values = Encoding.ASCII.GetString(data, startIdx, data.Length - startIdx).Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            if(values.Length == 0)
                return (int)DecodeError.Invalid_Response;

            if (iSeriesDeviceMetaProvider.Instance.GetRegisterDescripter(DeviceModel, (int)_register) == null)
                return (int)DecodeError.Invalid_Register;

            string cmdStr = GetCmd((int)_register,false);
            string strValue = values[0];
            // If the device echoes the unframed command, it is removed; Replace drops every
            // occurrence, not only the prefix.
            if(values[0].StartsWith(cmdStr))
            {
                strValue = values[0].Replace(cmdStr, "");
            }
            try
            {
                switch (_register)
                {
                    case iSeriesRegisters.READ_INPUT:
                    case iSeriesRegisters.READ_PEAK_VALUE:
                    case iSeriesRegisters.READ_VALLEY_VALUE:
                        try
                        {
                            // NumberStyles.Any with the invariant culture accepts signs,
                            // surrounding spaces and a dot as decimal point whatever the host
                            // locale.
                            float val = float.Parse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture);
                            output = ConvertUtil.ConvertType<T>(val);
                        }
                        catch
                        {   ///< it is expected that the reading might not be available when first power up or sensor is bad
                            output = ConvertUtil.ConvertType<T>(float.NaN);
                        }
                        break;
                    case iSeriesRegisters.READ_SETPOINT_1:
                    case iSeriesRegisters.READ_SETPOINT_2:
                        // The setpoint arrives as hex: bit 23 is the sign, bits 20 to 22 give a
                        // decimal code and the low 20 bits the magnitude, which is divided by ten
                        // to the power of the code minus one. For "2004D2" the sign is 0, the code
                        // is 2 and the magnitude 1234, giving 123.4; "A004D2" gives -123.4.
                        uint setps = uint.Parse(strValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        uint negFlag = (setps >> 23);
                        uint bvs = (setps >> 20) & (uint)0x0007;      ///< sign bit first, then 3 bits for decimal 
                        float dataval = (float)((setps & (uint)0x000FFFFF) / (Math.Pow(10, (bvs - 1))));
                        dataval = negFlag == 1 ? -dataval : dataval;
                        output = ConvertUtil.ConvertType<T>(dataval);
                        break;
                    case iSeriesRegisters.ALARM_STATUS:
                        output = ConvertUtil.ConvertType<T>(uint.Parse(strValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        break;
                    case iSeriesRegisters.FW_VERSION:
                        output = ConvertUtil.ConvertType<T>(strValue);
                        break;
                    case iSeriesRegisters.RESET:
                    case iSeriesRegisters.DISABLE_ALARM_1:
                    case iSeriesRegisters.DISABLE_ALARM_2:
                    case iSeriesRegisters.ENABLE_ALARM_1:
                    case iSeriesRegisters.ENABLE_ALARM_2:
                    case iSeriesRegisters.ENABLE_STANDBY:
                    case iSeriesRegisters.DISABLE_STANDBY:
                        // These commands succeed only when the first line reads ok in any letter
                        // case; the raw line is compared, not the echo-stripped one, and output is
                        // left unset.
                        if (values[0].ToLower() == "ok")
                            return (int)DecodeError.NONE;
                        return (int)DecodeError.GENERIC_ERROR;
                }
            }
            catch
            {
                // Parse or conversion failures that the float case does not catch itself end up
                // here as a generic error.
                return (int)DecodeError.GENERIC_ERROR;
            }
            // Registers with no case, such as STATUS, also reach this point and report success
            // with output unchanged.
            return (int)DecodeError.NONE;
        }

        #region Helper Functions
        public override bool IsValidPacket(byte[] data)
        {
            // Every packet is accepted here, so malformed replies are only caught by Decode's
            // error codes.
            return true;
        }
        #endregion
    }
}
