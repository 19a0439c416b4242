namespace Peldenor.Platinum
{
    /// <summary>
    /// The c process range scaling_ d b_10.
    /// </summary>
    public class CProcessRangeScaling_DB_10
    {
        /// <summary>
        /// The _db_10_manual_live.
        /// </summary>
        private ushort _db_10_manual_live;

        /// <summary>
        /// The _db_10_manual_reading_1.
        /// </summary>
        private float _db_10_manual_reading_1;

        /// <summary>
        /// The _db_10_manual_input_1.
        /// </summary>
        private float _db_10_manual_input_1;

        /// <summary>
        /// The _db_10_manual_reading_2.
        /// </summary>
        private float _db_10_manual_reading_2;

        /// <summary>
        /// The _db_10_manual_input_2.
        /// </summary>
        private float _db_10_manual_input_2;

        /// <summary>
        /// The _db_10_live_reading_1.
        /// </summary>
        private float _db_10_live_reading_1;

        /// <summary>
        /// The _db_10_live_input_1.
        /// </summary>
        private float _db_10_live_input_1;

        /// <summary>
        /// The _db_10_live_reading_2.
        /// </summary>
        private float _db_10_live_reading_2;

        /// <summary>
        /// The _db_10_live_input_2.
        /// </summary>
        private float _db_10_live_input_2;

        /// <summary>
        /// Gets or sets the db_10_manual_live.
        /// </summary>
        public ushort DB_10_MANUAL_LIVE
        {
            // Selector between the manual and live pairs. It is a ushort, and both pairs are kept
            // whatever its value.
            get
            {
                return _db_10_manual_live;
            }

            set
            {
                _db_10_manual_live = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_manual_reading_1.
        /// </summary>
        public float DB_10_MANUAL_READING_1
        {
            // Same layout as the other three scaling classes. A field added to one is not picked
            // up by the others, since nothing shared links them.
            get
            {
                return _db_10_manual_reading_1;
            }

            set
            {
                _db_10_manual_reading_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_manual_input_1.
        /// </summary>
        public float DB_10_MANUAL_INPUT_1
        {
            // Inputs and readings are independent floats. Equal inputs, reversed points, NaN and
            // negative values are all stored without checks.
            get
            {
                return _db_10_manual_input_1;
            }

            set
            {
                _db_10_manual_input_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_manual_reading_2.
        /// </summary>
        public float DB_10_MANUAL_READING_2
        {
            get
            {
                return _db_10_manual_reading_2;
            }

            set
            {
                _db_10_manual_reading_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_manual_input_2.
        /// </summary>
        public float DB_10_MANUAL_INPUT_2
        {
            get
            {
                return _db_10_manual_input_2;
            }

            set
            {
                _db_10_manual_input_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_live_reading_1.
        /// </summary>
        public float DB_10_LIVE_READING_1
        {
            get
            {
                return _db_10_live_reading_1;
            }

            set
            {
                _db_10_live_reading_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_live_input_1.
        /// </summary>
        public float DB_10_LIVE_INPUT_1
        {
            get
            {
                return _db_10_live_input_1;
            }

            set
            {
                _db_10_live_input_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_live_reading_2.
        /// </summary>
        public float DB_10_LIVE_READING_2
        {
            get
            {
                return _db_10_live_reading_2;
            }

            set
            {
                _db_10_live_reading_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_10_live_input_2.
        /// </summary>
        public float DB_10_LIVE_INPUT_2
        {
            get
            {
                return _db_10_live_input_2;
            }

            set
            {
                _db_10_live_input_2 = value;
            }
        }
    }
}
