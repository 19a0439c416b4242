/*
 * Holds a gain, offset and target unit for a conversion; the parameterless constructor sets gain 1
 * and offset 0 and leaves TargetUnit at its default.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor.Utils
{
    public class UnitTransParam
    {
        public float Offset; //offset
        public float Gain; //Gain
        public MeasurementUnits TargetUnit;
        public UnitTransParam() 
        { 
            Offset = 0;
            Gain = 1;
        }
        public UnitTransParam(float gain, float offset, MeasurementUnits target) 
        { 
            Offset = offset;
            Gain = gain;
            TargetUnit = target;
        }

    }
}
