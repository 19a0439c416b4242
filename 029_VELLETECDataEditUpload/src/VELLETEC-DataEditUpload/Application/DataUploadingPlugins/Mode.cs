/*
 * Names three cases: above, below, or out of range.
 */
namespace Peldenor.ZALVATIA.Datatool
{
    public enum Mode
    {
        Above,
        Below,
        OutOfRange
    }
}
