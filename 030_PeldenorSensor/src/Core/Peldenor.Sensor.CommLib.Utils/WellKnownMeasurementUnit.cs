namespace Peldenor.Sensor.Utils
{
    /// <summary>
    /// <para>
    /// Define constants for Measurement Unit
    /// </para>
    /// </summary>
    public class WellKnownMeasurementUnit 
    {
        /// <summary>
        /// Const value is compiled into callers; changing it requires rebuilding them.
        /// </summary>
        public const string UNKNOWN = "Unknow";
    }
}
