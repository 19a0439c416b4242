/*
 * Converts command strings to ASCII bytes, adding a carriage return unless the string already
 * contains one anywhere, and turns received bytes back into text.
 */
using System;
using System.Linq;
using System.Text;

namespace Peldenor.Sensor
{
    public class ASCIIEncoder
    {
        public static byte[] Encode(string cmd)
        {
            if (!cmd.Contains("\r")) cmd += '\r';
            return ASCIIEncoding.ASCII.GetBytes(cmd);
        }

        public static string Decode(byte[] data)
        {
            return ASCIIEncoding.ASCII.GetString(data);
        }
    }
}
