using System.Collections.Generic;
using Peldenor.Sensor;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// The unit selected for display per measurement type.
    /// </summary>
    public class DisplayUnits
    {
        public Dictionary<string, string> Selections { get; set; }

        /// <summary>
        /// Applies the selections to the global unit settings.
        /// </summary>
        public void Parse()
        {
            if (Selections == null)
            {
                return;
            }
            if (PeldenorSFGlobalSettings.Instance.UnitSelections == null)
            {
                PeldenorSFGlobalSettings.Instance.UnitSelections = new Dictionary<string, string>();
            }
            foreach (var pair in Selections)
            {
                PeldenorSFGlobalSettings.Instance.UnitSelections[pair.Key] = pair.Value;
            }
        }
    }
}
