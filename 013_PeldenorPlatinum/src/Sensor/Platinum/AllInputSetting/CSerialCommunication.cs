/*
 * Holds five serial port line settings as plain ushort values: the 232/485 selection, baud rate,
 * parity, data bits and stop bits. Each property reads or writes its backing field directly, with
 * no range check.
 */
namespace Peldenor.Platinum
{
    public class CSerialCommunication
    {
        /// <summary>
        /// All five fields start at 0 until a caller assigns them.
        /// </summary>
        private ushort _serial_232_485;
        private ushort _serial_baud_rate;
        private ushort _serial_parity;
        private ushort _serial_databits;
        private ushort _serial_stopbits;

        #region Public Methods
        public ushort SERIAL_232_485
        {
            get { return _serial_232_485; }
            set { _serial_232_485 = value; }
        }
        public ushort SERIAL_BAUD_RATE
        {
            get { return _serial_baud_rate; }
            set { _serial_baud_rate = value; }
        }
        public ushort SERIAL_PARITY
        {
            get { return _serial_parity; }
            set { _serial_parity = value; }
        }
        public ushort SERIAL_DATABITS
        {
            get { return _serial_databits; }
            set { _serial_databits = value; }
        }
        public ushort SERIAL_STOPBITS
        {
            get { return _serial_stopbits; }
            set { _serial_stopbits = value; }
        }
        #endregion
    }
}
