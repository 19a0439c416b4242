/*
 * Holds two mutable doubles, T and V, compared by TimeValuePairComparer.
 */
namespace Peldenor.ZALVATIA.Datatool
{
    public class TimeValuePair
    {
        public double T { get; set; }
        public double V { get; set; }
    }

}
