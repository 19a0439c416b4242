/*
 * Setpoint offsets; 736 + SETPOINT_2_DEVIATION 12 gives 748, DEVIATION_SETPOINT_2 (0x02EC).
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Setpoint_Registers
    {
        SETPOINT_1_MODE = 0, SETPOINT_1_ABSOLUTE = 2, SETPOINT_2_MODE = 8, SETPOINT_2_ABSOLUTE = 10,
        SETPOINT_2_DEVIATION = 12
    };
}
