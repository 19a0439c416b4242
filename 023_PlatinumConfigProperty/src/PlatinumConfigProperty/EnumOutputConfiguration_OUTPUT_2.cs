/*
 * Same layout as output 1, shifted by 32 to base 1056: single-step fields to 1059, then fields two
 * apart from 1060 to 1072.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumOutputConfiguration_OUTPUT_2
    {
        OUTPUT_2_HW_TYPE = 1056,
        OUTPUT_2_MODE = 1057,
        OUTPUT_2_ON_OFF_ACTION = 1058,
        OUTPUT_2_SETPOINT = 1059,
        OUTPUT_2_PULSE_LENGTH = 1060,
        OUTPUT_2_ON_OFF_DEADBAND = 1062,
        OUTPUT_2_OUTPUT_RANGE = 1064,
        OUTPUT_2_RETRAN_READING_1 = 1066,
        OUTPUT_2_RETRAN_OUTPUT_1 = 1068,
        OUTPUT_2_RETRAN_READING_2 = 1070,
        OUTPUT_2_RETRAN_OUTPUT_2 = 1072
    }
}
