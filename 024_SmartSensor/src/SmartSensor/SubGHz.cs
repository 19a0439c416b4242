/*
 * Sub-GHz band selection numbered 0 to 2, from the highest frequency down.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SubGHz
    {
        MHz915 = 0,
        MHz818,
        MHz416
    }
}
