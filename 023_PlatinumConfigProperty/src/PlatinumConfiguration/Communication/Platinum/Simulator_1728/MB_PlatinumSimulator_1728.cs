/*
 * Simulator register offsets; added to INPUT_SIM_BASE 1728, SIM_C1 (10) gives 1738, which is
 * SIM_INPUT_C1 (0x06CA).
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Simulator_Registers
    {
        SIM_MODE = 0, SIM_RATE, SIM_ADJUST, SIM_MAX = 4, SIM_MIN = 6, SIM_C0 = 8, SIM_C1 = 10,
        SIM_C2 = 12, SIM_C3 = 14, SIM_SIZE = 16
    };
}
