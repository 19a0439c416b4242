/*
 * Offsets inside one zone's PID block. SensingZone adds them to that zone's CN6xxDef.PIDBases
 * entry to get an address. SegmentState gives the codes read from SEGMENT_STATE.
 */
namespace Peldenor.Configuration.CN6xx
{
    public enum PIDRegisiters
    {
        START_PROFILE = 0,

        CONTROL_ACTION = 1,
        CONTROL_METHOD = 2, //  0=ON_OFF/1=PID
        NUM_SEGMENT = 3,

        CURRENT_SEGMENT = 4,
        SEGMENT_STATE = 5,//   0=idl/1=Rmp/2=Soak
        DEAD_BAND = 6,

        /// <summary>
        /// Entries two apart (ABSOLUTE_SP, CONTROL_SP, PID_P through CYCLE_TIME) leave room for
        /// two-register values; SensingZone reads CONTROL_SP and CONTROL_OUTPUT as floats.
        /// </summary>
        ABSOLUTE_SP = 8,

        CONTROL_SP = 10,

        PID_P = 12,
        PID_I = 14,
        PID_D = 16,
        CONTROL_OUTPUT = 18,
        CYCLE_TIME = 20,
        AUTOTUNE_CONTROL = 22,
        AUTOTUNE_STATUS = 23,
        AUTOTUNE_SETPOINT = 24,
        CONTROL_MODE = 26,
        /// <summary>
        /// SensingZone reads REMAINING as a float and formats it by the current SegmentState.
        /// </summary>
        REMAINING = 27,


    }

    /// <summary>
    /// SensingZone shows a remaining amount for Ramp and a remaining time for Soak; any other
    /// state, including Hold, shows "0".
    /// </summary>
    public enum SegmentState
    {
        Idle = 0,
        Ramp,
        Soak,
        Hold,
    }
}
