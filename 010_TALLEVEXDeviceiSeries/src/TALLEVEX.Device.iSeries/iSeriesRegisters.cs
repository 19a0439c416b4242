/*
 * Integer register IDs that the encoder switches on and that pull-table descriptors store in
 * Register; STATUS has no decoding case.
 */
namespace Peldenor.iSeries
{
    public enum iSeriesRegisters : int
    {
        READ_INPUT = 0,
        FW_VERSION = 1,
        STATUS = 2,
        READ_SETPOINT_1 = 3,
        READ_SETPOINT_2 = 4,
        READ_PEAK_VALUE = 5,
        READ_VALLEY_VALUE = 6,
        RESET = 7,
        DISABLE_ALARM_1 = 8,
        DISABLE_ALARM_2 = 9,
        ENABLE_ALARM_1 = 10,
        ENABLE_ALARM_2 = 11,
        ALARM_STATUS = 12,
        ENABLE_STANDBY = 13,
        DISABLE_STANDBY = 14,
    }
}
