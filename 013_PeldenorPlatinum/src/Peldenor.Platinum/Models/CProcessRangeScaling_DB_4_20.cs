namespace Peldenor.Platinum
{
    /// <summary>
    /// The c process range scaling_ d b_4_20.
    /// </summary>
    public class CProcessRangeScaling_DB_4_20
    {
        /// <summary>
        /// The _db_4_20_manual_live.
        /// </summary>
        private ushort _db_4_20_manual_live;

        /// <summary>
        /// The _db_4_20_manual_reading_1.
        /// </summary>
        private float _db_4_20_manual_reading_1;

        /// <summary>
        /// The _db_4_20_manual_input_1.
        /// </summary>
        private float _db_4_20_manual_input_1;

        /// <summary>
        /// The _db_4_20_manual_reading_2.
        /// </summary>
        private float _db_4_20_manual_reading_2;

        /// <summary>
        /// The _db_4_20_manual_input_2.
        /// </summary>
        private float _db_4_20_manual_input_2;

        /// <summary>
        /// The _db_4_20_live_reading_1.
        /// </summary>
        private float _db_4_20_live_reading_1;

        /// <summary>
        /// The _db_4_20_live_input_1.
        /// </summary>
        private float _db_4_20_live_input_1;

        /// <summary>
        /// The _db_4_20_live_reading_2.
        /// </summary>
        private float _db_4_20_live_reading_2;

        /// <summary>
        /// The _db_4_20_live_input_2.
        /// </summary>
        private float _db_4_20_live_input_2;

        /// <summary>
        /// Gets or sets the db_4_20_manual_live.
        /// </summary>
        public ushort DB_4_20_MANUAL_LIVE
        {
            // Selector between the manual and live pairs. It is a ushort, and this class never
            // reads it to choose a pair.
            get
            {
                return _db_4_20_manual_live;
            }

            set
            {
                _db_4_20_manual_live = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_manual_reading_1.
        /// </summary>
        public float DB_4_20_MANUAL_READING_1
        {
            // Readings and inputs are plain floats. Nothing here limits an input to a range or
            // keeps INPUT_1 and INPUT_2 apart.
            get
            {
                return _db_4_20_manual_reading_1;
            }

            set
            {
                _db_4_20_manual_reading_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_manual_input_1.
        /// </summary>
        public float DB_4_20_MANUAL_INPUT_1
        {
            get
            {
                return _db_4_20_manual_input_1;
            }

            set
            {
                _db_4_20_manual_input_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_manual_reading_2.
        /// </summary>
        public float DB_4_20_MANUAL_READING_2
        {
            get
            {
                return _db_4_20_manual_reading_2;
            }

            set
            {
                _db_4_20_manual_reading_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_manual_input_2.
        /// </summary>
        public float DB_4_20_MANUAL_INPUT_2
        {
            get
            {
                return _db_4_20_manual_input_2;
            }

            set
            {
                _db_4_20_manual_input_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_live_reading_1.
        /// </summary>
        public float DB_4_20_LIVE_READING_1
        {
            get
            {
                return _db_4_20_live_reading_1;
            }

            // The live values are stored separately from the manual values and are never derived
            // from them here.
            set
            {
                _db_4_20_live_reading_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_live_input_1.
        /// </summary>
        public float DB_4_20_LIVE_INPUT_1
        {
            get
            {
                return _db_4_20_live_input_1;
            }

            set
            {
                _db_4_20_live_input_1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_live_reading_2.
        /// </summary>
        public float DB_4_20_LIVE_READING_2
        {
            get
            {
                return _db_4_20_live_reading_2;
            }

            set
            {
                _db_4_20_live_reading_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the db_4_20_live_input_2.
        /// </summary>
        public float DB_4_20_LIVE_INPUT_2
        {
            get
            {
                return _db_4_20_live_input_2;
            }

            set
            {
                _db_4_20_live_input_2 = value;
            }
        }
    }
}
