/*
 * Computed value addresses: two apart from 548 to 554, then single-step entries 556 to 558.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumCalculatedValues
    {
        CONTROL_SETPOINT = 548,
        PEAK_VALUE = 550,
        VALLEY_VALUE = 552,
        PID_OUTPUT = 554,
        CURRENT_INPUT_VALID = 556,
        ALARM_STATE = 557,
        RAMP_SOAK_STATE = 558,
    }
}
