/*
 * Absolute serial parameter addresses; 0x0650 is 1616, equal to MB_Serial_Parameters.SERIAL_MODE.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumSerialCommunication
    {
        SERIAL_232_485 = 0x0650, SERIAL_BAUD_RATE, SERIAL_PARITY, SERIAL_DATABITS, SERIAL_STOPBITS
    }
}
