/*
 * Holds two independently settable doubles as a plain pair, without any validation.
 */
namespace Peldenor.Datatool
{
    public class TimeValuePair
    {
        public double T { get; set; }
        public double V { get; set; }
    }
}
