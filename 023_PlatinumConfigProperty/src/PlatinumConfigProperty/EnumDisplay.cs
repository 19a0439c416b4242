/*
 * Display setting addresses, consecutive single steps from 584 to 588.
 */
namespace Peldenor.Configuration.Platinum
{
    
    public enum EnumDisplay
    {
        READING_DECIMAL_POSITION = 584,
        DISPLAY_UNITS = 585,
        DISPLAY_COLOR_NORMAL = 586,
        DISPLAY_BRIGHTNESS = 587,
        TIME_FORMAT = 588
    }
}
