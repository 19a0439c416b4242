/*
 * Root object of a Platinum configuration file. It groups the header, three name/value lists for
 * configuration, tuning and simulator settings, and the ramp/soak control block and profiles.
 */
using System.Collections.Generic;

namespace Peldenor.Configuration.Platinum
{
    public class PlatinumConfigurationFile : IConfigurationFile
    {
        public IFileHeader HEADER { get; set; }
        public IList<ScalarConfigurable> CONFIGURATION { get; set; }
        public IList<ScalarConfigurable> TUNING { get; set; }
        public IList<ScalarConfigurable> SIMULATOR { get; set; }
        public RAMPSOAK_CONTROL_CONFIGURABLES RAMPSOAK_CONTROL { get; set; }
        public IList<PROFILE_CONFIGURABLES> RAMPSOAK_PROFILES { get; set; }

        /// <summary>
        /// Starts as a fixed default label, which callers may overwrite.
        /// </summary>
        public string ConfigurationType { get; set; } = "Platinum Configuration";

        public PlatinumConfigurationFile()
        {
            // Every member starts as an empty object or list, so a new instance can be filled in
            // without null checks.
            HEADER = new FileHeader();
            CONFIGURATION = new List<ScalarConfigurable>();
            TUNING = new List<ScalarConfigurable>();
            SIMULATOR = new List<ScalarConfigurable>();
            RAMPSOAK_CONTROL = new RAMPSOAK_CONTROL_CONFIGURABLES();
            RAMPSOAK_PROFILES = new List<PROFILE_CONFIGURABLES>();
        }
    }
}
