/*
 * Display brightness levels numbered 0 (LOW) to 2 (HIGH).
 */
namespace Peldenor.Configuration.Platinum
{
    public enum Brightness
    {
        LOW,
        MEDIUM,
        HIGH
    }
}
