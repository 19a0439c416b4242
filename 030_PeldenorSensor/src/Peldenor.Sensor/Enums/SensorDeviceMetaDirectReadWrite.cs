/*
 * Access levels for direct metadata: none, read-only or read-write.
 */
namespace Peldenor.Sensor
{
    public enum SensorDeviceMetaDirectReadWrite
    {
        None,
        ReadOnly,
        ReadWrite
    }
}
