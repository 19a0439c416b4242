/*
 * Holds output settings in four parallel classes, one per numbered output, plus an empty class
 * with no members. Each numbered class keeps the same eleven values: UInt16 codes for hardware
 * type, mode, on/off action, setpoint and output range, and floats for pulse length, deadband and
 * two reading/output pairs. Properties pass straight through to their own fields, with no
 * validation, no shared state and no base type, so nothing links one output's values to another's.
 * Every value starts at zero until it is assigned.
 */
namespace Peldenor.Platinum
{
    using System;

    /// <summary>
    /// Has no members, so it holds nothing; the per-output values are kept in
    /// COutputConfiguration_OUTPUT_1 through _4.
    /// </summary>
    public class COutputConfiguration
    {

    }

    /// <summary>
    /// Keeps the eleven values for output 1. A fresh instance has every code at 0 and every float
    /// at 0.0, and the class has no constructor to set any other defaults.
    /// </summary>
    public class COutputConfiguration_OUTPUT_1
    {
        /// <summary>
        /// The five UInt16 fields take any value from 0 to 65535. None is checked against the
        /// others, so any combination of codes is kept as given.
        /// </summary>
        private UInt16 _output_1_hw_type;
        private UInt16 _output_1_mode;
        private UInt16 _output_1_on_off_action;
        /// <summary>
        /// The setpoint is a UInt16 rather than a float, so it holds only whole numbers. A cast
        /// from float drops the fraction, so (UInt16)12.7f stores 12.
        /// </summary>
        private UInt16 _output_1_setpoint;
        /// <summary>
        /// Pulse length and deadband accept any float, including negative values, NaN and infinity,
        /// because the setters do no checking.
        /// </summary>
        private float _output_1_pulse_length;
        private float _output_1_on_off_deadband;
        private UInt16 _output_1_output_range;
        /// <summary>
        /// The two reading/output pairs are kept as four separate floats. No mapping between them
        /// is computed in this class, and equal readings are not rejected.
        /// </summary>
        private float _output_1_retran_reading_1;
        private float _output_1_retran_output_1;
        private float _output_1_retran_reading_2;
        private float _output_1_retran_output_2;

        /// <summary>
        /// Like every property in these classes, the getter returns the field and the setter
        /// overwrites it, so the last write wins and a read never changes state.
        /// </summary>
        public UInt16 OUTPUT_1_HW_TYPE
        {
            get { return _output_1_hw_type; }
            set { _output_1_hw_type = value; }
        }

        public UInt16 OUTPUT_1_MODE
        {
            get { return _output_1_mode; }
            set { _output_1_mode = value; }
        }

        public UInt16 OUTPUT_1_ON_OFF_ACTION
        {
            get { return _output_1_on_off_action; }
            set { _output_1_on_off_action = value; }
        }

        public UInt16 OUTPUT_1_SETPOINT
        {
            get { return _output_1_setpoint; }
            set { _output_1_setpoint = value; }
        }

        public float OUTPUT_1_PULSE_LENGTH
        {
            get { return _output_1_pulse_length; }
            set { _output_1_pulse_length = value; }
        }

        public float OUTPUT_1_ON_OFF_DEADBAND
        {
            get { return _output_1_on_off_deadband; }
            set { _output_1_on_off_deadband = value; }
        }

        /// <summary>
        /// A single code stored between the deadband and the reading/output pairs; it is not
        /// derived from those floats and does not update them.
        /// </summary>
        public UInt16 OUTPUT_1_OUTPUT_RANGE
        {
            get { return _output_1_output_range; }
            set { _output_1_output_range = value; }
        }

        public float OUTPUT_1_RETRAN_READING_1
        {
            get { return _output_1_retran_reading_1; }
            set { _output_1_retran_reading_1 = value; }
        }

        public float OUTPUT_1_RETRAN_OUTPUT_1
        {
            get { return _output_1_retran_output_1; }
            set { _output_1_retran_output_1 = value; }
        }

        public float OUTPUT_1_RETRAN_READING_2
        {
            get { return _output_1_retran_reading_2; }
            set { _output_1_retran_reading_2 = value; }
        }

        public float OUTPUT_1_RETRAN_OUTPUT_2
        {
            get { return _output_1_retran_output_2; }
            set { _output_1_retran_output_2 = value; }
        }
    }

    /// <summary>
    /// Identical layout to OUTPUT_1 with the number 2 in every name, and separate storage, so
    /// writing output 2 never affects an OUTPUT_1 instance.
    /// </summary>
    public class COutputConfiguration_OUTPUT_2
    {
        private UInt16 _output_2_hw_type;
        private UInt16 _output_2_mode;
        private UInt16 _output_2_on_off_action;
        private UInt16 _output_2_setpoint;
        private float _output_2_pulse_length;
        private float _output_2_on_off_deadband;
        private UInt16 _output_2_output_range;
        private float _output_2_retran_reading_1;
        private float _output_2_retran_output_1;
        private float _output_2_retran_reading_2;
        private float _output_2_retran_output_2;

        public UInt16 OUTPUT_2_HW_TYPE
        {
            get { return _output_2_hw_type; }
            set { _output_2_hw_type = value; }
        }

        public UInt16 OUTPUT_2_MODE
        {
            get { return _output_2_mode; }
            set { _output_2_mode = value; }
        }

        public UInt16 OUTPUT_2_ON_OFF_ACTION
        {
            get { return _output_2_on_off_action; }
            set { _output_2_on_off_action = value; }
        }

        public UInt16 OUTPUT_2_SETPOINT
        {
            get { return _output_2_setpoint; }
            set { _output_2_setpoint = value; }
        }

        public float OUTPUT_2_PULSE_LENGTH
        {
            get { return _output_2_pulse_length; }
            set { _output_2_pulse_length = value; }
        }

        public float OUTPUT_2_ON_OFF_DEADBAND
        {
            get { return _output_2_on_off_deadband; }
            set { _output_2_on_off_deadband = value; }
        }

        public UInt16 OUTPUT_2_OUTPUT_RANGE
        {
            get { return _output_2_output_range; }
            set { _output_2_output_range = value; }
        }

        public float OUTPUT_2_RETRAN_READING_1
        {
            get { return _output_2_retran_reading_1; }
            set { _output_2_retran_reading_1 = value; }
        }

        public float OUTPUT_2_RETRAN_OUTPUT_1
        {
            get { return _output_2_retran_output_1; }
            set { _output_2_retran_output_1 = value; }
        }

        public float OUTPUT_2_RETRAN_READING_2
        {
            get { return _output_2_retran_reading_2; }
            set { _output_2_retran_reading_2 = value; }
        }

        public float OUTPUT_2_RETRAN_OUTPUT_2
        {
            get { return _output_2_retran_output_2; }
            set { _output_2_retran_output_2 = value; }
        }
    }

    /// <summary>
    /// Same eleven fields again, numbered 3, with no shared base type.
    /// </summary>
    public class COutputConfiguration_OUTPUT_3
    {
        private UInt16 _output_3_hw_type;
        private UInt16 _output_3_mode;
        private UInt16 _output_3_on_off_action;
        private UInt16 _output_3_setpoint;
        private float _output_3_pulse_length;
        private float _output_3_on_off_deadband;
        private UInt16 _output_3_output_range;
        private float _output_3_retran_reading_1;
        private float _output_3_retran_output_1;
        private float _output_3_retran_reading_2;
        private float _output_3_retran_output_2;

        public UInt16 OUTPUT_3_HW_TYPE
        {
            get { return _output_3_hw_type; }
            set { _output_3_hw_type = value; }
        }

        public UInt16 OUTPUT_3_MODE
        {
            get { return _output_3_mode; }
            set { _output_3_mode = value; }
        }

        public UInt16 OUTPUT_3_ON_OFF_ACTION
        {
            get { return _output_3_on_off_action; }
            set { _output_3_on_off_action = value; }
        }

        /// <summary>
        /// As in the other outputs, assigning a fractional value here needs a cast that drops the
        /// fraction.
        /// </summary>
        public UInt16 OUTPUT_3_SETPOINT
        {
            get { return _output_3_setpoint; }
            set { _output_3_setpoint = value; }
        }

        public float OUTPUT_3_PULSE_LENGTH
        {
            get { return _output_3_pulse_length; }
            set { _output_3_pulse_length = value; }
        }

        public float OUTPUT_3_ON_OFF_DEADBAND
        {
            get { return _output_3_on_off_deadband; }
            set { _output_3_on_off_deadband = value; }
        }

        public UInt16 OUTPUT_3_OUTPUT_RANGE
        {
            get { return _output_3_output_range; }
            set { _output_3_output_range = value; }
        }

        public float OUTPUT_3_RETRAN_READING_1
        {
            get { return _output_3_retran_reading_1; }
            set { _output_3_retran_reading_1 = value; }
        }

        public float OUTPUT_3_RETRAN_OUTPUT_1
        {
            get { return _output_3_retran_output_1; }
            set { _output_3_retran_output_1 = value; }
        }

        public float OUTPUT_3_RETRAN_READING_2
        {
            get { return _output_3_retran_reading_2; }
            set { _output_3_retran_reading_2 = value; }
        }

        public float OUTPUT_3_RETRAN_OUTPUT_2
        {
            get { return _output_3_retran_output_2; }
            set { _output_3_retran_output_2 = value; }
        }
    }

    /// <summary>
    /// Same layout as the other three classes, except that its last field and property end in _28
    /// rather than _2. As a result, a name built as OUTPUT_4_RETRAN_OUTPUT_2 does not exist on this
    /// class.
    /// </summary>
    public class COutputConfiguration_OUTPUT_4
    {
        private UInt16 _output_4_hw_type;
        private UInt16 _output_4_mode;
        private UInt16 _output_4_on_off_action;
        private UInt16 _output_4_setpoint;
        private float _output_4_pulse_length;
        private float _output_4_on_off_deadband;
        private UInt16 _output_4_output_range;
        private float _output_4_retran_reading_1;
        private float _output_4_retran_output_1;
        private float _output_4_retran_reading_2;
        /// <summary>
        /// Occupies the position where the other output classes keep their RETRAN_OUTPUT_2 value.
        /// </summary>
        private float _output_4_retran_output_28;

        public UInt16 OUTPUT_4_HW_TYPE
        {
            get { return _output_4_hw_type; }
            set { _output_4_hw_type = value; }
        }

        public UInt16 OUTPUT_4_MODE
        {
            get { return _output_4_mode; }
            set { _output_4_mode = value; }
        }

        public UInt16 OUTPUT_4_ON_OFF_ACTION
        {
            get { return _output_4_on_off_action; }
            set { _output_4_on_off_action = value; }
        }

        public UInt16 OUTPUT_4_SETPOINT
        {
            get { return _output_4_setpoint; }
            set { _output_4_setpoint = value; }
        }

        public float OUTPUT_4_PULSE_LENGTH
        {
            get { return _output_4_pulse_length; }
            set { _output_4_pulse_length = value; }
        }

        public float OUTPUT_4_ON_OFF_DEADBAND
        {
            get { return _output_4_on_off_deadband; }
            set { _output_4_on_off_deadband = value; }
        }

        public UInt16 OUTPUT_4_OUTPUT_RANGE
        {
            get { return _output_4_output_range; }
            set { _output_4_output_range = value; }
        }

        public float OUTPUT_4_RETRAN_READING_1
        {
            get { return _output_4_retran_reading_1; }
            set { _output_4_retran_reading_1 = value; }
        }

        public float OUTPUT_4_RETRAN_OUTPUT_1
        {
            get { return _output_4_retran_output_1; }
            set { _output_4_retran_output_1 = value; }
        }

        public float OUTPUT_4_RETRAN_READING_2
        {
            get { return _output_4_retran_reading_2; }
            set { _output_4_retran_reading_2 = value; }
        }

        /// <summary>
        /// Reads and writes _output_4_retran_output_28 directly; code that copies the last value
        /// between output classes has to map this name by hand.
        /// </summary>
        public float OUTPUT_4_RETRAN_OUTPUT_28
        {
            get { return _output_4_retran_output_28; }
            set { _output_4_retran_output_28 = value; }
        }
    }

}
