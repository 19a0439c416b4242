/*
 * Single-bit system flags packed into a 16-bit interface word; callers can OR them together.
 */
namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Bits 0x0004, 0x0008, 0x0080 and 0x0100 are unassigned here.
    /// </summary>
    public enum SS_Interface_Sys_Flags: ushort
    {
        INTR_PROCESS_MODE  =  0x0001,
        INTR_NOTIFY_MODE   =  0x0002,
        VERBOSE_MODE       =  0x0010,
        HEX_FORMAT         =  0x0020,
        CLI_MODE_ENABLED   =  0x0040,
        FACTORY_RESET      =  0x0200,
        DEVICE_RESET       =  0x0400,
        CLEAR_STATS        =  0x1000,
        BOOT_MODE          =  0x4000
    }
}
