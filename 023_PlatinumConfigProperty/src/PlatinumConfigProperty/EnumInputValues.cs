/*
 * Live input value addresses two apart from 528, plus digital input at 542.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumInputValues
    {
        CURRENT_INPUT_VALUE = 528,
        REMOTE_SENSOR_VALUE = 530,
        REMOTE_SETPOINT_VALUE = 532,
        INPUT_DIGITAL = 542
    }
}
