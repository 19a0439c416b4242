/*
 * Color codes with NO_CHANGE at 0, GREEN at 1, RED at 2.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum Display_Colors
    {
        NO_CHANGE = 0,
        RED = 2,
        GREEN = 1,
        AMBER = 3
    }
}
