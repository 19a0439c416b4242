using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Peldenor.UISupport
{
    /// <summary>
    /// Settings of the Device Manager and its device plug-ins (units, refresh rate, COM ports left out of the auto-scan),
    /// kept in sfglobal.json beside the exe (the same file and names as Peldenor.Sensor.PeldenorSFGlobalSettings).
    /// </summary>
    [DataContract]
    public class GlobalSettings
    {
        private const string settingFile = "sfglobal.json";

        private static GlobalSettings _instance;

        public static GlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GlobalSettings();
                    _instance.Complete();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The unit selected for each measurement type.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> UnitSelections { get; set; }

        [DataMember]
        public DisplayPreference DisplaySettings { get; set; }

        /// <summary>
        /// While true the workspace does not refresh the devices (set during long device operations). Not saved.
        /// </summary>
        public bool DeviceRefreshDataPause { get; set; }

        /// <summary>
        /// Whether the selected device lets the user pick units. Not saved.
        /// </summary>
        public bool DisplayUnitOptions { get; set; } = true;

        private static string FilePath
        {
            get { return Path.Combine(EnvUtil.GetCurrentExePath(), settingFile); }
        }

        public void LoadSettings()
        {
            GlobalSettings loaded = null;
            if (File.Exists(FilePath))
            {
                try
                {
                    loaded = JsonUtil.LoadFromJsonFile<GlobalSettings>(FilePath);
                }
                catch
                {
                    loaded = null;
                }
            }

            _instance = loaded ?? this;
            _instance.DisplayUnitOptions = true;
            _instance.Complete();
        }

        public void Save()
        {
            JsonUtil.SaveToJsonFile<GlobalSettings>(_instance, FilePath);
        }

        public DisplayPreference Clone(DisplayPreference preference)
        {
            if (preference == null)
                return new DisplayPreference();

            return new DisplayPreference
            {
                RefreshRate = preference.RefreshRate,
                ExcludedComPorts = new List<string>(preference.ExcludedComPorts ?? new List<string>())
            };
        }

        /// <summary>
        /// Puts every COM port back into the auto-scan.
        /// </summary>
        public void ClearComPort()
        {
            DisplaySettings?.ExcludedComPorts?.Clear();
        }

        // Fills what an old or missing file leaves out: a unit for each measurement type, a refresh rate, the port list.
        private void Complete()
        {
            if (UnitSelections == null)
                UnitSelections = new Dictionary<string, string>();
            foreach (UnitOption option in MeasurementUtil.Instance.TypeUnitOptions.Where(qq => !UnitSelections.ContainsKey(qq.MeasurementType)))
            {
                UnitSelections.Add(option.MeasurementType, option.SelectedUnit);
            }

            if (DisplaySettings == null)
                DisplaySettings = new DisplayPreference();
            if (DisplaySettings.RefreshRate <= 0)
                DisplaySettings.RefreshRate = 2000;
            if (DisplaySettings.ExcludedComPorts == null)
                DisplaySettings.ExcludedComPorts = new List<string>();
        }
    }

    [DataContract]
    [DisplayName("Display Settings")]
    public class DisplayPreference
    {
        [DataMember]
        [DisplayName("Refresh Rate")]
        [Description("How often the selected device is read, in milliseconds")]
        public int RefreshRate { get; set; } = 2000;

        [DataMember]
        [Browsable(false)]
        public List<string> ExcludedComPorts { get; set; } = new List<string>();
    }
}
