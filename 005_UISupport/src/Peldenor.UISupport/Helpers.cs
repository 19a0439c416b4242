using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldenor.UISupport
{
    public static class VersionManager
    {
        /// <summary>
        /// Smart Sensor core versions from which the device offers more (16-character names; newer extraction).
        /// </summary>
        public static readonly Version SmartSensorSupportedCoreVersion3_0_0_0 = new Version(3, 0, 0, 0);

        public static readonly Version SmartSensorSupportedCoreVersion3_35_0_0 = new Version(3, 35, 0, 0);

        /// <summary>
        /// A version held in 4 bytes, major byte first (as ConvertUtil.VersionToString reads it).
        /// </summary>
        public static Version ConvertToVersion(uint version)
        {
            return new Version((int)(version >> 24) & 0xFF, (int)(version >> 16) & 0xFF, (int)(version >> 8) & 0xFF, (int)version & 0xFF);
        }
    }

    /// <summary>
    /// Choices offered for serial connections.
    /// </summary>
    public static class Predefinitions
    {
        public static IEnumerable<string> BaudRate
        {
            get { return new[] { "115200", "57600", "38400", "19200", "9600", "4800", "2400", "1200" }; }
        }

        /// <summary>
        /// Modbus slave addresses.
        /// </summary>
        public static IEnumerable<string> DefaultEndPoints
        {
            get { return Enumerable.Range(1, 247).Select(ss => ss.ToString()); }
        }

        public static IEnumerable<string> AddressRange
        {
            get { return Enumerable.Range(1, 247).Select(ss => ss.ToString()); }
        }
    }

    public static class PeldenorExtensions
    {
        public static string GetFormattedDateTimeNowString(this DateTime time)
        {
            return time.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// The value rounded to that many decimals.
        /// </summary>
        public static float ToFloat(this float value, int precision)
        {
            return (float)Math.Round(value, precision);
        }

        public static float ToFloat(this string value, int precision)
        {
            return float.Parse(value).ToFloat(precision);
        }

        /// <summary>
        /// The step of the last decimal (0.1 for one decimal).
        /// </summary>
        public static float ToGenericIncrement(this int precision)
        {
            return (float)Math.Pow(10, -precision);
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Add(item);
        }
    }
}
