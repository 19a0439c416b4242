/*
 * Serial baud rates numbered 0 to 9; each value is a position, not the rate.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum BaudRates
    {
        B300,
        B600,
        B1200,
        B2400,
        B4800,
        B9600,
        B19200,
        B38400,
        B57600,
        B115200
    }
}
