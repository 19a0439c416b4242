/*
 * Keeps USB communication settings as fifteen plain values: fourteen UInt16 codes and one float
 * period. They follow the same order as CEthernetControl, except that the separation character
 * comes before the line feed. Each property stores and returns its own field directly with no
 * checks, so values start at zero and can be set in any order.
 */
namespace Peldenor.Platinum
{
    using System;

    public class CUSBControl
    {
        private UInt16 _usb_protocol;
        /// <summary>
        /// Stored as UInt16, so a character needs an explicit cast; for example, (UInt16)'A' stores
        /// 65.
        /// </summary>
        private UInt16 _usb_recognition_character;
        private UInt16 _usb_data_flow;
        private UInt16 _usb_echo_mode;
        /// <summary>
        /// The one float in the class, named with PERIOD in full where the Ethernet class uses
        /// PERIO. Any float is accepted, including negative values and NaN.
        /// </summary>
        private float _usb_continuous_data_period;
        /// <summary>
        /// The five data format values are independent codes with no combined check.
        /// </summary>
        private UInt16 _usb_data_format_status;
        private UInt16 _usb_data_format_reading;
        private UInt16 _usb_data_format_peak;
        private UInt16 _usb_data_format_valley;
        private UInt16 _usb_data_format_unit;
        private UInt16 _usb_separation_char;
        private UInt16 _usb_line_feed;
        /// <summary>
        /// Accepts any value from 0 to 65535; no address range is enforced here.
        /// </summary>
        private UInt16 _usb_device_address;
        private UInt16 _usb_modbus_mode;
        /// <summary>
        /// Named EOL here where CEthernetControl uses EOF, so code that copies settings between the
        /// two classes cannot match this pair by name.
        /// </summary>
        private UInt16 _usb_modbus_eol;

        public UInt16 USB_PROTOCOL
        {
            get { return _usb_protocol; }
            set { _usb_protocol = value; }
        }

        public UInt16 USB_RECOGNITION_CHARACTER
        {
            get { return _usb_recognition_character; }
            set { _usb_recognition_character = value; }
        }

        public UInt16 USB_DATA_FLOW
        {
            get { return _usb_data_flow; }
            set { _usb_data_flow = value; }
        }

        public UInt16 USB_ECHO_MODE
        {
            get { return _usb_echo_mode; }
            set { _usb_echo_mode = value; }
        }

        public float USB_CONTINUOUS_DATA_PERIOD
        {
            get { return _usb_continuous_data_period; }
            set { _usb_continuous_data_period = value; }
        }

        public UInt16 USB_DATA_FORMAT_STATUS
        {
            get { return _usb_data_format_status; }
            set { _usb_data_format_status = value; }
        }

        public UInt16 USB_DATA_FORMAT_READING
        {
            get { return _usb_data_format_reading; }
            set { _usb_data_format_reading = value; }
        }

        public UInt16 USB_DATA_FORMAT_PEAK
        {
            get { return _usb_data_format_peak; }
            set { _usb_data_format_peak = value; }
        }

        public UInt16 USB_DATA_FORMAT_VALLEY
        {
            get { return _usb_data_format_valley; }
            set { _usb_data_format_valley = value; }
        }

        public UInt16 USB_DATA_FORMAT_UNIT
        {
            get { return _usb_data_format_unit; }
            set { _usb_data_format_unit = value; }
        }

        public UInt16 USB_SEPARATION_CHAR
        {
            get { return _usb_separation_char; }
            set { _usb_separation_char = value; }
        }

        public UInt16 USB_LINE_FEED
        {
            get { return _usb_line_feed; }
            set { _usb_line_feed = value; }
        }

        public UInt16 USB_DEVICE_ADDRESS
        {
            get { return _usb_device_address; }
            set { _usb_device_address = value; }
        }

        public UInt16 USB_MODBUS_MODE
        {
            get { return _usb_modbus_mode; }
            set { _usb_modbus_mode = value; }
        }

        public UInt16 USB_MODBUS_EOL
        {
            get { return _usb_modbus_eol; }
            set { _usb_modbus_eol = value; }
        }
    }
}
