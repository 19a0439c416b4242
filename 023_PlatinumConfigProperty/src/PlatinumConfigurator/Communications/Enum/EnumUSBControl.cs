/*
 * Absolute USB communication addresses from 0x0600, which is 1536, USB_BASE.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumUSBControl
    {
        USB_PROTOCOL =                  0x0600,
        USB_RECOGNITION_CHARACTER =     0x0601,
        USB_DATA_FLOW =                 0x0602,
        USB_ECHO_MODE =                 0x0603,
        USB_CONTINUOUS_DATA_PERIOD =    0x0604,

        /// <summary>
        /// 0x0605 is skipped, like offset 5 in MB_Comm_Registers; the low byte is the offset, so
        /// 0x060D is 1536 + DEVICE_ADDRESS (13).
        /// </summary>
        USB_DATA_FORMAT_STATUS =        0x0606,
        USB_DATA_FORMAT_READING =       0x0607,
        USB_DATA_FORMAT_PEAK =          0x0608,
        USB_DATA_FORMAT_VALLEY =        0x0609,
        USB_DATA_FORMAT_UNIT =          0x060A,
        USB_SEPARATION_CHAR =           0x060B,
        USB_LINE_FEED =                 0x060C,
        USB_DEVICE_ADDRESS =            0x060D,
        USB_MODBUS_MODE =               0x060E,
        USB_MODBUS_EOL =                0x060F
    }
}
