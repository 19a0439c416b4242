/*
 * Holds the header and the per-object entries of an exported configuration. ConfigurationHeader is
 * a view model whose ToString writes the header as "%"-prefixed lines, each label and value
 * separated by two tabs. ConfigurationEntity groups the ImportExportItemFields of one exported
 * object under an index and a category.
 */
using System;
using System.Collections.Generic;

namespace Peldenor.UISupport
{
    public class ConfigurationHeader : ViewModel
    {
        public string DeviceName { get; set; }

        public Version CoreVersion { get; set; }

        /// <summary>
        /// Throws when CoreVersion is null, so CoreVersion must be set before a view reads this
        /// text.
        /// </summary>
        public string CoreVersionDisplay
        {
            get { return CoreVersion.ToString(); }
        }

        public Version FirmwareVersion { get; set; }

        public string HardwareVersion { get; set; }

        public int HardwareType { get; set; }

        public Version ConfigurationVersion { get; set; }
        private string _fullPath;
        /// <summary>
        /// Only FullPath and Author go through SetProperty and raise change notifications; the
        /// other properties are plain auto-properties.
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
            set { SetProperty(ref _fullPath, value); }
        }

        private string _author;
        public string Author
        {
            get { return _author; }
            set { SetProperty(ref _author, value); }
        }

        /// <summary>
        /// Reads the clock on every access, so the header text carries the moment ToString runs.
        /// </summary>
        public DateTime? Datetime
        {
            get { return DateTime.Now; }
        }

        public override int GetHashCode()
        {
            return DeviceName.GetHashCode() ^ ConfigurationVersion.GetHashCode() ^ Datetime.GetHashCode();
        }

        public override string ToString()
        {
            return "%" + DeviceName + "\r\n" + "%Full Path" + "\t\t" + FullPath + "\r\n" + "%Configuration Version" + "\t\t" + ConfigurationVersion.ToString() + "\r\n" + "%Hardware Version" + "\t\t" + this.CoreVersion.ToString() + "\r\n" + "%Author" + "\t\t" + Author + "\r\n" + "%DateTime" + "\t\t" + Datetime;
        }
    }

    public class ConfigurationEntity
    {
        public int Index { get; set; }
        public ImportExportCategory ImportExportCategory { get; set; }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        public IList<ImportExportItemFields> Items { get; set; }
    }
}
