/*
 * Converts between byte arrays and strings with ISO-8859-1, one byte per character. Decoding
 * either stops at the first zero byte or takes an explicit range. Both encoders reverse the
 * character order before encoding, and one pads with zero characters first.
 */
using System;
using System.Linq;
using System.Text;

namespace Peldenor.Configuration.SmartSensor
{
    public class PeldenorEncoder
    {
        public static string GetString(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // Ends at the index of the first zero byte, or at data.Length if there is none;
            // {0x41,0x42,0x00,0x43} gives length 2 and decodes "AB".
            int length;
            for (length = 0; length < data.Length; length++)
            {
                if (data[length] == 0x0)
                {
                    break;
                }
            }

            byte[] buffer = new byte[length];
            Array.Copy(data, buffer, length);
            return Encoding.GetEncoding("iso-8859-1").GetString(buffer);
        }

        public static string GetString(byte[] data, int offset, int length)
        {
            return (Encoding.GetEncoding("iso-8859-1").GetString(data, offset, length));
        }

        // Size in bytes
        public static byte[] GetBytes(string str, int padLength = 0)
        {
            // Pads on the right with NUL to padLength and then reverses, so the padding lands at
            // the front: "AB" with padLength 4 becomes "\0\0BA". A string longer than padLength is
            // not truncated.
            str = new string(str.PadRight(padLength, Convert.ToChar(0x0)).Reverse().ToArray());
            byte[] buffer1 = Encoding.GetEncoding("iso-8859-1").GetBytes(str);
            byte[] buffer2 = new byte[buffer1.Length];
            Array.Copy(buffer1, buffer2, buffer1.Length);
            return buffer2;
        }

        public static byte[] GetBytes(string str)
        {
            return (Encoding.GetEncoding("iso-8859-1").GetBytes(str.Reverse().ToArray()));
        }
    }
}
