/*
 * Holds a floating-point scale and an integer offset that are set once by the constructor and
 * afterwards only readable through getter-only properties.
 */
namespace Peldenor.Daq.Daq2401
{
    internal class CalibrationValues
    {
        double _scale;
        int _offset;

        internal CalibrationValues(double scale, int offset)
        {
            _scale = scale;
            _offset = offset;
        }

        internal double Scale
        {
            get { return _scale; }
        }

        internal int Offset
        {
            get { return _offset; }
        }
    }
}
