namespace Peldenor.Platinum
{
    /// <summary>
    /// The c set points.
    /// </summary>
    public class CSetPoints
    {
        /// <summary>
        /// The _setpoint_1_mode.
        /// </summary>
        private ushort _setpoint_1_mode;

        /// <summary>
        /// The _setpoint_1.
        /// </summary>
        private float _setpoint_1;

        /// <summary>
        /// The _setpoint_2_mode.
        /// </summary>
        private ushort _setpoint_2_mode;

        /// <summary>
        /// The _absolute_setpoint_2.
        /// </summary>
        private float _absolute_setpoint_2;

        /// <summary>
        /// The _deviation_setpoint_2.
        /// </summary>
        private float _deviation_setpoint_2;

        /// <summary>
        /// Gets or sets the setpoint_1_mode.
        /// </summary>
        public ushort SETPOINT_1_MODE
        {
            // SETPOINT_1_MODE and SETPOINT_2_MODE are ushort codes, and neither changes the
            // setpoint values stored beside it.
            get
            {
                return _setpoint_1_mode;
            }

            set
            {
                _setpoint_1_mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the setpoint_1.
        /// </summary>
        public float SETPOINT_1
        {
            get
            {
                return _setpoint_1;
            }

            // No limit from CSafety is applied here, and any float, including NaN, is stored.
            set
            {
                _setpoint_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the setpoint_2_mode.
        /// </summary>
        public ushort SETPOINT_2_MODE
        {
            // Both ABSOLUTE_SETPOINT_2 and DEVIATION_SETPOINT_2 are always kept. Changing
            // SETPOINT_2_MODE clears neither, so the unused one keeps its last value.
            get
            {
                return _setpoint_2_mode;
            }

            set
            {
                _setpoint_2_mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the absolute_setpoint_2.
        /// </summary>
        public float ABSOLUTE_SETPOINT_2
        {
            get
            {
                return _absolute_setpoint_2;
            }

            set
            {
                _absolute_setpoint_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the deviation_setpoint_2.
        /// </summary>
        public float DEVIATION_SETPOINT_2
        {
            get
            {
                return _deviation_setpoint_2;
            }

            set
            {
                _deviation_setpoint_2 = value;
            }
        }
    }
}
