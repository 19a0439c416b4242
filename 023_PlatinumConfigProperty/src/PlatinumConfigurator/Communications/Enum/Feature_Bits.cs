/*
 * One-bit feature flags in a 32-bit mask. Combine them with | and test with &, for example (mask &
 * Feature_Bits.RTD_INPUT_FEATURE) != 0.
 */
namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// The uint base is needed because ON_OFF_FEATURE 0x80000000 is above int.MaxValue; without
    /// [Flags], ToString on a combined value such as 0x3 prints the number, not the names.
    /// </summary>
    public enum Feature_Bits : uint
    {
        TC_INPUT_FEATURE =                  0x00000001,
        RTD_INPUT_FEATURE =                 0x00000002,
        THRM_INPUT_FEATURE =                0x00000004,
        PROCESS_INPUT_FEATURE =             0x00000008,
        REMOTE_INPUT_FEATURE =              0x00000010,
        SMARTSENSE_INPUT_FEATURE =          0x00000100,
        EXCITATION_FEATURE =                0x00001000,
        REMOTE_SETPOINT_FEATURE =           0x00002000,
        DIGITAL_INPUT_FEATURE =             0x00004000,
        MILLISECOND_FEATURE =               0x00008000,
        CNFG_MENU_FEATURE =                 0x00010000,
        INPUT_BOUNDARY_DISABLE_FEATURE =    0x00020000,
        INPUT_MAX_DECIMAL_FEATURE =         0x00040000,
        CNFG_BACKDOOR_FEATURE =             0x00080000,
        ETHERNET_FEATURE =                  0x00200000,
        SERIAL_FEATURE =                    0x00400000,
        SIM_INPUT_FEATURE =                 0x01000000,
        SIM_RSP_FEATURE =                   0x02000000,
        ANNUNCIATOR_FEATURE =               0x04000000,
        PID_2_CONTROL_FEATURE =             0x08000000,
        PID_CONTROL_FEATURE =               0x10000000,
        ALARM_FEATURE =                     0x20000000,
        RAMP_SOAK_FEATURE =                 0x40000000,
        ON_OFF_FEATURE =                    0x80000000
    }
}
