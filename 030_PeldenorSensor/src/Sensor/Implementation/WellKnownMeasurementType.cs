/*
 * String constants naming measurement categories, each equal to its own identifier, so PH is "PH".
 * Being const, their values are compiled into calling code, so a changed value reaches other
 * assemblies only after they are rebuilt.
 */
namespace Peldenor.Sensor.Utils
{
    public class WellKnownMeasurementType
    {
        public const string Temperature = "Temperature";
        public const string Humidity = "Humidity";
        public const string Weight = "Weight";
        public const string Pressure = "Pressure";
        public const string PH = "PH";
        public const string Resistance = "Resistance";
        public const string Length = "Length";
        public const string Gas = "Gas";
        public const string Flow = "Flow";
        public const string Time = "Time";
        public const string Frequency = "Frequency";
        public const string Volume = "Volume";
        public const string Velocity = "Velocity";
        public const string Output = "Output";
        public const string Accelerometers = "Accelerometers";
        public const string Rotation = "Rotation";
    }
}
