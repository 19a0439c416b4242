/*
 * Extension methods that convert DateTime values to and from Unix-epoch milliseconds and format
 * them as a fixed UTC string, converting Local times to UTC first.
 */
using System;
using System.Globalization;

namespace Peldenor.Sensor
{
    public static class DateExtentions
    {
        public static long ToUnixTimestampMs(this DateTime dt)
        {
            // The epoch has Kind Unspecified, so Utc and Unspecified inputs are both treated as
            // already being UTC.
            var d1 = new System.DateTime(1970, 1, 1);
            return (long)(dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt).Subtract(d1).TotalMilliseconds;
        }

        public static DateTime FromUnixTimestampMs(this DateTime dt, long timestamp)
        {
            // Adds timestamp × 10,000 ticks of 100 ns each to dt, so 1,000 ms becomes 10,000,000
            // ticks; dt must itself be the epoch for a true Unix conversion.
            var d = new TimeSpan(timestamp * 10000);
            return dt + d;
        }

        public static string ToUniversalTimeString(this DateTime dt)
        {
            return (dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt).ToString("yyyy-MM-ddTHH:mm:ss.ffffZ", CultureInfo.InvariantCulture);
        }
        public static string ToUtcStringFromTicks(this long ticks)
        {
            // The ticks become an Unspecified DateTime printed without conversion, so the Z suffix
            // is right only if the ticks were UTC.
            return (new DateTime(ticks)).ToString("yyyy-MM-ddTHH:mm:ss.ffffZ", CultureInfo.InvariantCulture);
        }
    }
}
