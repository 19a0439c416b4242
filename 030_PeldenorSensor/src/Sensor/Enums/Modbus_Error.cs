/*
 * Modbus result codes: 0 is success, 1 to 11 are exceptions reported by the slave, and 64 upward
 * are errors detected locally.
 */
namespace Peldenor.Sensor
{
    public enum Modbus_Error
    {
        OK = 0,					// No error

        // errors reported by slave
        ILLEGAL_FUNCTION = 1,
        ILLEGAL_DATA_ADDRESS = 2,
        ILLEGAL_DATA_VALUE = 3,
        SERVER_DEVICE_FAILURE = 4,
        ACKNOWLEDGE = 5,
        SERVER_DEVICE_BUSY = 6,
        MEMORY_PARITY_ERROR = 8,
        GATEWAY_PATH_UNAVAILABLE = 10,
        GATEWAY_DEVICE_NO_RESPONSE = 11,
        /// <summary>
        /// Shares the value 11 with GATEWAY_DEVICE_NO_RESPONSE, so converting 11 to text can give
        /// either name.
        /// </summary>
        MAX_MODBUS_ERROR = 11,

        // errors processed by component 
        READ_FLUSH_ERROR = 64,
        CONNECTION_ERROR = 65,
        INVALID_START = 66,
        UNSUPPORTED_OBJECT = 67,
        EXCEEDED_LENGTH = 68,
        CRC_ERROR = 69,
        LRC_ERROR = 70,
        TIMEOUT_ERROR = 71
    }
}
