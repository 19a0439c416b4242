/*
 * Scaling layout based at 768; the four range blocks sit 32 apart at 768, 800, 832 and 864, each
 * running nine entries two apart.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumProcessRangeScaling_DB_4_20
    {
        DB_4_20_MANUAL_LIVE = 768,
        DB_4_20_MANUAL_READING_1 = 770,
        DB_4_20_MANUAL_INPUT_1 = 772,
        DB_4_20_MANUAL_READING_2 = 774,
        DB_4_20_MANUAL_INPUT_2 = 776,
        DB_4_20_LIVE_READING_1 = 778,
        DB_4_20_LIVE_INPUT_1 = 780,
        DB_4_20_LIVE_READING_2 = 782,
        DB_4_20_LIVE_INPUT_2 = 784
    }
}
