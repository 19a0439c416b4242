/*
 * Converts between a uint count of seconds since 2000-01-01 00:00:00 and a DateTime string, so the
 * same epoch must be used in both directions; the string forms follow the current culture.
 */
using System;

namespace Peldenor.Sensor.SmartSensor
{
    public class SSUtil
    {
        public static string ConvertValueToDateTime(uint value)
        {
            DateTime t1 = new DateTime(2000, 1, 1, 0, 0, 0);
            // The uint is widened to long when multiplied by TicksPerSecond, so no overflow: 86400
            // gives 2000-01-02 00:00:00.
            DateTime time = new DateTime((value * TimeSpan.TicksPerSecond) + t1.Ticks);
            return time.ToString();
        }

        public static string ConvertUTCValueToLocalDateTime(uint value)
        {
            DateTime t1 = new DateTime(2000, 1, 1, 0, 0, 0);
            DateTime time = new DateTime((value * TimeSpan.TicksPerSecond) + t1.Ticks);
            // The constructed DateTime has Unspecified kind, which ToLocalTime treats as UTC.
            time = time.ToLocalTime();
            return time.ToString();
        }
        public static uint ConvertDateTimeToValue(string time)
        {
            DateTime tOut;
            bool bRet = DateTime.TryParse(time, out tOut);
            if(!bRet)
            {
                // Zero also encodes 2000-01-01 00:00:00, so parse failure and the epoch look
                // identical.
                return 0;
            }
            
            DateTime t1 = new DateTime(2000, 1, 1, 0, 0, 0);
            return (uint)((tOut.Ticks - t1.Ticks)/TimeSpan.TicksPerSecond);
        }
    }
}
