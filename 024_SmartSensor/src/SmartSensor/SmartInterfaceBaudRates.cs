/*
 * Ordinal serial baud rate codes, from 0 for 9600 up to 3 for 115200.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SmartInterfaceBaudRates
    {
        B9600 = 0,
        B19200,
        B38400,
        B115200
    }
}
