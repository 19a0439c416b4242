/*
 * Annunciator mode choices numbered by position, from None (0) to OUTPUT_ERROR (14).
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Annunciator_Mode
    {
        None, Alarm1, Alarm2, Output1, Output2, Output3, Output4, Output5, Output6, RE_ON, SE_ON, RAMP_ACTIVE,
        SOAK_ACTIVE, SENSOR_ERROR, OUTPUT_ERROR
    };
}
