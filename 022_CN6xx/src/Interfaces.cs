/*
 * Two small contracts for objects that expose a float low/high pair: alarm setpoints and scaling
 * limits.
 */
namespace Peldenor.Configuration.CN6xx
{
    public interface IAlarmSettings
    {
        float AlarmSetpointLow { get; set; }
        float AlarmSetpointHigh { get; set; }

    }

    public interface IScalingFactors
    {
        float ScaleLow { get; set; }
        float ScaleHigh { get; set; }
    }

}
