/*
 * Alarm latch options numbered 0 to 3, with UNLATCH at zero.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum AlarmLatchType
    {
        UNLATCH = 0,
        LATCH,
        LATCH_REMOTE,
        LATCH_EITHER
    }
}
