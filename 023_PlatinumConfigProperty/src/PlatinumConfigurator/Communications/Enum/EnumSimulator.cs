/*
 * Absolute simulator addresses for the input and the auxiliary input, each keeping the
 * MB_Simulator_Registers offsets.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumSimulatorAuxInput
    {
        /// <summary>
        /// 0x06D0 is 1744, which is 1728 + SIM_SIZE (16).
        /// </summary>
        SIM_AUX_INPUT_MODE = 0x06D0,
        SIM_AUX_INPUT_RATE = 0x06D1,
        SIM_AUX_INPUT_ADJ = 0x06D2,
        SIM_AUX_INPUT_MAX = 0x06D4,
        SIM_AUX_INPUT_MIN = 0x06D6,
        SIM_AUX_INPUT_C0 = 0x06D8,
        SIM_AUX_INPUT_C1 = 0x06DA,
        SIM_AUX_INPUT_C2 = 0x06DC,
        SIM_AUX_INPUT_C3 = 0x06DE
    }

    public enum EnumSimulatorInput
    {
        /// <summary>
        /// 0x06C0 is 1728, INPUT_SIM_BASE.
        /// </summary>
        SIM_INPUT_MODE = 0x06C0,
        SIM_INPUT_RATE = 0x06C1,
        SIM_INPUT_ADJ = 0x06C2,
        SIM_INPUT_MAX = 0x06C4,
        SIM_INPUT_MIN = 0x06C6,
        SIM_INPUT_C0 = 0x06C8,
        SIM_INPUT_C1 = 0x06CA,
        SIM_INPUT_C2 = 0x06CC,
        SIM_INPUT_C3 = 0x06CE
    }
}
