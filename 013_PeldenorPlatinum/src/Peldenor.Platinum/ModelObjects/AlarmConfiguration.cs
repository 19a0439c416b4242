namespace Peldenor.Platinum
{
    using System;

    /// <summary>
    /// The alarm configuration.
    /// </summary>
    public class AlarmConfiguration
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public int Color { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether high high mode.
        /// </summary>
        public bool HighHighMode { get; set; }

        /// <summary>
        /// Gets or sets the latch type.
        /// </summary>
        public int LatchType { get; set; }

        /// <summary>
        /// Gets or sets the contact closure type.
        /// </summary>
        public int ContactClosureType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether power on.
        /// </summary>
        public bool PowerOn { get; set; }

        /// <summary>
        /// Gets or sets the absolute low.
        /// </summary>
        public float AbsoluteLow { get; set; }

        /// <summary>
        /// Gets or sets the absolute high.
        /// </summary>
        public float AbsoluteHigh { get; set; }

        /// <summary>
        /// Gets or sets the deviation alarm high.
        /// </summary>
        public float DeviationAlarmHigh { get; set; }

        /// <summary>
        /// Gets or sets the deviation alarm low.
        /// </summary>
        public float DeviationAlarmLow { get; set; }

        /// <summary>
        /// Gets or sets the high high offset.
        /// </summary>
        public float HighHighOffset { get; set; }

        /// <summary>
        /// Gets or sets the delay on.
        /// </summary>
        public float DelayOn { get; set; }

        /// <summary>
        /// Gets or sets the delay off.
        /// </summary>
        public float DelayOff { get; set; }
    }
}
