namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// A sensor type offered in the system settings (code written to SENSOR_TYPE).
    /// </summary>
    public class CN6xxSensorType
    {
        public CN6xxSensorTypes Code { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// An alarm type offered in the system settings (code written to SYSTEM_ALARM_TYPE).
    /// </summary>
    public class CN6xxAlarmTypeNameCode
    {
        public CN6xxAlarmType Code { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// The PID registers of a zone, as offsets from its PID base (CN6xxDef.PIDBases; same values as PIDRegisiters).
    /// </summary>
    public enum CN6xxPIDRegisters
    {
        ControlAction = 1,
        ControlMethod = 2,
        NumberOfSegments = 3,
        CurrentSegment = 4,
        DeadBand = 6,
        ProcessSetPoint = 8,
        ProportionalGain = 12,
        IntegralTime = 14,
        DerivativeTime = 16,
        CycleTime = 20,
        AutotuneControl = 22,
        AcutalLoopStatus = 23,
        AutoTuneSetPoint = 24,
        ControlMode = 26,
    }
}
