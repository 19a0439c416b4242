/*
 * Names device kinds as consecutive signed 32-bit codes from 0 to 8.
 */
using System;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Global Constants
    /// </summary>
    public enum SmartSensor_Devices : Int32
    {
        NULL = 0,

        FILE = 1,

        ADC = 2,

        SHT75 = 3,

        TMP275 = 4,

        MS8607 = 5,

        TSL4531 = 6,

        MS5534 = 7,

        MLX90614 = 8,

        /// <summary>
        /// Sits apart at 128.
        /// </summary>
        CONFIGURABLE = 128
    }
}
