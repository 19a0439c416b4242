/*
 * Alarm kinds numbered from 0: high, low, high-and-low, and band.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum SmartSensorAlarmType
    {
        ALARM_HIGH=0,
        ALARM_LOW,
        ALARM_HIGH_LOW,
        ALARM_BAND
    }
}
