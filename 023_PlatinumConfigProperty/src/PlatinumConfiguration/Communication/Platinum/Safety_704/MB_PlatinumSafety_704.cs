/*
 * Safety option enums and safety register offsets, whose explicit values leave gaps.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum OpenRunMode { ReturnToRun, ReturnToWait };

    public enum PowerOnMode { Resume, Run, Wait };

    public enum MB_Safety_Registers
    {
        /// <summary>
        /// Members without a value count up by one from the last set value, so OPERATE_RUN is 1,
        /// OUTPUT_ERROR_STATUS 13 and OUTPUT_ERROR_LATCH 15; inserting a member shifts all of
        /// these.
        /// </summary>
        DELAYED_POWER_ON_RUN = 0, OPERATE_RUN, SETPOINT_LIMIT_LOW, SETPOINT_LIMIT_HIGH = 4, LOOP_BREAK_ENABLE = 6,
        LOOP_BREAK_TIMEOUT = 8, OPEN_CIRCUIT_DETECT_ENABLE = 10, SENSOR_ERROR_STATUS = 12, OUTPUT_ERROR_STATUS,
        SENSOR_ERROR_LATCH, OUTPUT_ERROR_LATCH
    };
}
