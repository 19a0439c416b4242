namespace Peldenor.Platinum
{
    /// <summary>
    /// The c ramp soak.
    /// </summary>
    public class CRampSoak
    {
        /// <summary>
        /// The _ramp_soak_mode.
        /// </summary>
        private ushort _ramp_soak_mode;

        /// <summary>
        /// The _ramp_soak_profile_select.
        /// </summary>
        private ushort _ramp_soak_profile_select;

        /// <summary>
        /// The _current_profile.
        /// </summary>
        private ushort _current_profile;

        /// <summary>
        /// The _current_segment.
        /// </summary>
        private ushort _current_segment;

        /// <summary>
        /// The _segments_per_profile.
        /// </summary>
        private ushort _segments_per_profile;

        /// <summary>
        /// The _soak_action.
        /// </summary>
        private ushort _soak_action;

        /// <summary>
        /// The _soak_link.
        /// </summary>
        private ushort _soak_link;

        /// <summary>
        /// The _tracking_type.
        /// </summary>
        private ushort _tracking_type;

        /// <summary>
        /// The _ramp_event.
        /// </summary>
        private ushort _ramp_event;

        /// <summary>
        /// The _soak_event.
        /// </summary>
        private ushort _soak_event;

        /// <summary>
        /// The _soak_process_value.
        /// </summary>
        private float _soak_process_value;

        /// <summary>
        /// The _ramp_time.
        /// </summary>
        private uint _ramp_time;

        /// <summary>
        /// The _soak_time.
        /// </summary>
        private uint _soak_time;

        /// <summary>
        /// The _control_setpoint.
        /// </summary>
        private float _control_setpoint;

        /// <summary>
        /// The _ramp_soak_remaining_time.
        /// </summary>
        private uint _ramp_soak_remaining_time;

        /// <summary>
        /// The _ramp_soak_state.
        /// </summary>
        private ushort _ramp_soak_state;

        /// <summary>
        /// Gets or sets the ramp_soak_mode.
        /// </summary>
        public ushort RAMP_SOAK_MODE
        {
            // All members are plain fields with no checks and no change notification.
            // RAMP_SOAK_STATE and CONTROL_SETPOINT also exist in CCalculatedValues as separate
            // fields that this class never updates.
            get
            {
                return _ramp_soak_mode;
            }

            set
            {
                _ramp_soak_mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the ramp_soak_profile_select.
        /// </summary>
        public ushort RAMP_SOAK_PROFILE_SELECT
        {
            get
            {
                return _ramp_soak_profile_select;
            }

            set
            {
                _ramp_soak_profile_select = value;
            }
        }

        /// <summary>
        /// Gets or sets the current_profile.
        /// </summary>
        public ushort CURRENT_PROFILE
        {
            // CURRENT_PROFILE and RAMP_SOAK_PROFILE_SELECT are independent fields. Selecting a
            // profile does not change the current one here.
            get
            {
                return _current_profile;
            }

            set
            {
                _current_profile = value;
            }
        }

        /// <summary>
        /// Gets or sets the current_segment.
        /// </summary>
        public ushort CURRENT_SEGMENT
        {
            // Nothing keeps CURRENT_SEGMENT below SEGMENTS_PER_PROFILE. Any value from 0 to 65535
            // is accepted, including one beyond the segment count.
            get
            {
                return _current_segment;
            }

            set
            {
                _current_segment = value;
            }
        }

        /// <summary>
        /// Gets or sets the segments_per_profile.
        /// </summary>
        public ushort SEGMENTS_PER_PROFILE
        {
            // A SEGMENTS_PER_PROFILE of 0 is stored like any other value. No division or loop in
            // this class depends on it.
            get
            {
                return _segments_per_profile;
            }

            set
            {
                _segments_per_profile = value;
            }
        }

        /// <summary>
        /// Gets or sets the soak_action.
        /// </summary>
        public ushort SOAK_ACTION
        {
            get
            {
                return _soak_action;
            }

            set
            {
                _soak_action = value;
            }
        }

        /// <summary>
        /// Gets or sets the soak_link.
        /// </summary>
        public ushort SOAK_LINK
        {
            get
            {
                return _soak_link;
            }

            set
            {
                _soak_link = value;
            }
        }

        /// <summary>
        /// Gets or sets the tracking_type.
        /// </summary>
        public ushort TRACKING_TYPE
        {
            get
            {
                return _tracking_type;
            }

            set
            {
                _tracking_type = value;
            }
        }

        /// <summary>
        /// Gets or sets the ramp_event.
        /// </summary>
        public ushort RAMP_EVENT
        {
            // RAMP_EVENT and SOAK_EVENT are separate ushort codes. Setting one does not affect the
            // other or SOAK_ACTION.
            get
            {
                return _ramp_event;
            }

            set
            {
                _ramp_event = value;
            }
        }

        /// <summary>
        /// Gets or sets the soak_event.
        /// </summary>
        public ushort SOAK_EVENT
        {
            get
            {
                return _soak_event;
            }

            set
            {
                _soak_event = value;
            }
        }

        /// <summary>
        /// Gets or sets the soak_process_value.
        /// </summary>
        public float SOAK_PROCESS_VALUE
        {
            // Stored unchanged; NaN and negative values are accepted.
            get
            {
                return _soak_process_value;
            }

            set
            {
                _soak_process_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the ramp_time.
        /// </summary>
        public uint RAMP_TIME
        {
            // RAMP_TIME, SOAK_TIME and RAMP_SOAK_REMAINING_TIME are uint, so each holds up to
            // 4294967295. No unit is applied in this class.
            get
            {
                return _ramp_time;
            }

            set
            {
                _ramp_time = value;
            }
        }

        /// <summary>
        /// Gets or sets the soak_time.
        /// </summary>
        public uint SOAK_TIME
        {
            get
            {
                return _soak_time;
            }

            set
            {
                _soak_time = value;
            }
        }

        /// <summary>
        /// Gets or sets the control_setpoint.
        /// </summary>
        public float CONTROL_SETPOINT
        {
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
        /// Gets or sets the ramp_soak_remaining_time.
        /// </summary>
        public uint RAMP_SOAK_REMAINING_TIME
        {
            // Not derived from RAMP_TIME or SOAK_TIME here. Nothing keeps the remaining time at or
            // below their sum.
            get
            {
                return _ramp_soak_remaining_time;
            }

            set
            {
                _ramp_soak_remaining_time = value;
            }
        }

        /// <summary>
        /// Gets or sets the ramp_soak_state.
        /// </summary>
        public ushort RAMP_SOAK_STATE
        {
            // Separate from CCalculatedValues.RAMP_SOAK_STATE. Writing one leaves the other
            // unchanged.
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
