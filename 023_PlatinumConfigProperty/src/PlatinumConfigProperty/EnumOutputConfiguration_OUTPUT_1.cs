/*
 * Output 1 addresses based at 1024: four single-step fields up to 1027, then fields two apart from
 * 1028 to 1040.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumOutputConfiguration_OUTPUT_1
    {
        OUTPUT_1_HW_TYPE = 1024,
        OUTPUT_1_MODE = 1025,
        OUTPUT_1_ON_OFF_ACTION = 1026,
        OUTPUT_1_SETPOINT = 1027,
        OUTPUT_1_PULSE_LENGTH = 1028,
        OUTPUT_1_ON_OFF_DEADBAND = 1030,
        OUTPUT_1_OUTPUT_RANGE = 1032,
        OUTPUT_1_RETRAN_READING_1 = 1034,
        OUTPUT_1_RETRAN_OUTPUT_1 = 1036,
        OUTPUT_1_RETRAN_READING_2 = 1038,
        OUTPUT_1_RETRAN_OUTPUT_2 = 1040
    }
}
