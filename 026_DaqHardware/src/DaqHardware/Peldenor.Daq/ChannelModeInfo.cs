/*
 * Maps each channel mode to its one-letter code (D, H or L) through a dictionary built once when
 * the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Peldenor.Daq
{
    static class ChannelModeInfo
    {
        static readonly Dictionary<ChannelMode, string> _codeLookup = InitializeCodeLookup();

        private static Dictionary<ChannelMode, string> InitializeCodeLookup()
        {
            return new Dictionary<ChannelMode,string>()
            {
                { ChannelMode.Differential, "D" },
                { ChannelMode.SingleEndedHigh, "H" },
                { ChannelMode.SingleEndedLow, "L" }
            };
        }

        /// <summary>
        /// A mode missing from the table, such as a newly added enum value, throws
        /// NotImplementedException rather than returning null.
        /// </summary>
        internal static string LookupCode(ChannelMode channelMode)
        {
            if (_codeLookup.ContainsKey(channelMode))
            {
                return _codeLookup[channelMode];
            }
            else
            {
                throw new NotImplementedException(string.Format(CultureInfo.CurrentCulture, "Behavior for channel mode {0} is not implemented.", channelMode.ToString()));
            }
        }
    }
}
