/*
 * Status codes for Modbus exchanges: values up to MAX_MODBUS_ERROR are the protocol's exception
 * codes (1 to 11, with 7 and 9 unnamed), and values from 0x40 up are local transport and framing
 * failures numbered 0x40 to 0x47.
 */
namespace Peldenor.Configuration.SmartSensor
{
    enum Modbus_Status
    {
        OK = 0,
        ILLEGAL_FUNCTION,
        ILLEGAL_DATA_ADDRESS,
        ILLEGAL_DATA_VALUE,
        SERVER_DEVICE_FAILURE,
        ACKNOWLEDGE,
        SERVER_DEVICE_BUSY,
        MEMORY_PARITY_ERROR = 8,
        GATEWAY_PATH_UNAVAILABLE = 10,
        GATEWAY_DEVICE_NO_RESPONSE,
        MAX_MODBUS_ERROR = GATEWAY_DEVICE_NO_RESPONSE,

        READ_FLUSH_ERROR = 0x40,
        CONNECTION_ERROR,
        INVALID_START,
        UNSUPPORTED_OBJECT,
        EXCEEDED_LENGTH,
        CRC_ERROR,
        LRC_ERROR,
        TIMEOUT_ERROR
    }
}
