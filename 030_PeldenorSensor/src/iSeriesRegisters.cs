/*
 * Lists commands to read inputs, setpoints and peak or valley values and to toggle alarms and
 * standby, implicitly valued READ_INPUT 0 through DISABLE_STANDBY 14.
 */
namespace Peldenor.Sensor
{
    public enum iSeriesRegisters
    {
        READ_INPUT ,
        FW_VERSION,
        STATUS,
        READ_SETPOINT_1,
        READ_SETPOINT_2,
        READ_PEAK_VALUE,
        READ_VALLEY_VALUE,
        RESET,
        DISABLE_ALARM_1,
        DISABLE_ALARM_2,
        ENABLE_ALARM_1,
        ENABLE_ALARM_2,
        ALARM_STATUS,
        ENABLE_STANDBY,
        DISABLE_STANDBY
    }
}
