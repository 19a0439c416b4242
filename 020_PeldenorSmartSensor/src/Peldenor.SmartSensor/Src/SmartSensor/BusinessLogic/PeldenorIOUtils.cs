/*
 * Extension helpers for register I/O. ReadToEnd reads a field from consecutive registers in
 * 32-byte pages, stops at the first byte equal to the given escape code and returns the bytes
 * before it. ToParameterIndex formats an index with at least two digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.Configuration.SmartSensor
{
    public static class PeldenorIOUtils
    {
        public static byte[] ReadToEnd(this IReadWrite proxy, int reg, int maxLen, String_Escape_Codes escape_code)
        {
            List<byte> list = new List<byte>();
            int page_size = 32;
            // Rounds up to whole pages: maxLen 70 gives 3 pages, so up to 96 bytes come back when
            // no escape byte is found, and maxLen 0 reads nothing.
            int num_of_pages = (int)Math.Ceiling(maxLen / (float)page_size);

            bool has_found = false;
            for (int x = 0; x < num_of_pages; x++)
            {
                try
                {
                    byte[] tmp = new byte[page_size];
                    // Each page is 32 bytes, or 16 registers, so pages start at reg, reg+16,
                    // reg+32 and so on. A page whose read throws adds nothing, and the loop moves
                    // on to the next page.
                    proxy.Read(reg + x * (page_size / 2), out tmp, page_size);
                    // A null buffer ends reading, and the bytes gathered so far are returned.
                    if (tmp == null)
                    {
                        break;
                    }
                    for (int y = 0; y < page_size; y++)
                    {
                        if (tmp[y] == (byte)escape_code)
                        {
                            byte[] final = new byte[y];
                            Array.Copy(tmp, final, y);
                            list.AddRange(final);
                            has_found = true;
                            break;
                        }
                    }
                    if (has_found)
                    {
                        break;
                    }
                    list.AddRange(tmp);
                }
                catch { }
            }
            return list.ToArray();
        }

        public static string ToParameterIndex(this int index)
        {
            // 7 gives "07"; 12 gives "12".
            return index >= 10 ? index.ToString() : index.ToString().PadLeft(2, '0');
        }
    }
}
