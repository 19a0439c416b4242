/*
 * Plain settings holder for a library name, image path and auto-scan flag, with no logic.
 */
using System.ComponentModel;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Property grids and designers show this name for the type.
    /// </summary>
    [DisplayName("Device Library")]
    public class DeviceLibrary
    {
        public string LibraryName { get; set; }

        public string ImagePath { get; set; }

        public bool AutoScan { get; set; }
    }
}
