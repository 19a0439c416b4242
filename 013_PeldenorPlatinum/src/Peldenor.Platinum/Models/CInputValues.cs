namespace Peldenor.Platinum
{
    /// <summary>
    /// The c input values.
    /// </summary>
    public class CInputValues
    {
        /// <summary>
        /// The _current_input_value.
        /// </summary>
        private float _current_input_value;

        /// <summary>
        /// The _remote_sensor_value.
        /// </summary>
        private float _remote_sensor_value;

        /// <summary>
        /// The _remote_setpoint_value.
        /// </summary>
        private float _remote_setpoint_value;

        /// <summary>
        /// The _input_digital.
        /// </summary>
        private ushort _input_digital;

        /// <summary>
        /// Gets or sets the current_input_value.
        /// </summary>
        public float CURRENT_INPUT_VALUE
        {
            // Separate from CInput.CURRENT_INPUT_VALUE; updating one leaves the other unchanged.
            // NaN and infinity are stored as given.
            get
            {
                return _current_input_value;
            }

            set
            {
                _current_input_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the remote_sensor_value.
        /// </summary>
        public float REMOTE_SENSOR_VALUE
        {
            get
            {
                return _remote_sensor_value;
            }

            set
            {
                _remote_sensor_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the remote_setpoint_value.
        /// </summary>
        public float REMOTE_SETPOINT_VALUE
        {
            // The remote sensor and remote setpoint values are independent floats with no bounds
            // applied here.
            get
            {
                return _remote_setpoint_value;
            }

            set
            {
                _remote_setpoint_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the input_digital.
        /// </summary>
        public ushort INPUT_DIGITAL
        {
            // A ushort, so a digital input state is kept as a number from 0 to 65535 rather than a
            // bool.
            get
            {
                return _input_digital;
            }

            set
            {
                _input_digital = value;
            }
        }
    }
}
