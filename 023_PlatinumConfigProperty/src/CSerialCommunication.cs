/*
 * Holds five serial-line settings as plain 16-bit values, each behind a get/set property with no
 * validation or side effects. A new instance starts with all five at zero.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public class CSerialCommunication
    {
        private UInt16 _serial_232_485;

        public UInt16 SERIAL_232_485
        {
            get { return _serial_232_485; }
            set { _serial_232_485 = value; }
        }

        private UInt16 _serial_baud_rate;

        /// <summary>
        /// Only 0 to 65535 fit here; a larger number cast in unchecked code wraps, so (UInt16)65536
        /// stores 0.
        /// </summary>
        public UInt16 SERIAL_BAUD_RATE
        {
            get { return _serial_baud_rate; }
            set { _serial_baud_rate = value; }
        }

        private UInt16 _serial_parity;

        public UInt16 SERIAL_PARITY
        {
            get { return _serial_parity; }
            set { _serial_parity = value; }
        }

        private UInt16 _serial_databits;

        public UInt16 SERIAL_DATABITS
        {
            get { return _serial_databits; }
            set { _serial_databits = value; }
        }

        private UInt16 _serial_stopbits;

        public UInt16 SERIAL_STOPBITS
        {
            get { return _serial_stopbits; }
            set { _serial_stopbits = value; }
        }

    }
}
