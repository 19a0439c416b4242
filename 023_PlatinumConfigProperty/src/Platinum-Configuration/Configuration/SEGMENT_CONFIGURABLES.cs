/*
 * Settings for one segment of a ramp/soak profile: ramp and soak times, event flags and soak
 * value.
 */
namespace Peldenor.Configuration.Platinum
{
    public class SEGMENT_CONFIGURABLES
    {
        public int SEGMENT { get; set; }
        /// <summary>
        /// RAMP_TIME and SOAK_TIME both default to 600000 when not set.
        /// </summary>
        public int RAMP_TIME { get; set; } = 600000;
        public bool RAMP_EVENT { get; set; }
        public int SOAK_TIME { get; set; } = 600000;
        public bool SOAK_EVENT { get; set; }
        public float SOAK_PROCESS_VALUE { get; set; } 
    }
    
}
