/*
 * System run states numbered 0 to 12 by position, with SYSTEM_RUN at 6; inserting a member
 * renumbers all that follow.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum Run_Modes
    {
        SYSTEM_LOAD,
        SYSTEM_IDLE,
        SYSTEM_INPUT_ADJUST,
        SYSTEM_CONTROL_ADJUST,
        SYSTEM_MODIFY,
        SYSTEM_WAIT,
        SYSTEM_RUN,
        SYSTEM_STANDBY,
        SYSTEM_STOP,
        SYSTEM_PAUSE,
        SYSTEM_FAULT,
        SYSTEM_SHUTDOWN,
        SYSTEM_AUTOTUNE
    }
}
