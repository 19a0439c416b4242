using Peldenor.Sensor;
using System;
using System.Linq;
using System.Text;

namespace Peldenor.Pressue
{
    /// <summary>
    /// Values double as keys into PressureDevice.Transtable. Encode looks the register up there, so
    /// a value with no entry in that table cannot be encoded.
    /// </summary>
    public enum PressureDeviceRegisters
    {
        READ_INPUT = 0,
        FW_VERSION = 1,
        IIR_FILTER = 2,
        MVG_FILTER = 3,
        AVG = 4,
        RATE = 5,
        SHUNT = 6,
    };
    public class PressureDeviceProtocolEncoder : ProtocolEncoder
    {
        private PressureDeviceRegisters _register;

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureDeviceProtocolEncoder"/> class.
        /// </summary>
        public PressureDeviceProtocolEncoder()
        {
            this._protocol = ProtocolType.Pressure;
        }

        /// <summary>
        /// Encodes the specified register.
        /// </summary>
        /// <param name="register">The register.</param>
        /// <returns></returns>
        private byte[] Encode(int register)
        {
            string ccmd = string.Empty;
            // Bus addresses above 1 get a "#" and a three-digit zero-padded prefix. For example,
            // address 5 with READ_INPUT sends "#005P\r\n", while address 0 or 1 sends just
            // "P\r\n".
            if (BusAddress > 1)
            {
                ccmd = string.Format("#{0:D3}{1}\r\n", BusAddress, PressureDevice.Transtable[register].CmdString);
            }
            else
            {
                ccmd = string.Format("{0}\r\n", PressureDevice.Transtable[register].CmdString);
            }
            // Decode parses by this stored register, so each Encode must come before the Decode of
            // its reply.
            _register = (PressureDeviceRegisters)register;
            return Encoding.ASCII.GetBytes(ccmd);
        }

        /// <summary>
        /// Encodes the specified register.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="register">The register.</param>
        /// <param name="data">The data.</param>
        /// <param name="length">The length.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            // data, length and offset are ignored, because every command is a fixed query string.
            return Encode(register);
        }


        /// <summary>
        /// Decodes the specified data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">The data.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        public override int Decode<T>(byte[] data, ref T output)
        {
            var rsp = Encoding.ASCII.GetString(data);
            // Splitting on CR and LF with empty entries removed drops the line terminators. A
            // reply made only of terminators returns -2.
            string[] parts = rsp.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return -2;
            }

            switch (_register)
            {
                case PressureDeviceRegisters.READ_INPUT:
                    // Addressed replies start with "@" and the three-digit address, such as
                    // "@005". That prefix is removed and the first space-separated token is parsed
                    // with invariant culture, so "." is always the decimal mark.
                    if (BusAddress > 1)
                    {
                        string AddrPrefix = string.Format("@{0:D3}", BusAddress);
                        float fval = float.Parse(parts[0].Replace(AddrPrefix, "").
                            Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0],
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture);
                        output = ConvertUtil.ConvertType<T>(fval);
                    }
                    else
                    {
                        float fval = float.Parse(parts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0],
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture);
                        output = ConvertUtil.ConvertType<T>(fval);
                    }
                    break;
                case PressureDeviceRegisters.FW_VERSION:
                    output = ConvertUtil.ConvertType<T>(parts[0]);
                    break;
                // Other registers leave output unchanged but still return 0.
                default:
                    break;
            }


            return 0;
        }

        /// <summary>
        /// Determines whether the specified data is valid packet.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>
        ///   <c>true</c> if the specified data is valid packet; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValidPacket(byte[] data)
        {
            return true;
        }
    }
}
