/*
 * Same layout as output 1, shifted by 96 to base 1120; the last member, at 1136, is named
 * OUTPUT_4_RETRAN_OUTPUT_28.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumOutputConfiguration_OUTPUT_4
    {
        OUTPUT_4_HW_TYPE = 1120,
        OUTPUT_4_MODE = 1121,
        OUTPUT_4_ON_OFF_ACTION = 1122,
        OUTPUT_4_SETPOINT = 1123,
        OUTPUT_4_PULSE_LENGTH = 1124,
        OUTPUT_4_ON_OFF_DEADBAND = 1126,
        OUTPUT_4_OUTPUT_RANGE = 1128,
        OUTPUT_4_RETRAN_READING_1 = 1130,
        OUTPUT_4_RETRAN_OUTPUT_1 = 1132,
        OUTPUT_4_RETRAN_READING_2 = 1134,
        OUTPUT_4_RETRAN_OUTPUT_28 = 1136
    }
}
