/*
 * Formats one sample as a CSV row of time and a two-decimal value, e.g. 14:05:09 and 3.14159 give
 * "14:05:09,3.14"; Unit is left out.
 */
using System;

namespace Peldenor.UISupport
{
    public class DataExport : ObjectBase
    {
        public DateTime DateTime { get; set; }
        public float Value { get; set; }
        public string Unit { get; set; }

        public override string ToString()
        {
            return DateTime.ToString("HH:mm:ss") + "," + Value.ToString("F2");
        }
    }
}
