/*
 * Serial data bit options; Bit7 is 0 and Bit8 is 1, as positions.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum DataBits
    {
        Bit7,
        Bit8
    }
}
