/*
 * Defines the result codes, byte offsets and call contract for I2C sensor transfers. A caller
 * names a channel and a device address, then moves either one typed value boxed in an object or a
 * raw byte block, and reads the outcome from an I2C_ERRORS value.
 */
using System.Runtime.Remoting.Messaging;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor.SmartSensor
{

    /// <summary>
    /// NO_ERROR is 0 and the later codes count up from 1, so any non-zero result is one of the
    /// listed error cases.
    /// </summary>
    public enum I2C_ERRORS
    {
        UN_DEFINED_ERROR = -1,
        NO_ERROR = 0,
        NO_CONNECTION,
        READ_TIMEOUT,
        INVALID_READ_LENGTH,
        WRITE_TIMEOUT,
        INVALID_WRITE_LENGTH,
        INVALID_DATA_TYPE,
        INVALID_WRITE_RESPONSE,
        WRITE_ERROR,
        INVALID_LENGTH,
        MODBUS_RESPONSE_ERROR,
        I2C_DEVICE_ERROR,
    }

    public enum I2C_Sensor_Calibration
    {
        GAIN = 0,
        OFFSET = 4,
    }

    public enum I2C_Sensor_Definitions
    {
        SENSORTYPE = 0,
        /// <summary>
        /// 8 Bit 
        /// </summary>
        DATAFORMATTYPE = 1,
        /// <summary>
        /// 8 Bit
        /// </summary>
        SENSOR_CONFIG = 2,
        /// <summary>
        /// 8 Bit 
        /// </summary>
        SENSOR_DEVICE = 3,
        /// <summary>
        /// 16 Bit 
        /// </summary>
        SENSORUNITS = 4,
    }

    public interface II2CInterface
    {
        /// <summary>
        /// The typed overloads pass the value by ref as object, while the byte-array overloads use
        /// an out or plain array, so the ref/out keyword and the fourth parameter's type choose the
        /// overload.
        /// </summary>
        I2C_ERRORS Read(int Channel, int Address, int index, I2C_Datatypes I2C_Type, ref object Result, int length = 0);
        I2C_ERRORS Write(int Channel, int Address, int index, I2C_Datatypes I2C_Type, ref object dataIn, int length = 0);
        I2C_ERRORS Read(int Channel, int Address, int register, int length, out byte[] data);
        I2C_ERRORS Write(int Channel, int Address, int register, int length, byte[] data);
        CommParams GetCommParams();
    }
}
