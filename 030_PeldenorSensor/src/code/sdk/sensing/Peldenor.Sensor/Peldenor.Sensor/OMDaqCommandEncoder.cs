/*
 * Builds ASCII command lines for the OM_DAQ protocol from OMDaqDevice.Transtable and interprets
 * the text replies. The inherited IsRead flag selects the read or write format in both Encode and
 * Decode, so it must match for a request and its reply.
 */
using System;
using System.Text;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class OMDaqCommandEncoder : ProtocolEncoder
    {
        
        public OMDaqCommandEncoder()
            : base()
        {
            _protocol = ProtocolType.OM_DAQ;
        }

        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            string s = string.Empty;

            // For a write, register 4 with offset 2 and data 1 gives "CCH 2 1\r"; a read drops the
            // value.
            if (!IsRead)
            {
                s = string.Format("{0} {1} {2}\r",
                    OMDaqDevice.Transtable[register].CmdString,
                    offset.ToString(),
                    data.ConvertType<T>().ToString());
            }
            else
            {
                s = string.Format("{0} {1}\r",
                    OMDaqDevice.Transtable[register].CmdString,
                    offset.ToString());
            }
            return Encoding.ASCII.GetBytes(s);
        }

        public override int Decode<T>(byte[] data, ref T output)
        {

            string[] lines = Encoding.ASCII.GetString(data).Split(
                    new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // -2 means the reply had no non-empty line; a write returns -1 unless the first line
            // is "ok" in any letter case.
            if (lines.Length == 0)
                return -2;

            if (IsRead)
            {
                output = lines[0].ConvertType<T>();
            }
            else
            {
                if (lines[0].ToLower() == "ok")
                    return 0;
                else
                    return -1;
            }

            return 0;
        }

        public override bool IsValidPacket(byte[] data)
        {
            return true;
        }

    }
}
