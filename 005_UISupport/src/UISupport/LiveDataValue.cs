/*
 * One timestamped reading. ToString gives "date time AM/PM,value" on a 12-hour clock; ValueString
 * is not part of that output.
 */
using System;

namespace Peldenor.UISupport
{
    public class LiveDataValue
    {
        public float Value { get; set; }
        public DateTime DataTimeStamp { get; set; }
        /// <summary>
        /// This is used for display results
        /// </summary>
        public string ValueString { get; set; }

        public override string ToString()
        {
            return DataTimeStamp.ToString("yyyy/MM/dd hh:mm:ss tt") + "," + Value.ToString();
        }
    }
}
