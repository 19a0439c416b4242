/*
 * Keeps the schedules as indented JSON in the file at FilePath. SaveReportSchedule writes a given
 * list, and LoadReportSchedule replaces Schedules with the file's contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;

namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// Saves and loads the report schedules in one machine-wide file, written by the Datatool and read by the
    /// gateway's reporting service.
    /// </summary>
    public class ReportScheduler
    {
        /// <summary>
        /// &lt;common application data&gt;/Peldenor/ZALVATIA/ReportSchedules.json.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Peldenor", "ZALVATIA", "ReportSchedules.json");

        public IEnumerable<ActionTrigger> Schedules { get; private set; } = new List<ActionTrigger>();

        /// <summary>
        /// Creates the folder first. Any failure, such as having no write access, gives false with
        /// no detail.
        /// </summary>
        public bool SaveReportSchedule(ObservableCollection<ActionTrigger> schedules)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // ActionTrigger members marked JsonIgnore, such as TimerState and the run queue,
                // are not written.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(schedules, Formatting.Indented));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void LoadReportSchedule()
        {
            // A missing file, or one holding only null, gives an empty list; malformed JSON throws
            // from here.
            Schedules = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<List<ActionTrigger>>(File.ReadAllText(FilePath)) ?? new List<ActionTrigger>()
                : new List<ActionTrigger>();
        }
    }
}
