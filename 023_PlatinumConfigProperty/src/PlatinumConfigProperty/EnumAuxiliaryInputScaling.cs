/*
 * Remote setpoint addresses: range at 976, enable at 978, then four blocks eight apart (984, 992,
 * 1000, 1008), one per input range, each holding setpoint minimum, input minimum, setpoint maximum
 * and input maximum two apart.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumAuxiliaryInputScaling
    {
        RSP_PROCESS_RANGE = 976,
        RSP_ENABLE = 978,
        RSP_4_20_SETPOINT_MIN = 984,
        RSP_4_20_INPUT_MIN = 986,
        RSP_4_20_SETPPOINT_MAX = 988,
        RSP_4_20_INPUT_MAX = 990,
        RSP_0_24_SETPOINT_MIN = 992,
        RSP_0_24_INPUT_MIN = 994,
        RSP_0_24_SETPOINT_MAX = 996,
        RSP_0_24_INPUT_MAX = 998,
        RSP_0_10_SETPOINT_MIN = 1000,
        RSP_0_10_INPUT_MIN = 1002,
        RSP_0_10_SETPOINT_MAX = 1004,
        RSP_0_10_INPUT_MAX = 1006,
        RSP_0_1_SETPOINT_MIN = 1008,
        RSP_0_1_INPUT_MIN = 1010,
        RSP_0_1_SETPOINT_MAX = 1012,
        RSP_0_1_INPUT_MAX = 1014,
    }  
}
