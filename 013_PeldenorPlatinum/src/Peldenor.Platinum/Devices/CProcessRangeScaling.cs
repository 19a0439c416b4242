/*
 * Stores one point's scaling data: a UInt16 selector and two sets of four floats. One set is named
 * MANUAL and the other LIVE, and each holds two reading/input pairs. The properties only hold
 * these values; no scaling is computed, and nothing here picks a set based on the selector.
 */
namespace Peldenor.Platinum
{
    using System;

    public class CProcessRangeScaling_DB_POINT_1
    {
        /// <summary>
        /// Any value from 0 to 65535 is stored, and both the manual and the live sets keep their
        /// values whatever it holds.
        /// </summary>
        private UInt16 _db_point_1_manual_live;
        private float _db_point_1_manual_reading_1;
        private float _db_point_1_manual_input_1;
        private float _db_point_1_manual_reading_2;
        private float _db_point_1_manual_input_2;
        
        /// <summary>
        /// The live set is separate storage from the manual set, so writing one leaves the other
        /// unchanged.
        /// </summary>
        private float _db_point_1_live_reading_1;
        private float _db_point_1_live_input_1;
        private float _db_point_1_live_reading_2;
        private float _db_point_1_live_input_2;

        public UInt16 DB_POINT_1_MANUAL_LIVE
        {
            get { return _db_point_1_manual_live; }
            set { _db_point_1_manual_live = value; }           
        }

        public float DB_POINT_1_MANUAL_READING_1
        {
            get { return _db_point_1_manual_reading_1; }
            set { _db_point_1_manual_reading_1 = value; }
        }

        public float DB_POINT_1_MANUAL_INPUT_1
        {
            get { return _db_point_1_manual_input_1; }
            set { _db_point_1_manual_input_1 = value; }
        }

        public float DB_POINT_1_MANUAL_READING_2
        {
            get { return _db_point_1_manual_reading_2; }
            set { _db_point_1_manual_reading_2 = value; }
        }

        public float DB_POINT_1_MANUAL_INPUT_2
        {
            get { return _db_point_1_manual_input_2; }
            set { _db_point_1_manual_input_2 = value; }
        }

        public float DB_POINT_1_LIVE_READING_1
        {
            get { return _db_point_1_live_reading_1; }
            set { _db_point_1_live_reading_1 = value; }
        }

        public float DB_POINT_1_LIVE_INPUT_1
        {
            get { return _db_point_1_live_input_1; }
            set { _db_point_1_live_input_1 = value; }
        }

        public float DB_POINT_1_LIVE_READING_2
        {
            get { return _db_point_1_live_reading_2; }
            set { _db_point_1_live_reading_2 = value; }
        }

        /// <summary>
        /// Like every value in this class, it stays 0.0 until it is assigned.
        /// </summary>
        public float DB_POINT_1_LIVE_INPUT_2
        {
            get { return _db_point_1_live_input_2; }
            set { _db_point_1_live_input_2 = value; }
        }

    }
}
