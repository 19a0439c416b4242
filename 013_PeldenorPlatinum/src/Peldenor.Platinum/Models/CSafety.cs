namespace Peldenor.Platinum
{
    /// <summary>
    /// The c safety.
    /// </summary>
    public class CSafety
    {
        /// <summary>
        /// The _safety_delayed_power_on_run.
        /// </summary>
        private ushort _safety_delayed_power_on_run;

        /// <summary>
        /// The _safety_delayed_oper_run.
        /// </summary>
        private ushort _safety_delayed_oper_run;

        /// <summary>
        /// The _safety_setpoint_limit_low.
        /// </summary>
        private float _safety_setpoint_limit_low;

        /// <summary>
        /// The _safety_setpoint_limit_high.
        /// </summary>
        private float _safety_setpoint_limit_high;

        /// <summary>
        /// The _loop_break_enable.
        /// </summary>
        private ushort _loop_break_enable;

        /// <summary>
        /// The _loop_break_time.
        /// </summary>
        private uint _loop_break_time;

        /// <summary>
        /// The _open_circuit_enable.
        /// </summary>
        private ushort _open_circuit_enable;

        /// <summary>
        /// The _password_init_enable.
        /// </summary>
        private ushort _password_init_enable;

        /// <summary>
        /// The _password_init.
        /// </summary>
        private uint _password_init;

        /// <summary>
        /// The _password_program_enable.
        /// </summary>
        private ushort _password_program_enable;

        /// <summary>
        /// The _password_program.
        /// </summary>
        private uint _password_program;

        /// <summary>
        /// Gets or sets the safety_delayed_power_on_run.
        /// </summary>
        public ushort SAFETY_DELAYED_POWER_ON_RUN
        {
            // The delayed-run flags are ushort codes, stored as given with no reduction to 0 or 1.
            get
            {
                return _safety_delayed_power_on_run;
            }

            set
            {
                _safety_delayed_power_on_run = value;
            }
        }

        /// <summary>
        /// Gets or sets the safety_delayed_oper_run.
        /// </summary>
        public ushort SAFETY_DELAYED_OPER_RUN
        {
            get
            {
                return _safety_delayed_oper_run;
            }

            set
            {
                _safety_delayed_oper_run = value;
            }
        }

        /// <summary>
        /// Gets or sets the safety_setpoint_limit_low.
        /// </summary>
        public float SAFETY_SETPOINT_LIMIT_LOW
        {
            // SAFETY_SETPOINT_LIMIT_LOW and SAFETY_SETPOINT_LIMIT_HIGH are set independently.
            // Nothing here keeps low at or below high, and the values in CSetPoints are not
            // clamped to these limits.
            get
            {
                return _safety_setpoint_limit_low;
            }

            set
            {
                _safety_setpoint_limit_low = value;
            }
        }

        /// <summary>
        /// Gets or sets the safety_setpoint_limit_high.
        /// </summary>
        public float SAFETY_SETPOINT_LIMIT_HIGH
        {
            get
            {
                return _safety_setpoint_limit_high;
            }

            set
            {
                _safety_setpoint_limit_high = value;
            }
        }

        /// <summary>
        /// Gets or sets the loop_break_enable.
        /// </summary>
        public ushort LOOP_BREAK_ENABLE
        {
            // LOOP_BREAK_ENABLE and LOOP_BREAK_TIME are independent. The time is kept even when
            // the enable flag is 0.
            get
            {
                return _loop_break_enable;
            }

            set
            {
                _loop_break_enable = value;
            }
        }

        /// <summary>
        /// Gets or sets the loop_break_time.
        /// </summary>
        public uint LOOP_BREAK_TIME
        {
            // A uint, so a loop break time up to 4294967295 is accepted. Zero is stored like any
            // other value.
            get
            {
                return _loop_break_time;
            }

            set
            {
                _loop_break_time = value;
            }
        }

        /// <summary>
        /// Gets or sets the open_circuit_enable.
        /// </summary>
        public ushort OPEN_CIRCUIT_ENABLE
        {
            // A ushort code rather than a bool; nonzero values are kept as given.
            get
            {
                return _open_circuit_enable;
            }

            set
            {
                _open_circuit_enable = value;
            }
        }

        /// <summary>
        /// Gets or sets the password_init_enable.
        /// </summary>
        public ushort PASSWORD_INIT_ENABLE
        {
            // Each password has its own enable flag in a separate field. A password value stays
            // stored when its flag is 0, and setting a flag leaves the password unchanged.
            get
            {
                return _password_init_enable;
            }

            set
            {
                _password_init_enable = value;
            }
        }

        /// <summary>
        /// Gets or sets the password_init.
        /// </summary>
        public uint PASSWORD_INIT
        {
            // Kept as a plain uint, read and written through the public getter and setter. Leading
            // zeros of a numeric entry are not preserved.
            get
            {
                return _password_init;
            }

            set
            {
                _password_init = value;
            }
        }

        /// <summary>
        /// Gets or sets the password_program_enable.
        /// </summary>
        public ushort PASSWORD_PROGRAM_ENABLE
        {
            get
            {
                return _password_program_enable;
            }

            set
            {
                _password_program_enable = value;
            }
        }

        /// <summary>
        /// Gets or sets the password_program.
        /// </summary>
        public uint PASSWORD_PROGRAM
        {
            // Same handling as PASSWORD_INIT: a uint stored unchanged, separate from
            // PASSWORD_PROGRAM_ENABLE.
            get
            {
                return _password_program;
            }

            set
            {
                _password_program = value;
            }
        }
    }
}
