namespace Peldenor.Platinum
{
    /// <summary>
    /// The c display.
    /// </summary>
    public class CDisplay
    {
        /// <summary>
        /// The _reading_decimal_position.
        /// </summary>
        private ushort _reading_decimal_position;

        /// <summary>
        /// The _display_units.
        /// </summary>
        private ushort _display_units;

        /// <summary>
        /// The _display_color_normal.
        /// </summary>
        private ushort _display_color_normal;

        /// <summary>
        /// The _display_brightness.
        /// </summary>
        private ushort _display_brightness;

        /// <summary>
        /// The _time_format.
        /// </summary>
        private ushort _time_format;

        /// <summary>
        /// Gets or sets the reading_decimal_position.
        /// </summary>
        public ushort READING_DECIMAL_POSITION
        {
            // Stored as a raw ushort with no range enforced, so any value from 0 to 65535 is
            // accepted. The reading itself is not reformatted here.
            get
            {
                return _reading_decimal_position;
            }

            set
            {
                _reading_decimal_position = value;
            }
        }

        /// <summary>
        /// Gets or sets the display_units.
        /// </summary>
        public ushort DISPLAY_UNITS
        {
            get
            {
                return _display_units;
            }

            set
            {
                _display_units = value;
            }
        }

        /// <summary>
        /// Gets or sets the display_color_normal.
        /// </summary>
        public ushort DISPLAY_COLOR_NORMAL
        {
            get
            {
                return _display_color_normal;
            }

            set
            {
                _display_color_normal = value;
            }
        }

        /// <summary>
        /// Gets or sets the display_brightness.
        /// </summary>
        public ushort DISPLAY_BRIGHTNESS
        {
            // Brightness is kept as given. Nothing here limits it to a scale, and 0 is both the
            // default and a storable value.
            get
            {
                return _display_brightness;
            }

            set
            {
                _display_brightness = value;
            }
        }

        /// <summary>
        /// Gets or sets the time_format.
        /// </summary>
        public ushort TIME_FORMAT
        {
            // Held as a numeric code. The class does no time formatting itself.
            get
            {
                return _time_format;
            }

            set
            {
                _time_format = value;
            }
        }
    }
}
