/*
 * End actions numbered 0 to 2: STOP, HOLD, then LINK.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EndActions
    {
        STOP,
        HOLD,
        LINK
    }
}
