/*
 * Names three hardware-information selectors as consecutive signed 32-bit codes from 0 to 2.
 */
using System;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Global Constants
    /// </summary>
    public enum SmartSensor_HardwareInfo : Int32
    {
        SENSOR_DEFINITION_SELECT = 0,

        BLOCK_START = 1,

        OPERATING_TIME = 2,
    }
}
