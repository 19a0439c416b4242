/*
 * Formats bytes as uppercase hex pairs separated by spaces, {0x0A,0xFF} giving "0A FF"; null gives
 * "".
 */
using System;

namespace Peldenor.Sensor
{
    public class LogUtil
    {
        public static string ConvertByteArrayToString(byte[] data)
        {
            if (data == null)
                return "";
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
