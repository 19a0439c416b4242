/*
 * Declares an enum with two wire-count options, two and three.
 */
namespace Peldenor.CN6xx
{
    public enum CN6xxRTDWire
    {
        /// <summary>
        /// Value 0, so default(CN6xxRTDWire) is TWO_WIRE.
        /// </summary>
        TWO_WIRE,
        THREE_WIRE
    }
}
