namespace Peldenor.Platinum
{
    /// <summary>
    /// The c control functions.
    /// </summary>
    public class CControlFunctions
    {
        /// <summary>
        /// The _run_mode.
        /// </summary>
        private ushort _run_mode;

        /// <summary>
        /// The _factory_reset.
        /// </summary>
        private ushort _factory_reset;

        /// <summary>
        /// The _latch_reset.
        /// </summary>
        private ushort _latch_reset;

        /// <summary>
        /// The _pid_autotune_start.
        /// </summary>
        private ushort _pid_autotune_start;

        /// <summary>
        /// The _pid_autotune_done.
        /// </summary>
        private ushort _pid_autotune_done;

        /// <summary>
        /// Gets or sets the run_mode.
        /// </summary>
        public ushort RUN_MODE
        {
            // All five members are ushort and are stored without checks. Setting FACTORY_RESET or
            // LATCH_RESET only changes this field; nothing in this class acts on the value.
            get
            {
                return _run_mode;
            }

            set
            {
                _run_mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the factory_reset.
        /// </summary>
        public ushort FACTORY_RESET
        {
            get
            {
                return _factory_reset;
            }

            set
            {
                _factory_reset = value;
            }
        }

        /// <summary>
        /// Gets or sets the latch_reset.
        /// </summary>
        public ushort LATCH_RESET
        {
            get
            {
                return _latch_reset;
            }

            set
            {
                _latch_reset = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_autotune_start.
        /// </summary>
        public ushort PID_AUTOTUNE_START
        {
            // PID_AUTOTUNE_START and PID_AUTOTUNE_DONE are independent fields. Setting one never
            // clears or sets the other.
            get
            {
                return _pid_autotune_start;
            }

            set
            {
                _pid_autotune_start = value;
            }
        }

        /// <summary>
        /// Gets or sets the pid_autotune_done.
        /// </summary>
        public ushort PID_AUTOTUNE_DONE
        {
            get
            {
                return _pid_autotune_done;
            }

            set
            {
                _pid_autotune_done = value;
            }
        }
    }
}
