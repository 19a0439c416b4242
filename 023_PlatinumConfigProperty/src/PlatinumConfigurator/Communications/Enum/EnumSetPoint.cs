/*
 * Absolute setpoint addresses from SETPOINT_BASE 736 (0x02E0); DEVIATION_SETPOINT_2 (0x02EC) is
 * 736 + 12.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumSetPoints
    {
        SETPOINT_1_MODE =                0x02E0,
        SETPOINT_1 =                     0x02E2,
        SETPOINT_2_MODE =                0x02E8,
        ABSOLUTE_SETPOINT_2 =            0x02EA,
        DEVIATION_SETPOINT_2 =           0x02EC
    }
}
