/*
 * Holds the USB-channel settings as plain mutable values, each stored in its own private field
 * behind a get/set property. No property reads or affects another, and nothing is validated, so
 * values are read back exactly as written. No constructor is shown, so a new instance has every
 * UInt16 at 0 and the continuous-data period at 0.0f. The members follow the Ethernet class
 * closely, with the same types for each matching setting.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public class CUSBControl
    {
        /// <summary>
        /// Every UInt16 property here takes 0 to 65535 unchecked; a larger int cast in unchecked
        /// code wraps, so (UInt16)70000 stores 4464.
        /// </summary>
        private UInt16 _usb_protocol;

        public UInt16 USB_PROTOCOL
        {
            get { return _usb_protocol; }
            set { _usb_protocol = value; }
        }

        private UInt16 _usb_recognition_character;

        public UInt16 USB_RECOGNITION_CHARACTER
        {
            get { return _usb_recognition_character; }
            set { _usb_recognition_character = value; }
        }

        private UInt16 _usb_data_flow;

        public UInt16 USB_DATA_FLOW
        {
            get { return _usb_data_flow; }
            set { _usb_data_flow = value; }
        }

        private UInt16 _usb_echo_mode;

        public UInt16 USB_ECHO_MODE
        {
            get { return _usb_echo_mode; }
            set { _usb_echo_mode = value; }
        }

        /// <summary>
        /// The only float in the class holds about seven significant digits, so 0.1f reads back as
        /// 0.100000001490116; NaN and infinity are stored without complaint.
        /// </summary>
        private float _usb_continuous_data_period;

        public float USB_CONTINUOUS_DATA_PERIOD
        {
            get { return _usb_continuous_data_period; }
            set { _usb_continuous_data_period = value; }
        }

        private UInt16 _usb_data_format_status;

        public UInt16 USB_DATA_FORMAT_STATUS
        {
            get { return _usb_data_format_status; }
            set { _usb_data_format_status = value; }
        }

        private UInt16 _usb_data_format_reading;

        public UInt16 USB_DATA_FORMAT_READING
        {
            get { return _usb_data_format_reading; }
            set { _usb_data_format_reading = value; }
        }

        private UInt16 _usb_data_format_peak;

        public UInt16 USB_DATA_FORMAT_PEAK
        {
            get { return _usb_data_format_peak; }
            set { _usb_data_format_peak = value; }
        }

        private UInt16 _usb_data_format_valley;

        public UInt16 USB_DATA_FORMAT_VALLEY
        {
            get { return _usb_data_format_valley; }
            set { _usb_data_format_valley = value; }
        }

        private UInt16 _usb_data_format_unit;

        public UInt16 USB_DATA_FORMAT_UNIT
        {
            get { return _usb_data_format_unit; }
            set { _usb_data_format_unit = value; }
        }

        /// <summary>
        /// The separation and line-feed settings are independent fields, so setting them in either
        /// order leaves the same state.
        /// </summary>
        private UInt16 _usb_separation_char;

        public UInt16 USB_SEPARATION_CHAR
        {
            get { return _usb_separation_char; }
            set { _usb_separation_char = value; }
        }

        private UInt16 _usb_line_feed;

        public UInt16 USB_LINE_FEED
        {
            get { return _usb_line_feed; }
            set { _usb_line_feed = value; }
        }

        /// <summary>
        /// No range is applied to the address, so 0 and 65535 are stored like any other value.
        /// </summary>
        private UInt16 _usb_device_address;

        public UInt16 USB_DEVICE_ADDRESS
        {
            get { return _usb_device_address; }
            set { _usb_device_address = value; }
        }

        private UInt16 _usb_modbus_mode;

        public UInt16 USB_MODBUS_MODE
        {
            get { return _usb_modbus_mode; }
            set { _usb_modbus_mode = value; }
        }

        private UInt16 _usb_modbus_eol;

        public UInt16 USB_MODBUS_EOL
        {
            get { return _usb_modbus_eol; }
            set { _usb_modbus_eol = value; }
        }

    }
}
