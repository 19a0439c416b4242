/*
 * State addresses 560 to 563 for outputs 1 to 4, then 564.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumOutputValues
    {
        OUTPUT_1_STATE = 560 ,
        OUTPUT_2_STATE = 561,
        OUTPUT_3_STATE = 562,
        OUTPUT_4_STATE = 563,
        DISPLAY_ALARM_CONTROL = 564
    }
}
