/*
 * Holds the register index where broadcast ALL_ commands begin; Encode compares register numbers
 * against it.
 */
namespace Peldenor.ZWRec
{
    public class zwSeriesContants
    {
        public const int ALL_START_ADDRESS = 200;
    }
}
