/*
 * Defines the zwSeries register indexes that pick command strings and decoders, plus bit fields of
 * a gateway control word. Single-device commands occupy 0x64 to 0x72. ALL_ commands start at 0xC8
 * (200), the same as ALL_START_ADDRESS, so Encode sends "ALL" as their target.
 */
namespace Peldenor.ZWRec
{
    #region Register Details
    /// <summary>
    /// DEVICE_MASK covers the low 7 bits and SUB_SELECT_MASK covers bits 12 to 14. The other
    /// members are single bits.
    /// </summary>
    public enum GATEWAY_CONTROL
    {
        DEVICE_MASK = 0x007F, // Mask for device selection
        ATTACH = 0x0080, // Attach/detach network
        QUERY_MODE = 0x0100, // Mode where the system will start querying for devices
        CONNECTION_STATUS = 0x0200, // Connection status of Jennic
        RESERVED_2 = 0x0400, // Reserved
        RESERVED_1 = 0x0800, // Reserved
        SUB_SELECT_MASK = 0x7000, // Mask for sub-selection
        HOST_SLAVE = 0x8000, // Host/slave selection
    }

    public enum zwSeriesRegisters
    {
        ZWREC_FIRMWARE = 0x00,
        ZWREC_RADIO = 0x01,

        READINGS = 0x64,
        FW_VERSION = 0x65,
        STATUS = 0x66,
        UPDATE_INTERVAL = 0x67,
        SET_INTERVAL = 0x68,
        BATTERY_VOLTAGE = 0x69,
        SIGNAL_STRENGTH = 0x6A,
        SIGNAL_QUALITY = 0x6B,
        NETWORK_ADDRESS = 0x6C,
        PARENT_ADDRESS = 0x6D,
        RESET = 0x6E,
        STAY_ON = 0x6F,
        NORMAL_OPERATION = 0x70,
        SET_NAME = 0x71,
        STATE = 0x72,

        /// <summary>
        /// From READINGS through NORMAL_OPERATION, each ALL_ value equals its single-device value
        /// plus 100. SET_NAME has no ALL_ form, so ALL_STATE comes right after ALL_NORMAL_OPERATION
        /// at 213.
        /// </summary>
        ALL_READINGS = 0XC8,            //200
        ALL_FW_VERSION = 0XC9,          //201
        ALL_STATUS = 0XCA,              //202
        ALL_UPDATE_INTERVAL = 0XCB,     //203
        ALL_SET_INTERVAL = 0XCC,        //204
        ALL_BATTERY_VOLTAGE = 0XCD,     //205
        ALL_SIGNAL_STRENGTH = 0XCE,     //206
        ALL_SIGNAL_QUALITY = 0XCF,      //207
        ALL_NETWORK_ADDRESS = 0xD0,     //208
        ALL_PARENT_ADDRESS = 0xD1,      //209
        ALL_RESET = 0xD2,               //210
        ALL_STAY_ON = 0xD3,             //211
        ALL_NORMAL_OPERATION = 0xD4,    //212
        ALL_STATE = 0xD5                //213    
    }
    #endregion
}
