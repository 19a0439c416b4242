/*
 * Lists how a schedule can fire: once, daily, weekly or monthly.
 */
namespace Peldenor.ZALVATIA.Datatool
{
    public enum ScheduleTriggerType
    {
        Onetime,
        Daily,
        Weekly,
        Monthly
    }
}
