/*
 * Addresses for alarm 1 settings based at 1280: single-step fields up to 1287, then fields spaced
 * two apart from 1288 to 1300.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumAlarmConfiguration_Alarm_1
    {
        ALARM_STATE = 1280,
        ALARM_1_TYPE = 1281,
        ALARM_1_MODE = 1282,
        ALARM_1_DISPLAY_COLOR = 1283,
        ALARM_1_HIGH_HIGH_MODE = 1284,
        ALARM_1_LATCH_TYPE = 1285,
        ALARM_1_CONTACT_CLOSURE_TYPE = 1286,
        ALARM_1_POWER_ON_STATE = 1287,
        ABSOLUTE_ALARM_1_LOW = 1288,
        ABSOLUTE_ALARM_1_HIGH = 1290,
        DEVIATION_ALARM_1_LOW = 1292,
        DEVIATION_ALARM_1_HIGH = 1294,
        ALARM_1_HIGH_HIGH_OFFSET = 1296,
        ALARM_1_ON_DELAY = 1298,
        ALARM_1_OFF_DELAY = 1300
    }
}
