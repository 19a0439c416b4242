namespace Peldenor.Platinum
{
    /// <summary>
    /// The c output values.
    /// </summary>
    public class COutputValues
    {
        /// <summary>
        /// The _output_1_state.
        /// </summary>
        private ushort _output_1_state;

        /// <summary>
        /// The _output_2_state.
        /// </summary>
        private ushort _output_2_state;

        /// <summary>
        /// The _output_3_state.
        /// </summary>
        private ushort _output_3_state;

        /// <summary>
        /// The _output_4_state.
        /// </summary>
        private ushort _output_4_state;

        /// <summary>
        /// The _display_alarm_control.
        /// </summary>
        private ushort _display_alarm_control;

        /// <summary>
        /// Gets or sets the output_1_state.
        /// </summary>
        public ushort OUTPUT_1_STATE
        {
            // Each of the four outputs has its own field with no shared array. Adding an output
            // means adding a field and a property, and there is no loop to extend.
            get
            {
                return _output_1_state;
            }

            set
            {
                _output_1_state = value;
            }
        }

        /// <summary>
        /// Gets or sets the output_2_state.
        /// </summary>
        public ushort OUTPUT_2_STATE
        {
            get
            {
                return _output_2_state;
            }

            set
            {
                _output_2_state = value;
            }
        }

        /// <summary>
        /// Gets or sets the output_3_state.
        /// </summary>
        public ushort OUTPUT_3_STATE
        {
            get
            {
                return _output_3_state;
            }

            set
            {
                _output_3_state = value;
            }
        }

        /// <summary>
        /// Gets or sets the output_4_state.
        /// </summary>
        public ushort OUTPUT_4_STATE
        {
            get
            {
                return _output_4_state;
            }

            set
            {
                _output_4_state = value;
            }
        }

        /// <summary>
        /// Gets or sets the display_alarm_control.
        /// </summary>
        public ushort DISPLAY_ALARM_CONTROL
        {
            // Independent of the four output states. Setting it changes none of them.
            get
            {
                return _display_alarm_control;
            }

            set
            {
                _display_alarm_control = value;
            }
        }
    }
}
