using System;
using System.Linq;
using System.Text;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Smart Sensor string encoding (020 PeldenorEncoder under the name the drivers use):
    /// NUL-terminated ISO-8859-1 strings as read from and written to device registers.
    /// </summary>
    public static class SmartSensorEncoder
    {
        public static string GetString(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }
            int length = Array.IndexOf(data, (byte)0);
            if (length < 0)
            {
                length = data.Length;
            }
            return Encoding.GetEncoding("iso-8859-1").GetString(data, 0, length);
        }

        // Size in bytes; reversed, as the Modbus frame encoder writes register bytes in reverse order
        public static byte[] GetBytes(string str, int padLength = 0)
        {
            str = new string(str.PadRight(padLength, Convert.ToChar(0x0)).Reverse().ToArray());
            return Encoding.GetEncoding("iso-8859-1").GetBytes(str);
        }

        public static string ToPrintableString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            return new string(str.Where(c => !char.IsControl(c) && c != '\uFFFF').ToArray()).Trim();
        }
    }
}
