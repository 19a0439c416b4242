/*
 * Same layout as output 1, shifted by 64 to base 1088: single-step fields to 1091, then fields two
 * apart from 1092 to 1104.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumOutputConfiguration_OUTPUT_3
    {
        OUTPUT_3_HW_TYPE = 1088,
        OUTPUT_3_MODE = 1089,
        OUTPUT_3_ON_OFF_ACTION = 1090,
        OUTPUT_3_SETPOINT = 1091,
        OUTPUT_3_PULSE_LENGTH = 1092,
        OUTPUT_3_ON_OFF_DEADBAND = 1094,
        OUTPUT_3_OUTPUT_RANGE = 1096,
        OUTPUT_3_RETRAN_READING_1 = 1098,
        OUTPUT_3_RETRAN_OUTPUT_1 = 1100,
        OUTPUT_3_RETRAN_READING_2 = 1102,
        OUTPUT_3_RETRAN_OUTPUT_2 = 1104
    }
}
