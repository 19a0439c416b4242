/*
 * Lists the register addresses the smart sensor device reads and writes for firmware, channel
 * count, runtime names, measurement types and units.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.SmartSensor
{
    internal enum DeviceRegisters : int
    {
        FIRMWARE_VERSION = 61442,
        NUMBEROFIO = 61453,
        BASE_REG_DEVICE_RUNTIME_NAME = 61552,
        BASE_REG_CHANNEL_RUNTIME_NAME = 63232,
        BASE_REG_MEASUREMENT = 61488,
        BASE_REG_MEASUREMENT_UNITS = 61490,
    }
}
