/*
 * Classifies a smart device as a connection interface, a general device, or unknown.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SmartDeviceType
    {
        ConnectionInterface = 0,
        General,
        Unknown
    }
}
