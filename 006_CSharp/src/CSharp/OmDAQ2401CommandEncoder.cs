/*
 * Encodes register commands as ASCII text lines and decodes the unit's text replies, choosing the
 * read or write form by the base IsRead flag.
 */
using System;
using Peldenor.Sensor;
using System.Text;

namespace Peldenor.OMDaq2401
{
    public class OMDaqCommandEncoder : ProtocolEncoder
    {
        public OMDaqCommandEncoder()
        {
            _protocol = ProtocolType.OM_DAQ;
        }

        /// <summary>
        /// The write form is "CMD offset data\r" and the read form is "CMD offset\r"; for example,
        /// a READ_CHANNEL read at offset 3 gives "A 3\r".
        /// </summary>
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            string cmdStr = string.Empty;

            if (!IsRead)
            {
                cmdStr = string.Format("{0} {1} {2}\r"
                    , OMDaqDevice.Transtable[register].CmdString, offset.ToString(),
                     ConvertUtil.ConvertType<T>(data).ToString());
            }
            else
            {
                cmdStr = string.Format("{0} {1}\r"
                    , OMDaqDevice.Transtable[register].CmdString, offset.ToString());
            }

            return Encoding.ASCII.GetBytes(cmdStr);
        }

        /// <summary>
        /// Returns -2 for a reply with no non-empty lines. Reads convert the first line to T and
        /// return 0, while writes return 0 only for a case-insensitive "ok" and -1 otherwise.
        /// </summary>
        public override int Decode<T>(byte[] data, ref T output)
        {
            string[] lines = Encoding.ASCII.GetString(data).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
            {
                return -2;
            }

            if (IsRead)
            {
                output = ConvertUtil.ConvertType<T>(lines[0]);
            }
            else
            {
                if (lines[0].ToLower() == "ok")
                {
                    return 0;
                }
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Accepts every packet without inspecting it.
        /// </summary>
        public override bool IsValidPacket(byte[] data)
        {
            return true;
        }
    }
}
