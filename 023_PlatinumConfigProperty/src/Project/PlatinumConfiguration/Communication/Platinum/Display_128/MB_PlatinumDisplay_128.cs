/*
 * Consecutive display register offsets 0 to 7; from DISPLAY_BASE 584 they end at 591.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Display_Registers
    {
        DECIMAL_POINTS = 0, UNITS = 1, COLOR = 2, BRIGHTNESS = 3, TIME_FORMAT = 4, ALARM_CONTROL = 5, ROUND = 6,
        LAST_RESULT = 7
    };
}
