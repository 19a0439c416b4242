namespace Peldenor.Platinum
{
    /// <summary>
    /// The c p id.
    /// </summary>
    public class CPID
    {
        /// <summary>
        /// The _pid_adaptive_control_enable.
        /// </summary>
        private ushort _pid_adaptive_control_enable;

        /// <summary>
        /// The _pid_action.
        /// </summary>
        private ushort _pid_action;

        /// <summary>
        /// The _pid_autotune_timeout.
        /// </summary>
        private uint _pid_autotune_timeout;

        /// <summary>
        /// The _pid_p_.
        /// </summary>
        private float _pid_p_;

        /// <summary>
        /// The _pid_i_.
        /// </summary>
        private float _pid_i_;

        /// <summary>
        /// The _pid_d_.
        /// </summary>
        private float _pid_d_;

        /// <summary>
        /// The _pid_percent_low.
        /// </summary>
        private float _pid_percent_low;

        /// <summary>
        /// The _pid_percent_high.
        /// </summary>
        private float _pid_percent_high;

        /// <summary>
        /// The _pid_max_rate.
        /// </summary>
        private float _pid_max_rate;

        /// <summary>
        /// The _pid_stability_timeout.
        /// </summary>
        private uint _pid_stability_timeout;

        /// <summary>
        /// The _pid_stability_rate.
        /// </summary>
        private float _pid_stability_rate;

        /// <summary>
        /// Gets or sets the pid_adaptive_control_enable.
        /// </summary>
        public ushort PID_ADAPTIVE_CONTROL_ENABLE
        {
            // A ushort rather than a bool, so any nonzero value is stored as is and is not
            // normalised to 1.
            get
            {
                return _pid_adaptive_control_enable;
            }

            set
            {
                _pid_adaptive_control_enable = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_action.
        /// </summary>
        public ushort PID_ACTION
        {
            get
            {
                return _pid_action;
            }

            set
            {
                _pid_action = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_autotune_timeout.
        /// </summary>
        public uint PID_AUTOTUNE_TIMEOUT
        {
            // A uint, unlike the ushort PID settings, so it holds up to 4294967295. The same
            // applies to PID_STABILITY_TIMEOUT.
            get
            {
                return _pid_autotune_timeout;
            }

            set
            {
                _pid_autotune_timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_p_.
        /// </summary>
        public float PID_P_
        {
            get
            {
                return _pid_p_;
            }

            set
            {
                _pid_p_ = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_i_.
        /// </summary>
        public float PID_I_
        {
            get
            {
                return _pid_i_;
            }

            set
            {
                _pid_i_ = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_d_.
        /// </summary>
        public float PID_D_
        {
            get
            {
                return _pid_d_;
            }

            set
            {
                _pid_d_ = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_percent_low.
        /// </summary>
        public float PID_PERCENT_LOW
        {
            // PID_PERCENT_LOW and PID_PERCENT_HIGH are set independently. Nothing here keeps low
            // at or below high or holds either within 0 to 100.
            get
            {
                return _pid_percent_low;
            }

            set
            {
                _pid_percent_low = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_percent_high.
        /// </summary>
        public float PID_PERCENT_HIGH
        {
            get
            {
                return _pid_percent_high;
            }

            set
            {
                _pid_percent_high = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_max_rate.
        /// </summary>
        public float PID_MAX_RATE
        {
            // Rate limits are plain floats. A zero or negative rate is stored like any other
            // value.
            get
            {
                return _pid_max_rate;
            }

            set
            {
                _pid_max_rate = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_stability_timeout.
        /// </summary>
        public uint PID_STABILITY_TIMEOUT
        {
            get
            {
                return _pid_stability_timeout;
            }

            set
            {
                _pid_stability_timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_stability_rate.
        /// </summary>
        public float PID_STABILITY_RATE
        {
            get
            {
                return _pid_stability_rate;
            }

            set
            {
                _pid_stability_rate = value;
            }
        }
    }
}
