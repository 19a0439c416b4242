/*
 * Holds alarm settings as plain in-memory values. Two parallel classes each keep one alarm's eight
 * UInt16 codes and seven float limits, offsets and delays, and a third class declares no members
 * at all. Every property reads or writes its own private field directly, with no validation,
 * conversion or link to any other field. As a result, instances share no state and the setters can
 * be called in any order. A fresh instance reports zero for every property until something assigns
 * it.
 */
namespace Peldenor.Platinum
{
    using System;

    /// <summary>
    /// Declares no fields, properties or methods, so an instance carries no data; the alarm values
    /// live only in the numbered classes below.
    /// </summary>
    public class CAlarmConfiguration
    {

    }

    
    /// <summary>
    /// Keeps the settings of the alarm numbered 1 and mirrors CAlarmConfiguration_Alarm_2 field for
    /// field, so a field added to one class is absent from the other unless it is added there too.
    /// </summary>
    public class CAlarmConfiguration_Alarm_1
    {
        /// <summary>
        /// Unlike the other fields, its name carries no alarm number; Alarm_2 has a field and
        /// property with the same name, so ALARM_STATE is read under one name from either class.
        /// </summary>
        private UInt16 _alarm_state;
        /// <summary>
        /// The eight UInt16 fields hold codes from 0 to 65535. A wider int must be cast to assign
        /// them, and an int variable cast outside a checked context keeps only its low 16 bits, so
        /// 70000 is stored as 4464.
        /// </summary>
        private UInt16 _alarm_1_type;
        private UInt16 _alarm_1_mode;
        private UInt16 _alarm_1_display_color;
        private UInt16 _alarm_1_high_high_mode;
        private UInt16 _alarm_1_latch_type;
        private UInt16 _alarm_1_contact_closure_type;
        private UInt16 _alarm_1_power_on_state;
        /// <summary>
        /// The float fields are single precision, so a value such as 0.1 is held only
        /// approximately, and a double must be cast or written with an f suffix before it can be
        /// assigned.
        /// </summary>
        private float _absolute_alarm_1_low;
        /// <summary>
        /// Nothing ties the low and high limits together; a high value below the low value is
        /// stored exactly as given.
        /// </summary>
        private float _absolute_alarm_1_high;
        private float _deviation_alarm_1_low;
        private float _deviation_alarm_1_high;
        private float _alarm_1_high_high_offset;
        /// <summary>
        /// The on and off delays are independent floats with no unit or sign enforced here, so a
        /// negative delay is kept as is.
        /// </summary>
        private float _alarm_1_on_delay;
        private float _alarm_1_off_delay;

        /// <summary>
        /// Getter and setter pass the field straight through, so a read returns the last value
        /// written, or zero if none was written.
        /// </summary>
        public UInt16 ALARM_STATE
        {
            get { return _alarm_state; }
            set { _alarm_state = value;}
        }

        public UInt16 ALARM_1_TYPE
        {
            get { return _alarm_1_type; }
            set { _alarm_1_type = value;}
        }

        public UInt16 ALARM_1_MODE
        {
            get { return _alarm_1_mode; }
            set { _alarm_1_mode = value;}
        }

        public UInt16 ALARM_1_DISPLAY_COLOR
        {
            get { return _alarm_1_display_color; }
            set { _alarm_1_display_color = value;}
        }

        public UInt16 ALARM_1_HIGH_HIGH_MODE
        {
            get { return _alarm_1_high_high_mode; }
            set { _alarm_1_high_high_mode = value;} 
        }

        public UInt16 ALARM_1_LATCH_TYPE
        {
            get { return _alarm_1_latch_type; }
            set { _alarm_1_latch_type = value; }
        }

        public UInt16 ALARM_1_CONTACT_CLOSURE_TYPE
        {
            get { return _alarm_1_contact_closure_type; }
            set { _alarm_1_contact_closure_type = value; }
        }

        public UInt16 ALARM_1_POWER_ON_STATE
        {
            get { return _alarm_1_power_on_state; }
            set { _alarm_1_power_on_state = value; }
        }

        public float ABSOLUTE_ALARM_1_LOW
        {
            get { return _absolute_alarm_1_low; }
            set { _absolute_alarm_1_low = value; }
        }

        public float ABSOLUTE_ALARM_1_HIGH
        {
            get { return _absolute_alarm_1_high; }
            set { _absolute_alarm_1_high = value; }
        }

        public float DEVIATION_ALARM_1_LOW
        {
            get { return _deviation_alarm_1_low; }
            set { _deviation_alarm_1_low = value; }
        }

        public float DEVIATION_ALARM_1_HIGH
        {
            get { return _deviation_alarm_1_high; }
            set { _deviation_alarm_1_high = value; }
        }

        public float ALARM_1_HIGH_HIGH_OFFSET
        {
            get { return _alarm_1_high_high_offset; }
            set { _alarm_1_high_high_offset = value; }
        }

        public float ALARM_1_ON_DELAY
        {
            get { return _alarm_1_on_delay; }
            set { _alarm_1_on_delay = value; }
        }

        public float ALARM_1_OFF_DELAY
        {
            get { return _alarm_1_off_delay; }
            set { _alarm_1_off_delay = value; }
        }
    }

    /// <summary>
    /// Same layout as CAlarmConfiguration_Alarm_1, with 2 in place of 1 in each name except
    /// ALARM_STATE. The two classes declare no shared base type or interface, so neither can stand
    /// in for the other as a type.
    /// </summary>
    public class CAlarmConfiguration_Alarm_2
    {
        private UInt16 _alarm_state;
        private UInt16 _alarm_2_type;
        private UInt16 _alarm_2_mode;
        private UInt16 _alarm_2_display_color;
        private UInt16 _alarm_2_high_high_mode;
        private UInt16 _alarm_2_latch_type;
        private UInt16 _alarm_2_contact_closure_type;
        private UInt16 _alarm_2_power_on_state;
        private float _absolute_alarm_2_low;
        private float _absolute_alarm_2_high;
        private float _deviation_alarm_2_low;
        private float _deviation_alarm_2_high;
        private float _alarm_2_high_high_offset;
        private float _alarm_2_on_delay;
        private float _alarm_2_off_delay;

        /// <summary>
        /// Shares its name with the Alarm_1 property but writes this instance's own field; setting
        /// it on one alarm object leaves the other object unchanged.
        /// </summary>
        public UInt16 ALARM_STATE
        {
            get { return _alarm_state; }
            set {_alarm_state = value;}
        }

        public UInt16 ALARM_2_TYPE
        {
            get { return _alarm_2_type; }
            set {_alarm_2_type = value;}
        }

        public UInt16 ALARM_2_MODE
        {
            get { return _alarm_2_mode; }
            set {_alarm_2_mode = value;}
        }

        public UInt16 ALARM_2_DISPLAY_COLOR
        {
            get { return _alarm_2_display_color; }
            set {_alarm_2_display_color = value;}
        }

        public UInt16 ALARM_2_HIGH_HIGH_MODE
        {
            get { return _alarm_2_high_high_mode; }
            set { _alarm_2_high_high_mode = value;} 
        }

        public UInt16 ALARM_2_LATCH_TYPE
        {
            get { return _alarm_2_latch_type; }
            set { _alarm_2_latch_type = value; }
        }

        public UInt16 ALARM_2_CONTACT_CLOSURE_TYPE
        {
            get { return _alarm_2_contact_closure_type; }
            set { _alarm_2_contact_closure_type = value; }
        }

        public UInt16 ALARM_2_POWER_ON_STATE
        {
            get { return _alarm_2_power_on_state; }
            set { _alarm_2_power_on_state = value; }
        }

        /// <summary>
        /// As in Alarm_1, the absolute and deviation low/high pairs are stored with no ordering
        /// check between low and high.
        /// </summary>
        public float ABSOLUTE_ALARM_2_LOW
        {
            get { return _absolute_alarm_2_low; }
            set { _absolute_alarm_2_low = value; }
        }

        public float ABSOLUTE_ALARM_2_HIGH
        {
            get { return _absolute_alarm_2_high; }
            set { _absolute_alarm_2_high = value; }
        }

        public float DEVIATION_ALARM_2_LOW
        {
            get { return _deviation_alarm_2_low; }
            set { _deviation_alarm_2_low = value; }
        }

        public float DEVIATION_ALARM_2_HIGH
        {
            get { return _deviation_alarm_2_high; }
            set { _deviation_alarm_2_high = value; }
        }

        public float ALARM_2_HIGH_HIGH_OFFSET
        {
            get { return _alarm_2_high_high_offset; }
            set { _alarm_2_high_high_offset = value; }
        }

        public float ALARM_2_ON_DELAY
        {
            get { return _alarm_2_on_delay; }
            set { _alarm_2_on_delay = value; }
        }

        /// <summary>
        /// Last member of the class; there is no constructor, so each field starts at 0 or 0.0
        /// until it is assigned.
        /// </summary>
        public float ALARM_2_OFF_DELAY
        {
            get { return _alarm_2_off_delay; }
            set { _alarm_2_off_delay = value; }
        }
    }

}
