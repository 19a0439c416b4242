/*
 * Absolute device register addresses, holding every PlatinumControllerRegisters member at the same
 * value and adding named sub-registers inside blocks plus a protected block from 4096. Casting a
 * member to int gives its address. Because aliases share values, a switch cannot list two aliases
 * of one value as separate case labels.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum PlatinumRegisters
    {
        // Base-0
        DEVICE_ID = 512,
        VERSION = 514,
        SYSTEM_STATUS = 516,
        BOOTLOADER_VERSION = 518,

        // Readings
        CURRENT_INPUT_VALUE = 528,
        REMOTE_SENSOR_VALUE = 530,
        AUXILIARY_INPUT_VALUE = 532,
        SMARTSENSOR_VALUE = 534,
        DIGITAL_INPUT = 542,
        CURRENT_SETPOINT_1 = 544,
        CURRENT_SETPOINT_2 = 546,
        CONTROL_SETPOINT = 548,
        PEAK_VALUE = 550,
        VALLEY_VALUE = 552,
        PID_OUTPUT = 554,
        CURRENT_INPUT_VALID = 556,
        ALARM_STATE = 557,
        RAMP_SOAK_STATE = 558,
        Output_1_State = 560,
        Output_2_State = 561,
        Output_3_State = 562,
        Output_4_State = 563,
        Output_5_State = 564,
        Output_6_State = 565,
        Output_7_State = 566,
        Output_8_State = 567,

        RUN_MODE = 576,
        FACTORY_RESET = 577,
        LATCH_RESET = 578,
        PID_AUTOTUNE_START = 579,
        PID_AUTOTUNE_STOP = 580,
        PROCESS_SCALE_ENABLE = 581,
        TARE_RESET = 582,
        AUTOTUNE_SELECT = 583,

        DISPLAY_BASE = 584,
        USER_CAL_BASE = 592,
        RAMP_SOAK_BASE = 608,
        /// <summary>
        /// RAMP_SOAK_CONFIGURATION aliases RAMP_SOAK_BASE; PROFILE_NUMBER and SEGMENT_NUMBER sit at
        /// offsets 2 and 3.
        /// </summary>
        RAMP_SOAK_CONFIGURATION = 608,
        RAMP_SOAK_PROFILE_NUMBER = 610,
        RAMP_SOAK_SEGMENT_NUMBER = 611,
        RAMP_SOAK_TIMER_REMAIN_SECONDS = 626,

        // 5.x
        PID_2_OUTPUT = 631,

        // 6.x
        INPUT_BASE = 640,
        /// <summary>
        /// TARE_STATE is INPUT_BASE + 2.
        /// </summary>
        TARE_STATE = 642,

        // 7.x
        SMARTSENSOR_BASE = 656,

        // 8.x
        PID_BASE_1 = 672,
        SAFETY_BASE = 704,
        SETPOINT_BASE = 736,
        /// <summary>
        /// 736 and 738 match EnumSetPoints 0x02E0 and 0x02E2; SETPOINT_2 (746) is 736 +
        /// SETPOINT_2_ABSOLUTE (10).
        /// </summary>
        SETPOINT_1_CFG = 736,
        SETPOINT_1 = 738,
        SETPOINT_2_CFG = 744,
        SETPOINT_2 = 746,
        Process_4_20 = 768,
        Process_0_24 = 800,
        Process_10 = 832,
        Process_1 = 864,
        Process_P1 = 896,
        Process_P05 = 928,

        AUXILIARY_TYPE = 976,
        AUXILIARY_ENABLE = 978,
        AUXILIARY_4_20 = 984,
        AUXILIARY_0_24 = 992,
        AUXILIARY_0_10 = 1000,
        AUXILIARY_0_1 = 1008,

        OUTPUT_BASE = 1024,
        OUTPUT_1 = 1024,
        OUTPUT_2 = 1056,
        OUTPUT_3 = 1088,
        OUTPUT_4 = 1120,
        OUTPUT_5 = 1152,
        OUTPUT_6 = 1184,

        ALARM_BASE = 1280,
        ALARM_1_BASE = 1280,
        ALARM_2_BASE = 1312,

        EXCITATION_VOLTAGE = 1472,

        ANNUNCIATOR_BASE = 1504,
        /// <summary>
        /// Annunciators are ANNUNCIATOR_SET_SIZE (4) apart.
        /// </summary>
        ANNUNCIATOR_1 = 1504,
        ANNUNCIATOR_2 = 1508,

        COMM_BASE = 1536,

        USB_BASE = 1536,
        ETHERNET_BASE = 1568,
        SERIAL_BASE = 1600,
        /// <summary>
        /// SERIAL_COMM is SERIAL_BASE + 16 and equals MB_Serial_Parameters.SERIAL_MODE.
        /// </summary>
        SERIAL_COMM = 1616,

        SIM_BASE = 1728,
        /// <summary>
        /// The input and auxiliary simulator blocks are 32 apart (1728, 1760).
        /// </summary>
        INPUT_SIM_BASE = 1728,
        AUX_INPUT_SIM_BASE = 1760,
        LINEARIZATION_MANUAL_LIVE = 1792,
        LINEARIZATION_POINTS = 1793,
        LINEARIZATION_POINT_BASE = 1794,

        PID_BASE_2 = 2048,

        //Protected Base
        PROTECTED_REGISTERS = 4096,
        /// <summary>
        /// FEATURE_SET aliases PROTECTED_REGISTERS. Values in this block step by two, and
        /// FACTORY_DEVICE_ID (4102) is listed out of order, which changes no value.
        /// </summary>
        FEATURE_SET = 4096,
        FACTORY_FEATURE_SET = 4098,
        ALT_DEVICE_ID = 4100,
        CONFIG_SET = 4104,
        FACTORY_CONFIG_SET = 4106,
        HARDWARE_VERSION = 4108,
        FACTORY_HARDWARE_VERSION = 4110,
        FACTORY_DEVICE_ID = 4102,

        // 10.x
        I2C_INTERFACE = 4112,
        I2C_DATA = 4114,
        PROGRAM_OUTPUT_TYPE = 4128,
        PROGRAM_OUTPUT_DEVICE_ID = 4130,
        PROGRAM_OUTPUT_VENDOR_ID = 4132,
        PROGRAM_AUTO_TEST = 4134

    }
}
