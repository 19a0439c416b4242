/*
 * Holds display options, decimal digits and reading interval, with attributes a property grid uses
 * to label, describe or hide them.
 */
using System;
using System.ComponentModel;

namespace Peldenor.UISupport
{
    [Serializable]
    [DisplayName("Display Settings")]
    public class DisplaySettings
    {
        [Browsable(false)]
        [Description("This parameters sets how many digits after floating point")]
        public int Digits { get; set; }
        [Description("This parameters sets how often to take a reading in milliseconds")]
        [DisplayName("Refresh Rate")]
        public int RefreshRate { get; set; }

        public DisplaySettings()
        {
            // Defaults are two decimal places and a 2000 ms (two-second) reading interval.
            this.Digits = 2;
            this.RefreshRate = 2000;
        }
    }
}
