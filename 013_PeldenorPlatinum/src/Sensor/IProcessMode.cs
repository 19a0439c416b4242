/*
 * Declares enumerations naming the selectable sensor input options: process mode, main and
 * auxiliary process ranges, RTD type and wiring, thermistor type and thermocouple type.
 */
namespace Peldenor.Platinum 
{
    public enum ProcessMode { MANUAL, LIVE }
    /// <summary>
    /// Members get int values from zero in declaration order, so inserting or reordering members
    /// changes any stored or cast numeric value.
    /// </summary>
    public enum ProcessRange {
        PROCESS_4_20_MA, PROCESS_0_24_MA, PROCESS_10_V, PROCESS_1_V,
        PROCESS_0_P1_V, PROCESS_P_M_10_V, PROCESS_P_M_1_V, PROCESS_P_M_P1_V,
        PROCESS_P_M_P05_V
    }
    public enum AuxiliaryProcessRange { AUXILIARY_4_20_MA, AUXILIARY_0_24_MA, AUXILIARY_0_10_V, AUXILIARY_0_1_V }
    public enum RTDTypes { RTD_385_100_TYPE, RTD_385_500_TYPE, RTD_385_1000_TYPE, RTD_392_100_TYPE, RTD_3916_100_TYPE };
    public enum RTDWires { RTD_2_WIRE, RTD_3_WIRE, RTD_4_WIRE };
    public enum ThermistorType { THERMISTOR_2_25_K, THERMISTOR_5_K, THERMISTOR_10_K };
    public enum ThermalCoupleType { J, K, T, E, N, L, R, S, B, C };
}
