/*
 * Two command kinds, fixed at 0 and 1 by explicit values.
 */
namespace Peldenor.Sensor
{
    public enum CommandType
    {
        RAMOnlyUpdate = 0,
        NVMWithUpdate = 1
    }
}
