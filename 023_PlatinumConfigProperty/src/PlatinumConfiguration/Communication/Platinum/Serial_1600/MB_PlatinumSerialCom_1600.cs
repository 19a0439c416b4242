/*
 * Serial option enums, absolute serial parameter addresses and offsets for a communication
 * register block.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum Record_Terminators { CR, CR_LF };

    public enum Field_Separators { SPACE, CR };

    public enum Protocol_Modes { PELDENOR, MODBUS };

    public enum Peldenor_Modes { COMMAND, CONTINUOUS };

    public enum Modbus_Modes { RTU, ASCII, PDU };

    public enum Parity_Types { None, Odd, Even };

    public enum MB_Serial_Parameters
    {
        /// <summary>
        /// SERIAL_MODE equals SERIAL_COMM (1616), so BAUD_RATE through STOPBITS are 1617 to 1620.
        /// </summary>
        SERIAL_MODE = 1616, BAUD_RATE, PARITY, DATABITS, STOPBITS
    };

    public enum MB_Comm_Registers
    {
        /// <summary>
        /// Offsets match EnumUSBControl from USB_BASE 1536: both skip 5, and 0x060D is 1536 +
        /// DEVICE_ADDRESS (13); COMM_REGISTER_SIZE 32 is the spacing of USB_BASE, ETHERNET_BASE and
        /// SERIAL_BASE.
        /// </summary>
        PROTOCOL = 0, RECOGNITION_CHAR,	PELDENOR_MODE,	ECHO_MODE, CONTINUOUS_RATE, CONT_STATUS = 6,
        CONT_READING, CONT_PEAK, CONT_VALLEY, CONT_UNITS, CONT_SEPARATOR, TERMINATOR,
        DEVICE_ADDRESS, MODBUS_MODE = 14, MODBUS_EOF, COMM_REGISTER_SIZE = 32
    };
}
