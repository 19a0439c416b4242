/*
 * Alarm trigger types coded 0 to 4, with OFF at zero.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum AlarmTypes
    {
        OFF = 0,
        ABOVE = 1,
        BELOW = 2,
        HI_LOW = 3,
        BAND = 4
    }
}
