/*
 * Same layout as alarm 1 shifted by 32: base 1312, single-step fields to 1319, then fields two
 * apart from 1320 to 1332.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumAlarmConfiguration_Alarm_2
    {
        ALARM_STATE=1312,
        ALARM_2_TYPE = 1313,
        ALARM_2_MODE  = 1314,
        ALARM_2_DISPLAY_COLOR  = 1315,
        ALARM_2_HIGH_HIGH_MODE  = 1316,
        ALARM_2_LATCH_TYPE  = 1317,
        ALARM_2_CONTACT_CLOSURE_TYPE  = 1318,
        ALARM_2_POWER_ON_STATE  = 1319,
        ABSOLUTE_ALARM_2_LOW = 1320,
        ABSOLUTE_ALARM_2_HIGH = 1322,
        DEVIATION_ALARM_2_LOW = 1324,
        DEVIATION_ALARM_2_HIGH = 1326,
        ALARM_2_HIGH_HIGH_OFFSET = 1328,
        ALARM_2_ON_DELAY = 1330,
        ALARM_2_OFF_DELAY = 1332
    }
}
