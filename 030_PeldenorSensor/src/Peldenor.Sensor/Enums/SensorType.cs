/*
 * Byte-backed sensor type holding only Auto at 0 and Unknown at 255.
 */
namespace Peldenor.Sensor
{
    public enum SensorType : byte
    {
        Auto,
        Unknown = 0xFF
    }
}
