/*
 * Display color choices 0 to 4; unlike Display_Colors, NOCHANGE comes last here.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum DisplayColors
    {
        NODISPLAY,
        GREEN,
        RED,
        AMBER,
        NOCHANGE,
    }
}
