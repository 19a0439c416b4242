/*
 * Non-overlapping bit masks over bits 0 to 17; e.g. (value & POWER) >> 8 yields a 0 to 3 field.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum CONFIG_MASK: uint
    {
        DISPLAY_1 = 0x000F,
        DISPLAY_2 = 0x00F0,
        POWER     = 0x0300,
        BRAND     = 0x0C00,
        PACKAGE   = 0x7000,
        MODEL     = 0x38000,
    };
}
