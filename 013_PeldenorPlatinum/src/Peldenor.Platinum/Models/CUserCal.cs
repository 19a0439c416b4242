namespace Peldenor.Platinum
{
    /// <summary>
    /// The c user cal.
    /// </summary>
    public class CUserCal
    {
        /// <summary>
        /// The _tcal_type.
        /// </summary>
        private ushort _tcal_type;

        /// <summary>
        /// The _set_ice_point.
        /// </summary>
        private ushort _set_ice_point;

        /// <summary>
        /// The _set_tcal_1_point.
        /// </summary>
        private float _set_tcal_1_point;

        /// <summary>
        /// The _set_tcal_2_point_low.
        /// </summary>
        private float _set_tcal_2_point_low;

        /// <summary>
        /// The _set_tcal_2_point_high.
        /// </summary>
        private float _set_tcal_2_point_high;

        /// <summary>
        /// The _tcal_ice_point_offset.
        /// </summary>
        private float _tcal_ice_point_offset;

        /// <summary>
        /// The _tcal_1_point_offset.
        /// </summary>
        private float _tcal_1_point_offset;

        /// <summary>
        /// The _tcal_2_point_offset.
        /// </summary>
        private float _tcal_2_point_offset;

        /// <summary>
        /// The _tcal_2_point_gain.
        /// </summary>
        private float _tcal_2_point_gain;

        /// <summary>
        /// Gets or sets the tcal_type.
        /// </summary>
        public ushort TCAL_TYPE
        {
            // Changing TCAL_TYPE does not reset any offset, gain or calibration point. Every field
            // keeps its last value.
            get
            {
                return _tcal_type;
            }

            set
            {
                _tcal_type = value;
            }
        }

        /// <summary>
        /// Gets or sets the set_ice_point.
        /// </summary>
        public ushort SET_ICE_POINT
        {
            // SET_ICE_POINT is a ushort while the other SET_ members are floats, so it holds only
            // whole numbers from 0 to 65535.
            get
            {
                return _set_ice_point;
            }

            set
            {
                _set_ice_point = value;
            }
        }

        /// <summary>
        /// Gets or sets the set_tcal_1_point.
        /// </summary>
        public float SET_TCAL_1_POINT
        {
            get
            {
                return _set_tcal_1_point;
            }

            set
            {
                _set_tcal_1_point = value;
            }
        }

        /// <summary>
        /// Gets or sets the set_tcal_2_point_low.
        /// </summary>
        public float SET_TCAL_2_POINT_LOW
        {
            // SET_TCAL_2_POINT_LOW and SET_TCAL_2_POINT_HIGH are set independently. Nothing here
            // keeps low below high or rejects equal points.
            get
            {
                return _set_tcal_2_point_low;
            }

            set
            {
                _set_tcal_2_point_low = value;
            }
        }

        /// <summary>
        /// Gets or sets the set_tcal_2_point_high.
        /// </summary>
        public float SET_TCAL_2_POINT_HIGH
        {
            get
            {
                return _set_tcal_2_point_high;
            }

            set
            {
                _set_tcal_2_point_high = value;
            }
        }

        /// <summary>
        /// Gets or sets the tcal_ice_point_offset.
        /// </summary>
        public float TCAL_ICE_POINT_OFFSET
        {
            // The three offsets are separate floats. Setting one offset never adjusts another.
            get
            {
                return _tcal_ice_point_offset;
            }

            set
            {
                _tcal_ice_point_offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the tcal_1_point_offset.
        /// </summary>
        public float TCAL_1_POINT_OFFSET
        {
            get
            {
                return _tcal_1_point_offset;
            }

            set
            {
                _tcal_1_point_offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the tcal_2_point_offset.
        /// </summary>
        public float TCAL_2_POINT_OFFSET
        {
            get
            {
                return _tcal_2_point_offset;
            }

            set
            {
                _tcal_2_point_offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the tcal_2_point_gain.
        /// </summary>
        public float TCAL_2_POINT_GAIN
        {
            // Like every float field, the gain starts at 0.0 rather than 1.0 in a new CUserCal,
            // and it stays 0.0 until set.
            get
            {
                return _tcal_2_point_gain;
            }

            set
            {
                _tcal_2_point_gain = value;
            }
        }
    }
}
