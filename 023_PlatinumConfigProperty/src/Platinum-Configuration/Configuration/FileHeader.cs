/*
 * Plain metadata holder behind IFileHeader: the file path, the author, the device identity and
 * version strings for a configuration file.
 */
using System;
namespace Peldenor.Configuration.Platinum
{
    public class FileHeader : IFileHeader
    {
        public string FullPath { get; set; }
        /// <summary>
        /// Read-only and recomputed on every access, so it gives the current time and never a
        /// stored one.
        /// </summary>
        public DateTime? Datetime => DateTime.Now;
        public string Author { get; set; }
        public string DeviceID { get; set; }
        public string FirmwareVersion { get; set; }
        public string BootloaderVersion { get; set; }
        public string BaseoutputVersion { get; set; }
        public string SmartoutputVersion { get; set; }
        public string IsolatedtoutputVersion { get; set; }
        public string DisplayType { get; set; }
        public string ConfiguratorVersion { get; set; }
    }
}
