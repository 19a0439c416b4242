/*
 * Ordinal code for serial stop bits: 0 means one and 1 means two.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SmartInterfaceStopBits
    {
        One = 0,
        Two
    }
}
