namespace Peldenor.Platinum
{
    /// <summary>
    /// The c input.
    /// </summary>
    public class CInput
    {
        /// <summary>
        /// The _current_input_value.
        /// </summary>
        private float _current_input_value;

        /// <summary>
        /// The _input_sensor.
        /// </summary>
        private ushort _input_sensor;

        /// <summary>
        /// The _tc_type.
        /// </summary>
        private ushort _tc_type;

        /// <summary>
        /// The _rtd_wire.
        /// </summary>
        private ushort _rtd_wire;

        /// <summary>
        /// The _rtd_acrv_ohm_type.
        /// </summary>
        private ushort _rtd_acrv_ohm_type;

        /// <summary>
        /// The _thermistor_value.
        /// </summary>
        private ushort _thermistor_value;

        /// <summary>
        /// The _process_range.
        /// </summary>
        private ushort _process_range;

        /// <summary>
        /// The _reading_filter_constant.
        /// </summary>
        private ushort _reading_filter_constant;

        /// <summary>
        /// Gets or sets the current_input_value.
        /// </summary>
        public float CURRENT_INPUT_VALUE
        {
            // CInputValues keeps its own CURRENT_INPUT_VALUE field, and the two are never kept in
            // step by either class. A float here also accepts NaN or infinity unchanged.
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
        /// Gets or sets the input_sensor.
        /// </summary>
        public ushort INPUT_SENSOR
        {
            // Changing INPUT_SENSOR does not clear TC_TYPE, RTD_WIRE, RTD_ACRV_OHM_TYPE,
            // THERMISTOR_VALUE or PROCESS_RANGE. Each keeps its last value whatever sensor is
            // selected.
            get
            {
                return _input_sensor;
            }

            set
            {
                _input_sensor = value;
            }
        }

        /// <summary>
        /// Gets or sets the tc_type.
        /// </summary>
        public ushort TC_TYPE
        {
            get
            {
                return _tc_type;
            }

            set
            {
                _tc_type = value;
            }
        }

        /// <summary>
        /// Gets or sets the rtd_wire.
        /// </summary>
        public ushort RTD_WIRE
        {
            get
            {
                return _rtd_wire;
            }

            set
            {
                _rtd_wire = value;
            }
        }

        /// <summary>
        /// Gets or sets the rtd_acrv_ohm_type.
        /// </summary>
        public ushort RTD_ACRV_OHM_TYPE
        {
            // Stored as one ushort code. The class does not split it into separate parts.
            get
            {
                return _rtd_acrv_ohm_type;
            }

            set
            {
                _rtd_acrv_ohm_type = value;
            }
        }

        /// <summary>
        /// Gets or sets the thermistor_value.
        /// </summary>
        public ushort THERMISTOR_VALUE
        {
            get
            {
                return _thermistor_value;
            }

            set
            {
                _thermistor_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the process_range.
        /// </summary>
        public ushort PROCESS_RANGE
        {
            get
            {
                return _process_range;
            }

            set
            {
                _process_range = value;
            }
        }

        /// <summary>
        /// Gets or sets the reading_filter_constant.
        /// </summary>
        public ushort READING_FILTER_CONSTANT
        {
            // Kept as a ushort, so fractional filter constants cannot be held. Values from 0 to
            // 65535 pass without a check.
            get
            {
                return _reading_filter_constant;
            }

            set
            {
                _reading_filter_constant = value;
            }
        }
    }
}
