/*
 * Decimal-point choices in reverse order: Float3 is 0 and Float0 is 3.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum DecimalPoint
    {
        Float3,
        Float2,
        Float1,
        Float0,
    }
}
