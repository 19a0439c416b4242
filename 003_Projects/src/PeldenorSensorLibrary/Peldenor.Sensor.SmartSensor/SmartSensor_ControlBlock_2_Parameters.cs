using Peldenor.Sensor;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Global Constants
    /// </summary>
    public enum SmartSensor_ControlBlock_2_Parameters : uint
    {
        /// <summary>
        /// Specifies the least significant bit of <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter. 
        /// </summary>
        KP_VARIABLE_SHIFT = 0,

        /// <summary>
        /// Specifies the bit-mask to be applied to extract the Kp variable out from <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter.
        /// </summary>
        KP_VARIABLE_MASK = 0x0000007F, // 7 bits

        /// <summary>
        /// Specifies the bit-mask to be applied to test the value of Kp variable when it is intended to become an SmartSensor independent variable.
        /// </summary>
        KP_VARIABLE_ENABLED = 0x00000080, // 1 bit

        /// <summary>
        /// Specifies the least significant bit of <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter. 
        /// </summary>
        KI_VARIABLE_SHIFT = 8,

        /// <summary>
        /// Specifies the bit-mask to be applied to extract the Ki variable out from <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter.
        /// </summary>
        KI_VARIABLE_MASK = 0x00007F00, // 7 bits

        /// <summary>
        /// Specifies the bit-mask to be applied to test the value of Ki variable when it is intended to become an SmartSensor independent variable.
        /// </summary>
        KI_VARIABLE_ENABLED = 0x00008000, // 1 bit

        /// <summary>
        /// Specifies the least significant bit of <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter. 
        /// </summary>
        KD_VARIABLE_SHIFT = 16,

        /// <summary>
        /// Specifies the bit-mask to be applied to extract the Kd variable out from <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter.
        /// </summary>
        KD_VARIABLE_MASK = 0x007F0000, // 7 bits

        /// <summary>
        /// Specifies the bit-mask to be applied to test the value of Kd variable when it is intended to become an SmartSensor independent variable.
        /// </summary>
        KD_VARIABLE_ENABLED = 0x00800000, // 1 bit

        /// <summary>
        /// Specifies the least significant bit of <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter. 
        /// </summary>
        RAMP_TIME_SHIFT = 24,

        /// <summary>
        /// Specifies the bit-mask to be applied to extract the Ramp Time variable out from <see cref="SmartSensor_AccessParameters.SmartSensor_ControlBlock_2"/> parameter.
        /// </summary>
        RAMP_TIME_MASK = 0x7F000000,

        /// <summary>
        /// Specifies the bit-mask to be applied to test the value of Ramp Time when it is intended to become an SmartSensor generated time in Measurement cycle.
        /// </summary>
        RAMP_TIME_OPT = 0x80000000
    }
}
