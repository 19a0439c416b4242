/*
 * Lists pressure-device commands with implicit values, from READ_INPUT 0 through SHUNT 6.
 */
namespace Peldenor.Sensor
{
    public enum PressureDeviceRegisters
    {
        READ_INPUT,
        FW_VERSION,
        IIR_FILTER,
        MVG_FILTER,
        AVG,
        RATE,
        SHUNT
    }
}
