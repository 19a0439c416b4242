/*
 * Ordinal code for serial data bits: 0 means seven and 1 means eight.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SmartInterfaceDataBits
    {
        Bit7 = 0,
        Bit8
    }
}
