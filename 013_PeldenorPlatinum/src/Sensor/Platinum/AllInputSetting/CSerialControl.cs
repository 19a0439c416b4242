/*
 * Holds one group of serial-communication settings as plain values: fourteen unsigned 16-bit codes
 * and one floating-point value. Each value sits in a private field behind a get/set property that
 * reads or writes it directly, with no conversion, checks or side effects. Nothing is computed
 * here, so the properties can be set in any order. A new instance has every value at zero until a
 * caller assigns it.
 */
namespace Peldenor.Platinum
{
    /// <summary>
    /// Mutable settings holder with no constructor logic. The caller decides what each stored code
    /// means.
    /// </summary>
    public class CSerialControl
    {
        private ushort _serial_protocol;
        private ushort _serial_recognition_charac;
        private ushort _serial_data_flow;
        private ushort _serial_echo_mode;
        /// <summary>
        /// The only non-integer setting, stored as a float while every other field is a ushort.
        /// </summary>
        private float _serial_continuous_data_pe;
        private ushort _serial_data_format_status;
        private ushort _serial_data_format_readin;
        private ushort _serial_data_format_peak;
        private ushort _serial_data_format_valley;
        private ushort _serial_data_format_unit;
        private ushort _serial_line_feed;
        private ushort _serial_separation_char;
        private ushort _serial_device_address;
        private ushort _serial_modbus_mode;
        private ushort _serial_modbus_eof;

        #region Public Methods

        /// <summary>
        /// Pass-through property. Any ushort from 0 to 65535 is stored as given, because nothing
        /// here checks the range.
        /// </summary>
        public ushort SERIAL_PROTOCOL
        {
            get { return _serial_protocol; }
            set { _serial_protocol = value; }
        }

        public ushort SERIAL_RECOGNITION_CHARAC
        {
            get { return _serial_recognition_charac; }
            set { _serial_recognition_charac = value; }
        }

        public ushort SERIAL_DATA_FLOW
        {
            get { return _serial_data_flow; }
            set { _serial_data_flow = value; }
        }

        public ushort SERIAL_ECHO_MODE
        {
            get { return _serial_echo_mode; }
            set { _serial_echo_mode = value; }
        }

        /// <summary>
        /// Accepts any float, including negative values, NaN and infinity, since the setter stores
        /// the value unchanged.
        /// </summary>
        public float SERIAL_CONTINUOUS_DATA_PE
        {
            get { return _serial_continuous_data_pe; }
            set { _serial_continuous_data_pe = value; }
        }

        /// <summary>
        /// The format properties from here through SERIAL_DATA_FORMAT_UNIT each keep their own
        /// independent code. Setting one leaves the others unchanged.
        /// </summary>
        public ushort SERIAL_DATA_FORMAT_STATUS
        {
            get { return _serial_data_format_status; }
            set { _serial_data_format_status = value; }
        }

        public ushort SERIAL_DATA_FORMAT_READIN
        {
            get { return _serial_data_format_readin; }
            set { _serial_data_format_readin = value; }
        }

        public ushort SERIAL_DATA_FORMAT_PEAK
        {
            get { return _serial_data_format_peak; }
            set { _serial_data_format_peak = value; }
        }

        public ushort SERIAL_DATA_FORMAT_VALLEY
        {
            get { return _serial_data_format_valley; }
            set { _serial_data_format_valley = value; }
        }

        public ushort SERIAL_DATA_FORMAT_UNIT
        {
            get { return _serial_data_format_unit; }
            set { _serial_data_format_unit = value; }
        }

        public ushort SERIAL_LINE_FEED
        {
            get { return _serial_line_feed; }
            set { _serial_line_feed = value; }
        }

        public ushort SERIAL_SEPARATION_CHAR
        {
            get { return _serial_separation_char; }
            set { _serial_separation_char = value; }
        }

        /// <summary>
        /// Stored as given, so zero can mean either an assigned zero or a value that was never set.
        /// </summary>
        public ushort SERIAL_DEVICE_ADDRESS
        {
            get { return _serial_device_address; }
            set { _serial_device_address = value; }
        }

        public ushort SERIAL_MODBUS_MODE
        {
            get { return _serial_modbus_mode; }
            set { _serial_modbus_mode = value; }
        }

        /// <summary>
        /// Like every property before it, this reads and writes its field directly.
        /// </summary>
        public ushort SERIAL_MODBUS_EOF
        {
            get { return _serial_modbus_eof; }
            set { _serial_modbus_eof = value; }
        }
        #endregion
    }
}
