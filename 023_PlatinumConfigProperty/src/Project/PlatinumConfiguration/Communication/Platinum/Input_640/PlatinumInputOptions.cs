/*
 * Input option enums whose values are their positions from 0.
 */
namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Same eight names in the same order as ReadingFilterType, X1 = 0 to X128 = 7.
    /// </summary>
    public enum InputFilter { X1, X2, X4, X8, X16, X32, X64, X128 };

    public enum InputScaleOption { Manual, Live };

    public enum InputType { THERMOCOUPLE, RTD, PROCESS, THERMISTOR, REMOTE };

    /// <summary>
    /// Unlike InputType, this adds SmartSensor at 5; ProcessInputTypes keeps the first four in this
    /// order.
    /// </summary>
    public enum InputTypes { Thermocouple, RTD, Process, Thermistors, Remote, SmartSensor };

    public enum ProcessInputTypes { Thermocouple, RTD, Process, Thermistors };

    public enum ProcessMode { MANUAL, LIVE };

    /// <summary>
    /// Nine ranges, numbered 0 to 8.
    /// </summary>
    public enum ProcessRange
    {
        PROCESS_4_20_MA, PROCESS_0_24_MA, PROCESS_10_V, PROCESS_1_V, PROCESS_0_P1_V, PROCESS_P_M_10_V,
        PROCESS_P_M_1_V, PROCESS_P_M_P1_V, PROCESS_P_M_P05_V
    };

    public enum RangeTypeOption { SNGL, dIFF, RTIo };

    public enum RTDTypes
    {
        RTD_385_100_TYPE, RTD_385_500_TYPE, RTD_385_1000_TYPE, RTD_392_100_TYPE, RTD_3916_100_TYPE
    };

    public enum RTDWires { RTD_2_WIRE, RTD_3_WIRE, RTD_4_WIRE };
}
