/*
 * User calibration offsets; SET_ICE_POINT and SET_TCAL_1_POINT take 1 and 2, the rest step by two
 * to 14, so from USER_CAL_BASE 592 they end at 606.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_UserCal_Registers
    {
        TCAL_TYPE = 0, SET_ICE_POINT, SET_TCAL_1_POINT, SET_TCAL_2_POINT_LOW = 4, SET_TCAL_2_POINT_HIGH = 6,
        TCAL_ICE_POINT_OFFSET = 8, TCAL_1_POINT_OFFSET = 10, TCAL_2_POINT_OFFSET = 12, TCAL_2_POINT_GAIN = 14
    };
}
