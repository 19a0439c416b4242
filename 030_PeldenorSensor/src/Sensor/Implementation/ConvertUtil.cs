/*
 * Converts between sensor wire data and .NET values: little- and big-endian byte packing for I2C
 * transfers, bit-level reinterpretation between integer and float types, and text forms for
 * durations, four-part versions and four-character unit codes. Every method is static and keeps no
 * state, so calls can be made in any order. Several pairs undo each other for well-formed input,
 * such as ConvertI2CToLong with ConvertLongToI2C, StringToVersion with VersionToString and
 * StringToUnits with UnitsToString. StringToTime and StringToVersion throw a plain Exception
 * carrying the input text when it cannot be parsed.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Peldenor.Sensor
{
    public static class ConvertUtil
    {
        public static T ConvertType<T>(this Object data)
        {
            // Convert.ChangeType uses the current culture and needs data to be IConvertible or
            // already a T; a boxed long 5 becomes int 5, and a value outside T's range throws
            // OverflowException.
            return (T)Convert.ChangeType(data, typeof(T));
        }

        /// <summary>
        /// Reinterprets the 32 bits as an IEEE float without numeric conversion, so 0x3F800000
        /// gives 1.0f; FloatToUInt32 does the reverse, and both use platform byte order on each
        /// side so the bits carry over unchanged.
        /// </summary>
        public static float UInt32ToFloat(uint Long_Value)
        {
            byte[] bytes = BitConverter.GetBytes(Long_Value);
            return BitConverter.ToSingle(bytes, 0);
        }
        public static uint FloatToUInt32(float Float_Value)
        {
            byte[] bytes = BitConverter.GetBytes(Float_Value);
            return BitConverter.ToUInt32(bytes, 0);
        }

        // Convert I2C response data to an unsigned long
        public static uint ConvertI2CToLong(ref byte[] RqstData, int Offset)
        {
            // Assembles four bytes little-endian with RqstData[Offset] least significant, so
            // {0x78,0x56,0x34,0x12} gives 0x12345678; Offset+3 must lie inside the array, and a
            // top byte of 0x80 or more makes the int intermediate negative but the uint cast keeps
            // the bits.
            return (uint)((((((RqstData[Offset + 3] << 8) | (RqstData[Offset + 2])) << 8) | (RqstData[Offset + 1]))) << 8 | RqstData[Offset]);
        }

        // Convert I2C response data to an unsigned int
        public static ushort ConvertI2CToInt(ref byte[] RqstData, int Offset)
        {
            // Two bytes little-endian from RqstData[Offset] and [Offset+1], so {0x34,0x12} gives
            // 0x1234.
            return (ushort)((RqstData[Offset + 1] << 8) | RqstData[Offset]);
        }

        // Convert long variable to byte array (for I2C)
        public static byte[] ConvertLongToI2C(uint val)
        {
            byte[] bytes = new byte[4];

            for (int i = 0; i < 4; ++i)
            {
                // Shifts by 0, 8, 16 and 24 so bytes[0] holds the least significant byte, the
                // layout ConvertI2CToLong reads back; 0x12345678 gives {0x78,0x56,0x34,0x12}.
                bytes[i] = (byte)((val >> i * 8) & 0xff);
            }

            return bytes;
        }

        public static byte[] Convert_Big_Endian_LongToI2C(uint val)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; ++i)
            {
                // Shifts by 24 down to 0 so the most significant byte comes first; 0x12345678
                // gives {0x12,0x34,0x56,0x78}.
                bytes[i] = (byte)((val >> (3-i) * 8) & 0xff);
            }
            return bytes;
        }

        public static byte[] ConvertIntToI2C(ushort val)
        {
            byte[] bytes = new byte[2];
            for (int i = 0; i < 2; ++i)
            {
                // Little-endian like ConvertLongToI2C, so 0x1234 gives {0x34,0x12}.
                bytes[i] = (byte)((val >> i * 8) & 0xff);
            }
            return bytes;
        }

        /// <summary>
        /// Byte overload that returns a one-element array holding val.
        /// </summary>
        public static byte[] ConvertIntToI2C(byte val)
        {
            return new byte[] { val };
        }

        //
        // Unsigned Long With time value (seconds) to string formatting
        //
        // Parameters:
        //  TimeValue:  Time value
        public static string TimeToString(uint TimeValue)
        {
            string time_str = null;
            uint seconds = 0;
            uint minutes = 0;
            uint hours = 0;
            uint days = 0;

            time_str = "";
            // Peels off seconds, minutes and hours by repeated mod and div; whatever remains after
            // hours is whole days with no upper cap, so 90061 gives 1 s, 1 min, 1 h and 1 day.
            seconds = TimeValue % 60;
            TimeValue = TimeValue / 60;
            minutes = TimeValue % 60;
            TimeValue = TimeValue / 60;
            hours = TimeValue % 24;
            days = TimeValue / 24;
            // Days appear only when nonzero: 3725 gives "01:02:05" and 90061 gives
            // "0001-01:01:01"; D4 pads days to four digits but longer counts print in full.
            if (days == 0)
            {
                // Time < 24Hrs
                time_str = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }
            else
            {
                // Time >= 24Hrs
                time_str = days.ToString("D4") + "-" + hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }

            return time_str;
        }

        //
        // Convert time string to time in seconds
        // maximum of 18 Hrs
        //
        // Time format: sss.[H]{0-24}:[H]{0-60}:[H]{0-60}
        // s = seconds, H = Hours, M = Minutes
        //
        // Parameter:
        //   shortTime : boolean to enable checking on 18 Hr limit
        //
        public static uint StringToTime(String timeString, bool shortTime)
        {
            string[] tokens;
            int numtokens;
            uint seconds = 0;
            uint minutes = 0;
            uint hours = 0;
            uint days = 0;
            ulong result;

            // Comma, space, colon, dot and dash all separate fields, so "1:30:15" and "1.30.15"
            // parse alike; consecutive separators yield empty tokens, which raise the count and
            // then fail to parse.
            tokens = timeString.Split(new char[] { ',', ' ', ':', '.', '-' });

            numtokens = tokens.Length;

            try
            {
                // The field count picks the layout and the last token is always seconds: one token
                // is seconds, two are minutes and seconds, three add hours, four add days in
                // front; any field may exceed its range and the excess carries upward, so "90"
                // gives 1 min 30 s.
                switch (numtokens)
                {
                    case 1:
                        seconds = (UInt32.Parse(tokens[0],System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        minutes = ((UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 60;
                        hours = ((UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (60 * 60)) % 24;
                        days = (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24*60 * 60);
                        break;
                    case 2:
                        seconds = (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        minutes = ((UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 60;
                        hours = ((UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (60 * 60)) % 24;
                        days = (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24*60 * 60);
                        // Minutes are split so excess moves into hours and days; "75:2" gives 15
                        // min, 1 h and 2 s, a total of 4502 s.
                        minutes += (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        hours += ((UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 24;
                        days += (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24*60);
                        break;
                    case 3:
                        seconds = (UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        minutes = ((UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 60;
                        hours = ((UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (60 * 60)) % 24;
                        days = (UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24*60 * 60);

                        minutes += (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        hours += ((UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 24;
                        days += (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24*60);

                        // Hours beyond 24 become whole days, with the remainder added to hours.
                        hours += (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 24;
                        days += (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 24;
                        break;
                    case 4:
                        seconds = (UInt32.Parse(tokens[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        minutes = ((UInt32.Parse(tokens[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 60;
                        hours = ((UInt32.Parse(tokens[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (60 * 60)) % 24;
                        days = (UInt32.Parse(tokens[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24 * 60 * 60);

                        minutes += (UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 60;
                        hours += ((UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 60) % 24;
                        days += (UInt32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / (24 * 60);

                        hours += (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) % 24;
                        days += (UInt32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture)) / 24;

                        // In the four-field form the first token is added directly as days.
                        days += (UInt32.Parse(tokens[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture));
                        break;
                    default:
                        throw new Exception("Invalid time format (DY:HH:MM:SS) - " + timeString);
                }

            }
            catch (Exception)
            {
                // Any parse failure, whether empty, non-numeric or beyond uint range, plus the
                // default case's own throw, lands here and is rethrown with the same message, so
                // callers get one exception text for every format problem.
                throw new Exception("Invalid time format (DY:HH:MM:SS) - " + timeString);
            }

            // Fields are recombined into total seconds; "1:30:15" gives 3600 + 1800 + 15 = 5415.
            result = (days * 24 * 60 * 60) + (hours*60*60) + (minutes*60)+seconds;
            // The limit works out to 65535 seconds and is enforced only when shortTime is true;
            // otherwise any total is returned.
            if ((result > ((18 * 60 * 60) + (12 * 60) + 15)) & shortTime)
            {
                throw new Exception("Time Exceeds 18:12:15 - " + timeString);
            }
            else
            {
                return ((uint)result);
            }

        }

        // Convert string to T/H/V/F form
        public static uint StringToVersion(ref string VersionString)
        {
            string[] tokens;
            int work_int = 0;
            int result = 0;
            bool in_error = true;

            //
            // Sample Version: Firmware[0-255].Hardware[0-255].Version[0-255].Flag[0-255]
            //
            try
            {
                // Exactly four dot-separated fields are needed; any other count leaves in_error
                // true and ends in the exception below.
                tokens = VersionString.Split(new char[] { '.' });
                if (tokens.Length == 4)
                {
                    work_int = Int32.Parse(tokens[0],System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture); // Firmware
                    if (work_int > 255)
                    {
                        return 0;
                    }

                    result = work_int << 24;
                    work_int = Int32.Parse(tokens[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture); // Hardware
                    if (work_int > 255)
                    {
                        return 0;
                    }
                    result = result | (work_int << 16);

                    work_int = Int32.Parse(tokens[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture); // Version/Temproture
                    if (work_int > 255)
                    {
                        return 0;
                    }
                    result = result | (work_int << 8);

                    work_int = Int32.Parse(tokens[3], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture); // Flags
                    if (work_int > 255)
                    {
                        return 0;
                    }

                    result = result | work_int;

                    in_error = false;
                }

            }
            catch (Exception)
            {
                in_error = true;
            }

            // Reached with in_error set when the field count is wrong or any Parse throws.
            if (in_error)
            {
                throw new Exception("Invalid Version format (xx.xx.xx.xx) - " + VersionString);
            }
            else
            {
                return ((uint)result);
            }

        }

        // Convert T/H/V/F form to string
        public static string VersionToString(ref uint VersionValue)
        {
            return (((VersionValue >> 24) & 0xff).ToString() + "." +
                ((VersionValue >> 16) & 0xff).ToString() + "." +
                ((VersionValue >> 8) & 0xff).ToString() + "." +
                (VersionValue & 0xff).ToString());
        }

        // 
        // Converts a 4 character encoded measurement unit field to equivalent string ie combining bytes of unsigned long to ascii
        //
        // Parameter:
        //  Value  :  encoded unit information
        // Return:
        //  measurement unit string
        public static string UnitsToString(uint Value)
        {
            int j = 0;
            int k = 24;
            ulong work_long;
            string temp_string = "";

            j = 0;
            while (j <= 3)
            {

                // Reads bytes from the most significant down (shift 24, 16, 8, 0) and stops at the
                // first zero byte, so bytes 'k','g',0,0 give "kg" and a zero top byte gives "".
                work_long = (Value >> k) & 0xff;
                if (work_long == 0)
                {
                    break;
                }
                else
                {
                    temp_string = temp_string + Convert.ToChar(work_long);
                    k = k - 8;
                }
                j = j + 1;
            }

            return temp_string;
        }

        //
        // Converts a string containing a measurement unit
        // to a encoded unsigned long for sensor communication
        //
        // parameter:
        //  str    :  string containing measurement unit
        // return:
        //  encoded measurement unit
        public static uint StringToUnits(ref string Str)
        {
            int num_bytes = 0;
            uint temp_long = 0;

            foreach (char ch in Str)
            {
                // Each character is shifted in at the low end, and only the first four characters
                // are used.
                temp_long = (temp_long << 8) | (Convert.ToUInt32(ch));
                num_bytes++;
                if (num_bytes == 4)
                    break;
            }

            // Shorter strings are left-aligned by shifting in zero bytes, so "kg" ends as
            // 'k','g',0,0, the layout UnitsToString reads; an empty string gives 0.
            while (num_bytes < 4)
            {
                temp_long = temp_long << 8;
                num_bytes++;
            }

            return temp_long;

        }

        // Convert Int32 to UInt32
        public static uint Int32ToUInt32(Int32 val)
        {
            // Reinterprets the bit pattern instead of converting the value: -1 becomes 0xFFFFFFFF,
            // and UInt32ToInt32 maps it back.
            return BitConverter.ToUInt32(BitConverter.GetBytes(val),0);
        }

        // Convert UInt32 to Int32
        public static Int32 UInt32ToInt32(UInt32 val)
        {
            return BitConverter.ToInt32(BitConverter.GetBytes(val), 0);
        }

        // Convert Int32 to Byte
        public static byte Int32ToByte(int val)
        {
            // ToChar reads the first two bytes of the platform-order array and the byte cast keeps
            // the lower eight bits, so on a little-endian machine this is the low byte of val,
            // 0x1234 giving 0x34; UInt32ToByte works the same way.
            return (byte)BitConverter.ToChar(BitConverter.GetBytes(val),0);
        }

        // Convert UInt32 to Byte
        public static byte UInt32ToByte(uint val)
        {
            return (byte)BitConverter.ToChar(BitConverter.GetBytes(val),0);
        }

        // Convert UInt32 to UInt16
        public static UInt16 UInt32ToUInt16(uint val)
        {
            // Reads the first two bytes, which on a little-endian machine are the low 16 bits, so
            // 0x12345678 gives 0x5678; Int32ToUInt16 likewise turns -1 into 0xFFFF.
            return BitConverter.ToUInt16(BitConverter.GetBytes(val), 0);
        }

        // Convert Int32 to UInt16
        public static UInt16 Int32ToUInt16(Int32 val)
        {
            return BitConverter.ToUInt16(BitConverter.GetBytes(val), 0);
        }

        //
        // Simple byte swap
        //
        public static UInt16 UInt16BytesSwap(UInt16 value)
        {
            // Reversing the bytes swaps endianness whatever the platform order: 0x1234 gives
            // 0x3412, and the 32-bit versions turn 0x12345678 into 0x78563412.
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToUInt16(data, 0);
        }

        public static UInt32 UInt32BytesSwap(UInt32 value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToUInt32(data, 0);
        }

        public static Int32 Int32BytesSwap(Int32 value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToInt32(data, 0);
        }

        public static String StringReverse(String str)
        {
            // Reverses character by character, so "abc" gives "cba".
            char[] cs = str.ToCharArray();
            Array.Reverse(cs);
            return new string(cs);
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                // Two lowercase hex digits per byte with no separator, so {0x0A,0xFF} gives
                // "0aff"; the builder's capacity is preset to that exact length.
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }
    }
}
