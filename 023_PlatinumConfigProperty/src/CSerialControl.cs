/*
 * Holds a set of serial-communication settings as plain mutable values: fourteen UInt16 properties
 * and one float property, each reading and writing its own private backing field with no checks or
 * conversion. The properties do not depend on one another, so they can be set in any order, and a
 * new instance reports 0 for every one until assigned.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public class CSerialControl
    {
        private UInt16 _serial_protocol;

        /// <summary>
        /// Any value from 0 to 65535 is stored as given, so a caller that needs a narrower range
        /// must check it before assigning.
        /// </summary>
        public UInt16 SERIAL_PROTOCOL
        {
            get { return _serial_protocol; }
            // The setter only overwrites the field and raises no event, so other code sees a
            // change only when it reads the property again.
            set { _serial_protocol = value; }
        }

        private UInt16 _serial_recognition_charac;

        public UInt16 SERIAL_RECOGNITION_CHARAC
        {
            get { return _serial_recognition_charac; }
            set { _serial_recognition_charac = value; }
        }

        private UInt16 _serial_data_flow;

        public UInt16 SERIAL_DATA_FLOW
        {
            get { return _serial_data_flow; }
            set { _serial_data_flow = value; }
        }

        private UInt16 _serial_echo_mode;

        public UInt16 SERIAL_ECHO_MODE
        {
            get { return _serial_echo_mode; }
            set { _serial_echo_mode = value; }
        }

        private float _serial_continuous_data_pe;

        /// <summary>
        /// The float is stored unchanged, so negative, NaN or infinite values are kept as they are.
        /// </summary>
        public float SERIAL_CONTINUOUS_DATA_PE
        {
            get { return _serial_continuous_data_pe; }
            set { _serial_continuous_data_pe = value; }
        }

        private UInt16 _serial_data_format_status;

        public UInt16 SERIAL_DATA_FORMAT_STATUS
        {
            get { return _serial_data_format_status; }
            set { _serial_data_format_status = value; }
        }

        private UInt16 _serial_data_format_readin;

        public UInt16 SERIAL_DATA_FORMAT_READIN
        {
            get { return _serial_data_format_readin; }
            set { _serial_data_format_readin = value; }
        }

        private UInt16 _serial_data_format_peak;

        public UInt16 SERIAL_DATA_FORMAT_PEAK
        {
            get { return _serial_data_format_peak; }
            set { _serial_data_format_peak = value; }
        }

        private UInt16 _serial_data_format_valley;

        public UInt16 SERIAL_DATA_FORMAT_VALLEY
        {
            get { return _serial_data_format_valley; }
            set { _serial_data_format_valley = value; }
        }

        private UInt16 _serial_data_format_unit;

        public UInt16 SERIAL_DATA_FORMAT_UNIT
        {
            get { return _serial_data_format_unit; }
            set { _serial_data_format_unit = value; }
        }

        private UInt16 _serial_line_feed;

        public UInt16 SERIAL_LINE_FEED
        {
            get { return _serial_line_feed; }
            set { _serial_line_feed = value; }
        }

        private UInt16 _serial_separation_char;

        /// <summary>
        /// Held as a 16-bit number rather than a char, but a char can still be assigned through
        /// C#'s implicit char-to-ushort conversion, so ',' is stored as 44.
        /// </summary>
        public UInt16 SERIAL_SEPARATION_CHAR
        {
            get { return _serial_separation_char; }
            set { _serial_separation_char = value; }
        }

        private UInt16 _serial_device_address;

        /// <summary>
        /// No range check is applied here, so the full 0 to 65535 span is accepted.
        /// </summary>
        public UInt16 SERIAL_DEVICE_ADDRESS
        {
            get { return _serial_device_address; }
            set { _serial_device_address = value; }
        }

        private UInt16 _serial_modbus_mode;

        public UInt16 SERIAL_MODBUS_MODE
        {
            get { return _serial_modbus_mode; }
            set { _serial_modbus_mode = value; }
        }

        private UInt16 _serial_modbus_eof;

        /// <summary>
        /// Like every property here, this reads 0 until it is set.
        /// </summary>
        public UInt16 SERIAL_MODBUS_EOF
        {
            get { return _serial_modbus_eof; }
            set { _serial_modbus_eof = value; }
        }

    }
}
