/*
 * Output option enums, most valued by position.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum OutputActions { REVERSE, DIRECT, REVERSE_DIRECT };

    public enum OutputModes
    {
        /// <summary>
        /// By position, PID is 1, ON_OFF 2, PID_2 8 and OPEN_LOOP 10.
        /// </summary>
        OFF, PID, ON_OFF, RETRANS, ALM1, ALM2, RE_ON, SE_ON, PID_2, SENSOR_ERROR, OPEN_LOOP
    };

    public enum OutputModules
    {
        BASE_000, BASE_100, BASE_110, BASE_120, BASE_140, BASE_200, BASE_220, BASE_240, BASE_300, BASE_320,
        BASE_330, BASE_340, BASE_400, BASE_420, BASE_440, EXP_000, EXP_004, EXP_005, ISOL_OUTPUT4_ON,
        ISOL_OUTPUT4_OFF, ISOL_OUTPUT5_ON, ISOL_OUTPUT5_OFF, ISOL_OUTPUT6_ON, ISOL_OUTPUT6_OFF
    };

    public enum OutputRange { Zero_to_Ten, Zero_to_Five, Zero_to_Twenty, Four_to_Twenty, Zero_to_Twenty_Four };

    public enum OutputTypes
    {
        /// <summary>
        /// Types are single bits from 0x01 to 0x40, so Analog | SSR is 0x12; TypeMask 0x0FFF keeps
        /// the low 12 bits, which cover all of them.
        /// </summary>
        Null_Output = 0x00, SPSTRelay = 0x01, SSR = 0x02, SPDTRelay = 0x04, DCPulse = 0x08, Analog = 0x10,
        Isolated_Analog = 0x20, Isolated_DCPulse = 0x40, TypeMask = 0x0FFF
    };
}
