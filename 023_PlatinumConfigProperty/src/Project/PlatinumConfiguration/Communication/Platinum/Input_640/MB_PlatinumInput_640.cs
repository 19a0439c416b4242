/*
 * Input register offsets; members without a value count up, so TC_TYPE is 3 and PROCESS_TYPE 8.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum ReadingFilterType { X1, X2, X4, X8, X16, X32, X64, X128 };

    public enum MB_Input_Registers
    {
        INPUT_VALUE = 0, SENSOR_TYPE = 2, TC_TYPE, RTD_WIRE, RTD_ACRV_OHM_TYPE, THERMISTOR_TYPE, PROCESS_RANGE,
        PROCESS_TYPE, TARE_MODE = 13, RATE_MODE, READING_FILTER,
        /// <summary>
        /// An absolute address: INPUT_BASE 640 + TARE_MODE 13.
        /// </summary>
        MB_IN_SENSOR_TARE = 653
    };
}
