using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Only [DataMember] members are persisted. DeviceRefreshDataPause and DisplayUnitOptions reset
    /// on each load.
    /// </summary>
    [DataContract]
    public class PeldenorSFGlobalSettings
    {
        private const string settingFile = "sfglobal.json";

        /// <summary>
        /// The shared instance is created lazily on first access, with no lock.
        /// </summary>
        private static PeldenorSFGlobalSettings _instance;

        [Browsable(false)]
        public static PeldenorSFGlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PeldenorSFGlobalSettings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// When the file exists, the loaded object replaces Instance and this object is left
        /// untouched. When it does not exist, this object is filled in place. Call this on Instance
        /// so both paths affect the same object.
        /// </summary>
        public void LoadSettings()
        {
            string file = System.IO.Path.Combine(EnvUtil.GetCurrentExePath(), settingFile);
            if (File.Exists(file))
            {
                try
                {
                    _instance = JsonUtil.LoadFromJsonFile<PeldenorSFGlobalSettings>(file);
                    // Defaults are built only when the file lacks UnitSelections, and that also
                    // creates DisplaySettings. If the file has UnitSelections but no
                    // DisplaySettings, the next line throws, and the catch replaces everything
                    // with defaults.
                    if (_instance.UnitSelections==null)
                    {
                        InitializeDisplaySettings(_instance);
                    }
                    // Zero is treated as unset and replaced with the same 2000 ms default as the
                    // DisplaySettings constructor.
                    if (_instance.DisplaySettings.RefreshRate == 0)
                    {
                        _instance.DisplaySettings.RefreshRate = 2000;
                    }
                }
                catch
                {
                    // Any read or parse failure discards the file's contents for this run. The
                    // file itself is not rewritten here.
                    _instance = new PeldenorSFGlobalSettings();
                    InitializeDisplaySettings(_instance);
                }
            }
            else
            {
                //the unit selection should always be defined
                //there will be at least one unit option defined for each measurement, 
                //usually 2: celsius and farenheit
                InitializeDisplaySettings(this);
            }
        }



        /// <summary>
        /// Writes the shared instance, which is not necessarily this object.
        /// </summary>
        public void Save()
        {

            string file=System.IO.Path.Combine(EnvUtil.GetCurrentExePath(), settingFile);

            JsonUtil.SaveToJsonFile<PeldenorSFGlobalSettings>(_instance , file);

        }

        /// <summary>
        /// a dictionary of selected unit for each measurement type.  
        /// we use the measurement type as a key; there shouldn't be
        /// more than one unit selection for each measurement type.
        /// </summary>
        [DataMember()]
        public Dictionary<string, string> UnitSelections { get; set; }

        /// <summary>
        /// Display update frequency. Devices are refreshed at this interval
        /// to acquire changed values.
        /// </summary>
        [DataMember()]
        public DisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// Controls if global device refreshes should be paused, when set to true, new updates are not
        /// published to device properties until this flag is set to false again.
        /// </summary>
        public bool DeviceRefreshDataPause
        {
            get; set;
        } //This is not saved in JSON


        /// <summary>
        /// Add throws on a duplicate key, so TypeUnitOptions must list each measurement type once.
        /// The second loop checks before adding, so it only fills gaps.
        /// </summary>
        private void InitializeDisplaySettings(PeldenorSFGlobalSettings settings)
        {
            settings.UnitSelections = new Dictionary<string, string>();
            foreach (UnitOption option in MeasurementUtil.Instance.TypeUnitOptions)
            {
                settings.UnitSelections.Add(option.MeasurementType, option.SelectedUnit);
            }
            //the types drivers report with no unit conversion (registers of no measurement type, the passive device's
            //"Unknow", the Platinum and iTH "System.Single") need a selection too
            foreach (var type in new List<string>(Enum.GetNames(typeof(MeasurementTypes))) { "Unknow", "System.Single" })
            {
                if (!settings.UnitSelections.ContainsKey(type))
                {
                    // Types with no configured option map to the "Unknown" unit.
                    settings.UnitSelections.Add(type, MeasurementTypes.Unknown.ToString());
                }
            }
            if (settings.DisplaySettings==null)
            {
                settings.DisplaySettings = new DisplaySettings();
            }
        }

        public bool DisplayUnitOptions
        {
            get; set;
        }= true;

        [DataMember()]
        public List<Schedule> DisalarmSchedules
        {
            get; set;
        } = new List<Schedule>();

        [DataMember()]
        public List<Schedule> AlarmSchedules
        {
            get; set;
        } = new List<Schedule>();

        /// <summary>
        /// An empty or null schedule list never suppresses alarms. Otherwise, alarms pass only
        /// inside a window on today's weekday, in local time.
        /// </summary>
        public bool CheckAlarmSchedule()
        {
            //checks if the array is null; if it is null, then don't check; return true as service should send alarm
            if (this.AlarmSchedules == null || this.AlarmSchedules.Count == 0)
            {
                return true;
            }
            //check if the current time falls in the range of the current alarm schedules. If it does, return true
            if (this.AlarmSchedules != null)
            {
                DateTime now = DateTime.Now;
                // DayOfWeek numbers Sunday as 0 through Saturday as 6, so Schedule.day must use
                // the same numbering.
                int currentDay = (int)now.DayOfWeek ;
                // Minutes since midnight; for example, 14:30 gives 870. Both ends are inclusive,
                // so a window ending at 17:00 still matches at 17:00:59. A window whose end is
                // before its start never matches and has to be split across two days.
                int currentHourMin = now.Hour * 60 + now.Minute;

                foreach (Schedule schedule in this.AlarmSchedules)
                {
                    if (schedule.day == currentDay)
                    {
                        int startHourMin = schedule.startHour * 60 + schedule.startMin;
                        int endHourMin = schedule.endHour * 60 + schedule.endMin;
                        if (currentHourMin >= startHourMin && currentHourMin <= endHourMin)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Expected ranges are day 0 to 6 as DayOfWeek, hours 0 to 23 and minutes 0 to 59. Nothing
    /// validates them.
    /// </summary>
    public class Schedule
    {

        public int day
        {
            get; set;
        }
        public int startHour
        {
            get; set;
        }
        public int startMin
        {
            get; set;
        }
        public int endHour
        {
            get; set;
        }
        public int endMin
        {
            get; set;
        }

    }

    public class ScheduleJS
    {

        public int day
        {
            get; set;
        }
        public string start
        {
            get; set;
        }
        public string end
        {
            get; set;
        }
    }

    [DisplayName("Display Settings")]
    public class DisplaySettings
    {
        /// <summary>
        /// Digits defaults to 2 and is hidden from property grids.
        /// </summary>
        [Browsable(false)]
        [Description("This parameters sets how many digits after floating point")]
        public int Digits
        {
            get; set;
        }

        /// <summary>
        /// This value is in milliseconds and defaults to 2000. LoadSettings also treats 0 as 2000.
        /// </summary>
        [Description("This parameters sets how often to take a reading in milliseconds")]
        [DisplayName("Refresh Rate")]
        public int RefreshRate
        {
            get; set;
        }

        /// <summary>
        /// Creates a new default instance
        /// </summary>
        public DisplaySettings()
        {
            this.Digits = 2;
            this.RefreshRate = 2000;
        }

    }
}
