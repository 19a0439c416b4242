/*
 * Same scaling layout based at 832: a manual/live selector, then manual and live reading/input
 * pairs two apart up to 848.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumProcessRangeScaling_DB_10
    {
        DB_10_MANUAL_LIVE = 832,
        DB_10_MANUAL_READING_1 = 834,
        DB_10_MANUAL_INPUT_1 = 836,
        DB_10_MANUAL_READING_2 = 838,
        DB_10_MANUAL_INPUT_2 = 840,
        DB_10_LIVE_READING_1 = 842,
        DB_10_LIVE_INPUT_1 = 844,
        DB_10_LIVE_READING_2 = 846,
        DB_10_LIVE_INPUT_2 = 848
    }
}
