/*
 * Describes one ramp/soak profile: its number, segment count, tracking and soak settings, and the
 * list of segments it contains.
 */
using System.Collections.Generic;

namespace Peldenor.Configuration.Platinum
{
    public class PROFILE_CONFIGURABLES
    {
        public int PROFILE_NUMBER { get; set; }
        public int SEGMENTS_PER_PROFILE { get; set; }
        public string TRACKING_TYPE { get; set; }
        public string SOAK_ACTION { get; set; }
        public int SOAK_LINK { get; set; }
        public IList<SEGMENT_CONFIGURABLES> SEGMENTS { get; set; }

        public PROFILE_CONFIGURABLES()
        {
            // The segment list starts empty, so callers can add segments without a null check.
            SEGMENTS = new List<SEGMENT_CONFIGURABLES>();
        }
    }
    
}
