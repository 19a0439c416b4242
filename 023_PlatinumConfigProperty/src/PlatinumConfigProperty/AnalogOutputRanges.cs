/*
 * Analog output ranges, two voltage then three current, implicitly numbered 0 to 4.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum AnalogOutputRanges
    {
        v0_10,
        v0_5,
        mA0_20,
        mA4_20,
        mA0_24,
    }
}
