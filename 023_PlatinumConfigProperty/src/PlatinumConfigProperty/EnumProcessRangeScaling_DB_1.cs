/*
 * Same scaling layout based at 864: a manual/live selector, then manual and live reading/input
 * pairs two apart up to 880.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumProcessRangeScaling_DB_1
    {
        DB_1_MANUAL_LIVE = 864,
        DB_1_MANUAL_READING_1 = 866,
        DB_1_MANUAL_INPUT_1 = 868,
        DB_1_MANUAL_READING_2 = 870,
        DB_1_MANUAL_INPUT_2 = 872,
        DB_1_LIVE_READING_1 = 874,
        DB_1_LIVE_INPUT_1 = 876,
        DB_1_LIVE_READING_2 = 878,
        DB_1_LIVE_INPUT_2 = 880
    }
}
