/*
 * Holds the ramp/soak control settings: current profile, mode text and selected profile.
 */
namespace Peldenor.Configuration.Platinum
{
    public class RAMPSOAK_CONTROL_CONFIGURABLES
    {
        public int CURRENT_PROFILE { get; set; }
        public string RAMP_SOAK_MODE { get; set; }
        public int PROFILE_SELECT { get; set; }
    }
    
}
