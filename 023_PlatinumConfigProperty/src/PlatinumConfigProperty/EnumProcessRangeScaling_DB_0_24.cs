/*
 * Scaling addresses based at 800: a manual/live selector, then reading/input pairs for manual then
 * live, two apart up to 816.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumProcessRangeScaling_DB_0_24
    {
        DB_0_24_MANUAL_LIVE = 800,
        DB_0_24_MANUAL_READING_1 = 802,
        DB_0_24_MANUAL_INPUT_1 = 804,
        DB_0_24_MANUAL_READING_2 = 806,
        DB_0_24_MANUAL_INPUT_2 = 808,
        DB_0_24_LIVE_READING_1 = 810,
        DB_0_24_LIVE_INPUT_1 = 812,
        DB_0_24_LIVE_READING_2 = 814,
        DB_0_24_LIVE_INPUT_2 = 816
    }
}
