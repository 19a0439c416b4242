/*
 * Alarm modes 0 to 3: ABSOLUTE, or one of three deviation references.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum AlarmModes
    {
        ABSOLUTE = 0,
        DEVIATION_SP1 = 1,
        DEVIATION_SP2 = 2,
        DEVIATION_CSPT = 3
    }
}
