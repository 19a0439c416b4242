namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// How often a report schedule runs.
    /// </summary>
    public enum TriggerType
    {
        OnetimeMonitor,
        DailyMonitor,
        WeeklyMonitor,
        MonthlyMonitor
    }
}
