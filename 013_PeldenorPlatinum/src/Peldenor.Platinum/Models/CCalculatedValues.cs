namespace Peldenor.Platinum
{
    /// <summary>
    /// The c calculated values.
    /// </summary>
    public class CCalculatedValues
    {
        /// <summary>
        /// The _control_setpoint.
        /// </summary>
        private float _control_setpoint;

        /// <summary>
        /// The _peak_value.
        /// </summary>
        private float _peak_value;

        /// <summary>
        /// The _valley_value.
        /// </summary>
        private float _valley_value;

        /// <summary>
        /// The _pid_output.
        /// </summary>
        private float _pid_output;

        /// <summary>
        /// The _current_input_valid.
        /// </summary>
        private ushort _current_input_valid;

        /// <summary>
        /// The _alarm_state.
        /// </summary>
        private uint _alarm_state;

        /// <summary>
        /// The _ramp_soak_state.
        /// </summary>
        private ushort _ramp_soak_state;

        /// <summary>
        /// Gets or sets the control_setpoint.
        /// </summary>
        public float CONTROL_SETPOINT
        {
            // Setters store the value as given and raise no change notification, so a bound view
            // sees new values only when it reads the object again. CRampSoak keeps its own
            // CONTROL_SETPOINT field; writing one never changes the other.
            get
            {
                return _control_setpoint;
            }

            set
            {
                _control_setpoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the peak_value.
        /// </summary>
        public float PEAK_VALUE
        {
            get
            {
                return _peak_value;
            }

            set
            {
                _peak_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the valley_value.
        /// </summary>
        public float VALLEY_VALUE
        {
            get
            {
                return _valley_value;
            }

            set
            {
                _valley_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_output.
        /// </summary>
        public float PID_OUTPUT
        {
            get
            {
                return _pid_output;
            }

            set
            {
                _pid_output = value;
            }
        }

        /// <summary>
        /// Gets or sets the current_input_valid.
        /// </summary>
        public ushort CURRENT_INPUT_VALID
        {
            // Held as a ushort rather than a bool, so any value from 0 to 65535 is stored
            // unchanged.
            get
            {
                return _current_input_valid;
            }

            set
            {
                _current_input_valid = value;
            }
        }

        /// <summary>
        /// Gets or sets the alarm_state.
        /// </summary>
        public uint ALARM_STATE
        {
            // ALARM_STATE is a uint and keeps a full 32-bit value. The state fields beside it are
            // ushort and hold only 0 to 65535.
            get
            {
                return _alarm_state;
            }

            set
            {
                _alarm_state = value;
            }
        }

        /// <summary>
        /// Gets or sets the ramp_soak_state.
        /// </summary>
        public ushort RAMP_SOAK_STATE
        {
            // Separate from CRampSoak.RAMP_SOAK_STATE. The two fields are never synchronised by
            // this class.
            get
            {
                return _ramp_soak_state;
            }

            set
            {
                _ramp_soak_state = value;
            }
        }
    }
}
