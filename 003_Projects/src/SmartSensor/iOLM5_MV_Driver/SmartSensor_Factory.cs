/*
 * Defines the constants a host uses to talk to a smart sensor device: offsets into a factory
 * record, base addresses of register spaces, and bit layouts for feature, interrupt, status,
 * trigger, transfer, variable-select, math-block and string-escape words. None of the types has
 * behaviour. Every value is an offset, a single-bit flag, a code, or a MASK/SHIFT pair that
 * callers use with AND, OR and shifts, as in (word & MASK) >> SHIFT. The math-block enums build on
 * one another: stack operators OR a small code into the STACK_OP operator field, and the combined
 * enum copies both sets into one type.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// The gap to the next member gives each field's span: 4 from DEVICEID through FEATURE_BITS, 2
    /// from the timebases through the error counts, 4 at 40, 44 and 48, then 2 up to
    /// SENTINEL_DEVICE_TYPE. SENSOR_LIST_NAMES at 64 is last and has no end given here.
    /// </summary>
    public enum SmartSensor_Factory_Index
    {
        DEVICEID = 0,
        HARDWARE_VERSION = 4,
        CORE_VERSION = 8,
        HARDWARE_INFO = 12,
        FEATURE_BITS = 16,
        DEFAULT_EVENT_0_TIMEBASE = 20,
        DEFAULT_EVENT_1_TIMEBASE = 22,
        DEFAULT_CONTROL = 24,
        DEFAULT_INTERRUPT = 26,
        SENSOR_LIST_SELECT = 28,
        SENSOR_LIST_INDEX = 30,
        /// <summary>
        /// Per-sensor counters sit at 32 + 2n, so sensor 3 gives 32 + 6 = 38.
        /// </summary>
        SENSOR_0_ERROR_COUNT = 32,
        SENSOR_1_ERROR_COUNT = 34,
        SENSOR_2_ERROR_COUNT = 36,
        SENSOR_3_ERROR_COUNT = 38,
        MANUFACTURED_DATE = 40,
        /// <summary>
        /// Because two names share 40, ToString or Enum.GetName on 40 may return either name, and a
        /// switch cannot list both as case labels.
        /// </summary>
        CALIBRATION_DATE = 40, // Same as MANUFACTURED_DATE
        OPERATING_TIME = 44,
        CALIBRATION_TIME = 48,
        /// <summary>
        /// Output n's configuration sits at 52 + 2n, so output 2 gives 56.
        /// </summary>
        OUTPUT_0_CONFIGURATION = 52,
        OUTPUT_1_CONFIGURATION = 54,
        OUTPUT_2_CONFIGURATION = 56,
        OUTPUT_3_CONFIGURATION = 58,
        BASE_HARDWARE_TYPE = 60,
        SENTINEL_DEVICE_TYPE = 62,
        SENSOR_LIST_NAMES = 64

    };

    /// <summary>
    /// Bits 0–10 are single flags, bits 20–23 form a four-bit field, and bits 24–26 and 28 are
    /// single flags. Bits 11–19 and 27 have no member.
    /// </summary>
    public enum SmartSensor_FeatureBits : uint
    {
        DLGE    = (1 << 0),
        INTRPL  = (1 << 1),
        INTRIE  = (1 << 2),
        INTRPE  = (1 << 3),
        CSMP    = (1 << 4),
        FRST    = (1 << 5),
        FOVR    = (1 << 6),
        FLCK    = (1 << 7),
        FBAE    = (1 << 8),
        FBLE    = (1 << 9),
        SDLSE   = (1 << 10),
        /// <summary>
        /// The mask is 0x00F00000 and covers COMM_0 through COMM_3 exactly, so (features &amp;
        /// FEB_COMM_TYPE_MASK) &gt;&gt; 20 yields a value from 0 to 15.
        /// </summary>
        FEB_COMM_TYPE_MASK = 0xf << 20,
        COMM_0  = (1 << 20),
        COMM_1  = (1 << 21),
        COMM_2  = (1 << 22),
        COMM_3  = (1 << 23),
        UFBE    = (1 << 24),
        HVME    = (1 << 25),
        PREE    = (1 << 26),
        AUTH    = (1 << 28)
    };

    /// <summary>
    /// The four sensor access spaces step by 0x100, so sensor n starts at 0x800 + n * 0x100; sensor
    /// 2 gives 0xA00. LIST_NAME_SPACE is 0x40 above FACTORY_CONFIG_SPACE, the same distance as
    /// SENSOR_LIST_NAMES (64) in the factory index.
    /// </summary>
    public enum SmartSensor_IndexRegisterSelect
    {
        FACTORY_CONFIG_SPACE = 0x100,
        LIST_NAME_SPACE = 0x140,
        FACTORY_CALIB_SPACE = 0x200,
        BLOCK_PROGRAM_SPACE = 0x400,
        BLOCK_PARAMETER_SPACE = 0x700,
        SENSOR_0_ACCESS_SPACE = 0x800,
        SENSOR_1_ACCESS_SPACE = 0x900,
        SENSOR_2_ACCESS_SPACE = 0xA00,
        SENSOR_3_ACCESS_SPACE = 0xB00,
        EXTENSION_INFO_SPACE = 0xC00,
        EXTENSION_USER_SPACE = 0xD00,
        STRING_NAME_SPACE = 0xE00
    };

    /// <summary>
    /// Each enable bit sits at the same position as the matching bit in
    /// SmartSensor_Interrupt_Status, so after casting both to int, status &amp; control keeps only
    /// the enabled sources. Bit 7 is unused, and block n's bit is 1 &lt;&lt; (8 + n): block 3 gives
    /// 0x800.
    /// </summary>
    public enum SmartSensor_Interrupt_Control
    {
        ENABLE_SENSOR_CHANGE_INTR   = (1 << 0),
        ENABLE_POWER_CHANGE_INTR    = (1 << 1),
        ENABLE_HEALTH_FAULT_INTR    = (1 << 2),
        ENABLE_EVENT_0_INTR         = (1 << 3),
        ENABLE_EVENT_1_INTR         = (1 << 4),
        ENABLE_DATA_VALID_INTR      = (1 << 5),
        ENABLE_FUNCTION_BLOCK_INTR  = (1 << 6),
        ENABLE_FB_INTR_0            = (1 << 8),
        ENABLE_FB_INTR_1            = (1 << 9),
        ENABLE_FB_INTR_2            = (1 << 10),
        ENABLE_FB_INTR_3            = (1 << 11),
        ENABLE_FB_INTR_4            = (1 << 12),
        ENABLE_FB_INTR_5            = (1 << 13),
        ENABLE_FB_INTR_6            = (1 << 14),
        ENABLE_FB_INTR_7            = (1 << 15)
    };

    public enum SmartSensor_Interrupt_Status
    {
        SENSOR_CHANGE_INTR  = (1 << 0),
        POWER_CHANGE_INTR   = (1 << 1),
        HEALTH_FAULT_INTR   = (1 << 2),
        EVENT_0_INTR        = (1 << 3),
        EVENT_1_INTR        = (1 << 4),
        DATA_VALID_INTR     = (1 << 5),
        FUNCTION_BLOCK_INTR = (1 << 6),
        FB_INTR_0           = (1 << 8),
        FB_INTR_1           = (1 << 9),
        FB_INTR_2           = (1 << 10),
        FB_INTR_3           = (1 << 11),
        FB_INTR_4           = (1 << 12),
        FB_INTR_5           = (1 << 13),
        FB_INTR_6           = (1 << 14),
        FB_INTR_7           = (1 << 15)
    };

    /**
     * Measurement Types, for sensor configuration this is either:
     * 	1.	the required input to an external sensor configured
     * 		by the host, i.e. a device that only measures resistive
     * 		temperature, or
     * 	2.	the input measured by a complete basic sensor, i.e. a
     * 		complete temperature sensor reporting temperature.
     */
    public enum SmartSensor_Measurement_Types
    {
        /// <summary>
        /// Codes fall into numeric ranges with gaps: 5–0x0F, 0x14–0x16, 0x2C–0x2F. MAX_TYPES (0x38)
        /// is one above the highest code, so a valid code satisfies code &lt; MAX_TYPES.
        /// </summary>
        NULL_TYPE               = 0,
        TEMPERATURE             = 1, 
        HUMIDITY                = 2, 
        BAROMETRIC              = 3, 
        LIGHT                   = 4, 
    /* Electrical */
        VOLTAGE                 = 0x10, 
        MILLIVOLT               = 0x11,
        AMPERE                  = 0x12,
        MILLIAMP                = 0x13,
    /* Pulse or Clock */
        DIGITAL_IO              = 0x17,
        DIGITAL_INPUT           = 0x18,
        PULSE_RATE              = 0x19,
        PULSE_WIDTH             = 0x1A,
        PULSE_DELAY             = 0x1B,
        DUTY_CYCLE              = 0x1C,
        COUNTER                 = 0x1D,
        UP_DOWN_COUNTER         = 0x1E,
        QUAD_COUNTER            = 0x1F,
    /* Physical temperature */
        TC                      = 0x20,
        RTD                     = 0x21,
        THERMISTOR              = 0x22,
        IR                      = 0x23,
        CJC                     = 0x24,
    /* Chemical */
        PH                      = 0x25,
        CO2                     = 0x26,
    /* Mechanical */
        BRIDGE                  = 0x27,
        PRESSURE                = 0x28,
        ACCELERATION            = 0x29,
        INCLINATION             = 0x2A,
        MAGNETOMETER            = 0x2B,

    /* Communications Protocol */
        SERIAL                  = 0x30,

    /* Generic */

        ADC_COUNTS              = 0x31,

    /* Properties */
        PARTICLE_CONCENTRATION  = 0x32,
        PARTICLE_DENSITY        = 0x33,

        PARTICLE_SIZE           = 0x34,

    /* Compound Sensors */
        HEATFLUX                = 0x35,
        DEWPOINT                = 0x36,

    /* External Components */

        CLAMP_ON                = 0x37,

    /* All measurement types must fit within this value */
        MAX_TYPES               = 0x38,


    };

    /// <summary>
    /// Above the two monitoring bits, each upper byte holds a 7-bit field plus a top flag: source
    /// in bits 8–14 with latch in bit 15, min in bits 16–22 with select in bit 23, and max in bits
    /// 24–30 with select in bit 31. Source 5 packs as (5 &lt;&lt; 8) &amp; SOURCE_MASK = 0x500.
    /// </summary>
    public enum SmartSensor_MinMaxBlock_Controls : uint
    {
        MIN_MONITORING = (1 << 5),
        MAX_MONITORING = (1 << 6),
        MINMAX_MONITORING = ((1 << 5) | (1 << 6)),

    /* Sources */
        SOURCE_MASK = (0x7f << 8),
        /// <summary>
        /// The *_SHIFT members are shift counts, not flags, so OR-ing them into a control word
        /// would set unrelated bits.
        /// </summary>
        SOURCE_SHIFT = 8,

        LATCH_STATUS = (1 << 15),

        MIN_VALUE_MASK = (0x7f << 16),
        MIN_VALUE_SHIFT = 16,
        MIN_VARIABLE_SELECT = (0x80 << 16),

        MAX_VALUE_MASK = (0x7f << 24),
        MAX_VALUE_SHIFT = 24,
        /// <summary>
        /// The u suffix keeps 0x80 &lt;&lt; 24 as the unsigned 0x80000000. As an int it would be
        /// negative and could not convert to this uint enum.
        /// </summary>
        MAX_VARIABLE_SELECT = (0x80u << 24)
    };

    public enum SmartSensor_Output_Types
    {
        NULL_OUTPUT = 0,
        ON_OFF_OUTPUT = 1,
        PWM_OUTPUT = 2,
        PROCESS_OUTPUT = 3
    };


    /// <summary>
    /// The rate occupies the two lowest bits (0x00–0x03), with no mask member, and bits 4, 6 and 7
    /// hold polarity and driver flags. The zero-valued members can only be tested as (value &amp;
    /// mask) == 0, not with HasFlag. Push-pull, inverting and 1.0 Hz combine to 0x80 | 0x40 | 0x02
    /// = 0xC2.
    /// </summary>
    public enum SmartSensor_PWM_Info
    {
    /* Output Rate */
        RATE_DISABLED			= 0x00,
        RATE_0P1_HZ				= 0x01,
        RATE_1P0_HZ				= 0x02,
        RATE_10P0_HZ			= 0x03,
    /* Output Polarity */
        PWM_ACTIVE_LOW			= 0x0010,
        PWM_INVERTING_DRIVER 	= 0x0040,
        PWM_NON_INVERTING_DRIVER= 0x0000,
        PWM_INVERTING_DRIVER_MASK=0x0040,
    /* Output Driver */
        PWM_PUSH_PULL			= 0x0080,
        PWM_OPEN_DRAIN			= 0x0000,
        PWM_PUSH_PULL_MASK		= 0x0080
    };

    /// <summary>
    /// Sensor n's bit is 1 &lt;&lt; n for n from 0 to 3, and SENSOR_ALL is 0x0F. The remaining
    /// members are single flags from bit 4 to bit 15.
    /// </summary>
    public enum SmartSensor_Status
    {
        SENSOR_0 			= (1 << 0),
        SENSOR_1 			= (1 << 1),
        SENSOR_2 			= (1 << 2),
        SENSOR_3 			= (1 << 3),
        SENSOR_ALL 			= (SENSOR_0 | SENSOR_1 | SENSOR_2 | SENSOR_3),
        POWER_RESET 		= (1 << 4),
        DEVICE_RESET 		= (1 << 5),
        INTR_ACTIVE 		= (1 << 6),
        SYSTEM_FAULT		= (1 << 7),
    /* active sensor information */
        SENSOR_VALID		= (1 << 8), 
        EXTRACT_VALID		= (1 << 9),
        READ_ACTIVE			= (1 << 10),
        SENSOR_FAULT		= (1 << 11),
        HEALTH_FAULT		= (1 << 12),
        DEVICE_READY		= (1 << 13),
        EXTENDED_FACTORY_ACCESS 	= (1 << 14),
        UNLOCKED 			= (1 << 15)
    };

    /// <summary>
    /// The values 0x01–0x08 are distinct codes, not bits: CLEAR_LOG (0x03) equals EXTRACT_RECORD |
    /// EXTRACT_NEXT, so they cannot be OR-ed together. Event 0 uses bits 4–5 and event 1 uses bits
    /// 6–7, where the combined member is the OR of reset and trigger (0x10 | 0x20 = 0x30). The
    /// members from 0x100 up are single bits that overlap none of these.
    /// </summary>
    public enum SmartSensor_Triggers
    {
        EXTRACT_RECORD      = 0x01,
        EXTRACT_NEXT        = 0x02,
        CLEAR_LOG           = 0x03,
        DEVICE_RESET        = 0x04,
        FACTORY_RESET       = 0x05,
        POWER_RESET         = 0x06,
        PASSWORD_RESET      = 0x07,
        AUTHENTICATE        = 0x08,
        RESET_EVENT_0       = 0x10,
        TRIGGER_EVENT_0     = 0x20,
        TRIGGER_RESET_EVENT_0 = 0x30,
        RESET_EVENT_1       = 0x40,
        TRIGGER_EVENT_1     = 0x80,
        TRIGGER_RESET_EVENT_1 = 0xc0,
        READ_SENSORS        = 0x100,
        LOG_SENSORS         = 0x200,
        CLEAR_FB_STATUS     = 0x4000,
        BOOT_STRAP          = 0x8000
    };

    /// <summary>
    /// Modes come in pairs, with the even value as the base and base | 1 as the ALT variant. value
    /// &gt;&gt; 1 gives the mode (0–7) and value &amp; 1 the variant, so QUAD_COUNTER_ALT = 15
    /// gives mode 7, variant 1.
    /// </summary>
    public enum SmartSensor_Type_DIO
    {
        INPUT_OUTPUT        = 0,
        INPUT_OUTPUT_ALT    = 1,
        /* Rate */
        RATE                = 2,
        RATE_ALT            = 3,
        /* Width */
        WIDTH               = 4,
        WIDTH_ALT           = 5,
        /* DUTY_CYCLE */
        DUTY_CYCLE          = 6,
        DUTY_CYCLE_ALT      = 7,
        /* DELAY */
        DELAY               = 8,
        DELAY_ALT           = 9,
        /* Counter */
        COUNTER             = 10,
        COUNTER_ALT         = 11,
        /* Up/Down */
        UP_DOWN_COUNTER     = 12,
        UP_DOWN_COUNTER_ALT = 13,
        /* Quad Counter */
        QUAD_COUNTER        = 14,
        QUAD_COUNTER_ALT    = 15
    };

    public enum SmartSensor_Type_RTD
    {
        RTD_385_100             = 0,
        RTD_385_500             = 1,
        RTD_385_1000            = 2,
        RTD_392_100             = 3,
        RTD_3916_100            = 4
    };

    /// <summary>
    /// END_OF_TC_TYPES equals the number of types before it, so a valid type satisfies t &lt;
    /// END_OF_TC_TYPES (0–9).
    /// </summary>
    public enum SmartSensor_Type_TC
    {
        TYPE_J                  = 0,
        TYPE_K                  = 1,
        TYPE_T                  = 2,
        TYPE_E                  = 3,
        TYPE_N                  = 4,
        TYPE_DNJ                = 5,
        TYPE_R                  = 6,
        TYPE_S                  = 7,
        TYPE_B                  = 8,
        TYPE_C                  = 9,
        END_OF_TC_TYPES         = 10
    };

    public enum SmartSensor_Type_Process
    {
        PROCESS_4_20_mA         = 0,
        PROCESS_0_24_mA         = 1,

        PROCESS_0_10_V          = 2,
        PROCESS_0_1_V           = 3,
        PROCESS_0_P1_V          = 4,

        PROCESS_PLUS_MINUS_10_V = 5,
        PROCESS_PLUS_MINUS_1_V  = 6,
        PROCESS_PLUS_MINUS_P1_V = 7,
        PROCESS_PLUS_MINUS_P05_V= 8,

        PROCESS_0_2_V           = 9
    };

    /// <summary>
    /// The layout matches the min/max controls: bit 5 selects percent output (clear means
    /// SCALED_TRANSFER), and each upper byte holds a 7-bit index plus a top option bit. Gain index
    /// 3 with its option packs as (3 &lt;&lt; 16) | GAIN_FACTOR_OPT = 0x00830000.
    /// </summary>
    public enum SmartSensor_Transfer_Controls : uint
    {
        SCALED_TRANSFER     = 0,
        PERCENT_OUTPUT      = (1 << 5),

        TRANSFER_VARIABLE_SHIFT = 8,
        TRANSFER_VARIABLE_MASK  = (0x7F << 8),
        TRANSFER_VARIABLE_OPT   = (1 << 15),

        GAIN_FACTOR_SHIFT   = 16,
        GAIN_FACTOR_MASK    = (0x7F << 16),
        GAIN_FACTOR_OPT     = (1 << 23),

        OFFSET_FACTOR_SHIFT = 24,
        OFFSET_FACTOR_MASK  = (0x7F << 24),
        OFFSET_FACTOR_OPT   = ((uint) 1 << 31)
    };

    /// <summary>
    /// All four bytes use the same layout, a 7-bit value with an enable or option flag in its top
    /// bit. Decoding 0x85000000 gives (p &amp; OUTPUT_MASK) &gt;&gt; OUTPUT_SHIFT = 5, with
    /// OUTPUT_ENABLE set.
    /// </summary>
    public enum SmartSensor_Transfer_1_Parameters : uint
    {
        MIN_CLAMP_SHIFT  = 0,
        MIN_CLAMP_MASK   = (0x7f << 0),
        MIN_CLAMP_OPT    = (1 << 7),

        MAX_CLAMP_SHIFT  = 8,
        MAX_CLAMP_MASK   = (0x7f << 8),
        MAX_CLAMP_ENABLE   = (1 << 15),

        ERROR_VALUE_SHIFT = 16,
        ERROR_VALUE_MASK  = (0x7f << 16),
        ERROR_VALUE_ENABLE  = (1 << 23),

        OUTPUT_SHIFT     = 24,
        OUTPUT_MASK      = (0x7f << 24),
        OUTPUT_ENABLE      = ((uint) 1 << 31)
    };

    /// <summary>
    /// A select byte keeps the index in bits 0–4, the space in bits 5–6 (00 STD, 01 BPA, 10 FBA, 11
    /// SPC) and OPT in bit 7. For example, 0x45 = FBA_SELECT | 5.
    /// </summary>
    public enum SmartSensor_VariableSelect : uint
    {
        /// <summary>
        /// Despite its name, this is the 5-bit index mask 0x1F, not a bit position, so select &amp;
        /// INDEX_FIELD yields 0–31.
        /// </summary>
        INDEX_FIELD = 31,

    /* FIFTH Generation */
        STD_SELECT = 0,
        BPA_SELECT = (1 << (5)),
        FBA_SELECT = (1 << (6)),
        /// <summary>
        /// SPC_SELECT equals VARIABLE_SPACE_MASK and STD_SELECT is zero, so the space must be
        /// compared as (select &amp; VARIABLE_SPACE_MASK) == X rather than with HasFlag.
        /// </summary>
        SPC_SELECT = ((1 << (5)) | (1 << (6))),

        VARIABLE_SPACE_MASK = ((1 << (5)) | (1 << (6))),

        OPT_SELECT  = (1 << 7) // Constant Value Table
  
    };

    /// <summary>
    /// Each base is a select-byte value, so base + index gives the byte to use. The standard groups
    /// 0, 4, 8 and 12 each hold four slots below 16, so READINGS + 1 = 5. The block bases 32, 64
    /// and 96 equal the BPA, FBA and SPC select bits, and 0x80 equals OPT_SELECT.
    /// </summary>
    public enum SmartSensor_VariableSelect_Base : uint
    {
    /* FIFTH Generation Standard */
        SENSORS = 0,
        READINGS = 4,
        OUTPUTS = 8,
        HOLDING  = 12,
        PARAMETERS = 16,
        BLOCK_PARAMETERS = (2 * 16),  /* BPA 32 */
        BLOCK_VALUES = (4 * 16),  /* FBA 64 */
        SCALING_VALUES = (6 * 16),  /* SPC 96 */
        SPECIAL_REGISTERS = (7 * 16), /* SPC 112 */
        CONSTANT_VALUES = (0x80),
    };

    /// <summary>
    /// The first four spaces begin at the same 32-value boundaries as the select bits. The last two
    /// lie at 128 and above, beyond the 7-bit index range.
    /// </summary>
    public enum SmartSensor_VariableSpace
    {
        PARAMETER_SPACE = 0,
        FB_PARAMETER_SPACE = 32,
        BLOCK_SPACE = 64,
        SPECIAL_REGISTER_SPACE = 96,
        LAST_READING_SPACE = 128,
        SENSOR_READING_SPACE = 129
    };

    /// <summary>
    /// The limits are written as count minus one, so each is the highest zero-based index;
    /// MAXSENSORS 3 matches the four SENSOR_0..SENSOR_3 status bits. MAXOUTPUTS and
    /// MAXHOLDINGREGISTERS share 3 with MAXSENSORS, so ToString on 3 may return any of them.
    /// </summary>
    public enum SmartSensor_MaxValues
    {
        MAXSENSORS = 3,
        MAXOUTPUTS = (MAXSENSORS),
        MAXHOLDINGREGISTERS = (MAXSENSORS),
        MAXPARAMETERS = (16 - 1),
        MAXSCALING = (8 - 1),
        MAXBLOCKS = (32 - 1),
        /// <summary>
        /// The value 31 equals the largest 5-bit index, and PARAMETERS (16) + MAXPARAMETERS (15) =
        /// 31 stays below BLOCK_PARAMETERS (32).
        /// </summary>
        MAXBLOCKPARAMETERS = (32 - 1),
        MAXSPECIALREGISTERS = (32 - 1)
    };

    /// <summary>
    /// The band is a 3-bit code in bits 8–10, read with value &amp; RADIO_BAND, and bit 15 is a
    /// separate flag. 0x8200 yields band field 0x0200 with HIGH_POWER set.
    /// </summary>
    public enum Sub_GHz_Options : ushort
    {
        PELDENOR_SUB_915 = 0x0100,
        PELDENOR_SUB_816 = 0x0200,
        PELDENOR_SUB_416 = 0x0300,

        RADIO_BAND    = 0x0700,

        HIGH_POWER    = 0x8000,
    };

    public enum SmartSensor_MathExtension
    {
        NON = 0,
        One_Ext = 1,
        Two_Ext = 2,
        N_Ext = 3
    }
    
    /// <summary>
    /// The extension count (0–3) sits in bits 5–6: (controls &amp; EXTENSIONS) &gt;&gt;
    /// EXTENSIONSHIFT recovers it, and Two_Ext packs as 2 &lt;&lt; 5 = 0x40.
    /// </summary>
    public enum SmartSensor_MathBlock_Controls
    {
        EXTENSIONS = ((int)SmartSensor_MathExtension.N_Ext << 5),
        EXTENSIONSHIFT = 5,
    };
    
    /// <summary>
    /// An instruction byte holds a 5-bit source (0–31) in bits 0–4 and a 3-bit operator in bits
    /// 5–7. ADD_I on source 9 packs as 0x20 | 9 = 0x29.
    /// </summary>
    public enum SmartSensor_MathBlock_Operators : uint
    {
        SOURCEFIELD =   0x1F,
        OPERATORFIELD = (7 << 5),

        LOAD =          (0 << 5),
        ADD_I =         (1 << 5),
        SUB_I =         (2 << 5),
        MUL_I =         (3 << 5),
        DIV_I =         (4 << 5),
        MOD_I =         (5 << 5),
        SAVE =          (6 << 5),

        STACK_OP =      (7 << 5)
    };
    
    /// <summary>
    /// When (b &amp; OPERATORFIELD) == STACK_OP, the low five bits hold one of these 32 stack codes
    /// instead of a source. The codes run from FTOI = 0xE0 to EOB = 0xFF, filling the field
    /// exactly.
    /// </summary>
    public enum SmartSensor_MathBlock_StackOperators : uint
    {
        FTOI        = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 0 ),
        ADD         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 1 ),
        SUB         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 2 ),
        MUL         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 3 ),
        DIV         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 4 ),
        MOD         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 5 ),
        ITOF        = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 6 ),
        CLR         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 7 ),
        INC         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 8 ),
        DEC         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 9 ),
        CMPL        = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 10),
        NOT         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 11),
        BIT_AND     = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 12),
        BIT_OR      = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 13),
        BIT_XOR     = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 14),
        SHFT_L      = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 15),
        SHFT_R      = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 16),
        GT          = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 17),
        GT_EQ       = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 18),
        EQ          = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 19),
        NT_EQ       = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 20),
        LT_EQ       = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 21),
        LT          = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 22),
        LOG_AND     = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 23),
        LOG_OR      = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 24),
        STD_ACCESS  = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 25),
        BPA_ACCESS  = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 26),
        FBA_ACCESS  = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 27),
        SPC_ACCESS  = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 28),
        IF          = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 29),
        ELSE        = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 30),
        EOB         = ((uint)SmartSensor_MathBlock_Operators.STACK_OP | 31)
    };

    /// <summary>
    /// Several names share values here: OPERATORFIELD, STACK_OP and FTOI are all 0xE0, and
    /// SOURCEFIELD equals the stack value of 0x1F only after masking. ToString or a switch cannot
    /// tell them apart.
    /// </summary>
    public enum SmartSensor_MathBlock_All_Operators : uint
    {
        /* SOURCEFIELD must shift right by 0 bits */
        SOURCEFIELD =   ((uint)SmartSensor_MathBlock_Operators.SOURCEFIELD),

        /* OPERATORFIELD must shift right by 5 bits */
        OPERATORFIELD = ((uint)SmartSensor_MathBlock_Operators.OPERATORFIELD),

        /* Operators */
        LOAD        = ((uint)SmartSensor_MathBlock_Operators.LOAD),
        ADD_I       = ((uint)SmartSensor_MathBlock_Operators.ADD_I),
        SUB_I       = ((uint)SmartSensor_MathBlock_Operators.SUB_I),
        MUL_I       = ((uint)SmartSensor_MathBlock_Operators.MUL_I),
        DIV_I       = ((uint)SmartSensor_MathBlock_Operators.DIV_I),
        MOD_I       = ((uint)SmartSensor_MathBlock_Operators.MOD_I),
        SAVE        = ((uint)SmartSensor_MathBlock_Operators.SAVE),

        /* All Stack Operators */
        STACK_OP    = ((uint)SmartSensor_MathBlock_Operators.STACK_OP),

        FTOI        = ((uint)SmartSensor_MathBlock_StackOperators.FTOI),
        ADD         = ((uint)SmartSensor_MathBlock_StackOperators.ADD),
        SUB         = ((uint)SmartSensor_MathBlock_StackOperators.SUB),
        MUL         = ((uint)SmartSensor_MathBlock_StackOperators.MUL),
        DIV         = ((uint)SmartSensor_MathBlock_StackOperators.DIV),
        MOD         = ((uint)SmartSensor_MathBlock_StackOperators.MOD),

        ITOF        = ((uint)SmartSensor_MathBlock_StackOperators.ITOF),
        CLR         = ((uint)SmartSensor_MathBlock_StackOperators.CLR),
        INC         = ((uint)SmartSensor_MathBlock_StackOperators.INC),
        DEC         = ((uint)SmartSensor_MathBlock_StackOperators.DEC),
        CMPL        = ((uint)SmartSensor_MathBlock_StackOperators.CMPL),
        NOT         = ((uint)SmartSensor_MathBlock_StackOperators.NOT),
        BIT_AND     = ((uint)SmartSensor_MathBlock_StackOperators.BIT_AND),
        BIT_OR      = ((uint)SmartSensor_MathBlock_StackOperators.BIT_OR),
        BIT_XOR     = ((uint)SmartSensor_MathBlock_StackOperators.BIT_XOR),
        SHFT_L      = ((uint)SmartSensor_MathBlock_StackOperators.SHFT_L),
        SHFT_R      = ((uint)SmartSensor_MathBlock_StackOperators.SHFT_R),
        GT          = ((uint)SmartSensor_MathBlock_StackOperators.GT),
        GT_EQ       = ((uint)SmartSensor_MathBlock_StackOperators.GT_EQ),
        EQ          = ((uint)SmartSensor_MathBlock_StackOperators.EQ),
        NT_EQ       = ((uint)SmartSensor_MathBlock_StackOperators.NT_EQ),
        LT_EQ       = ((uint)SmartSensor_MathBlock_StackOperators.LT_EQ),
        LT          = ((uint)SmartSensor_MathBlock_StackOperators.LT),
        LOG_AND     = ((uint)SmartSensor_MathBlock_StackOperators.LOG_AND),
        LOG_OR      = ((uint)SmartSensor_MathBlock_StackOperators.LOG_OR),
        STD_ACCESS  = ((uint)SmartSensor_MathBlock_StackOperators.STD_ACCESS),
        BPA_ACCESS  = ((uint)SmartSensor_MathBlock_StackOperators.BPA_ACCESS),
        FBA_ACCESS  = ((uint)SmartSensor_MathBlock_StackOperators.FBA_ACCESS),
        SPC_ACCESS  = ((uint)SmartSensor_MathBlock_StackOperators.SPC_ACCESS),
        IF          = ((uint)SmartSensor_MathBlock_StackOperators.IF),
        ELSE        = ((uint)SmartSensor_MathBlock_StackOperators.ELSE),
        EOB         = ((uint)SmartSensor_MathBlock_StackOperators.EOB)
    };

    /// <summary>
    /// A zero byte ends a string, and a byte with bit 7 set is an escape. ENDOFSTRING,
    /// FIELD_SHIFT_0 and FIELD_SHIFT_SHIFT all equal 0, so they share one name slot.
    /// </summary>
    public enum String_Escape_Codes
    {
        ENDOFSTRING         = 0x00,

    /* Control Escape - 0x80 */
        ESCAPE_CODE_MASK    = (1 << 7),

    /* Special Codes - 0x88 */
        SPECIFIC_CODE_MASK  = (1 << 3),
        /// <summary>
        /// SHIFT_WIDTH_CODE (0x81) and the shift and width escapes have bit 3 clear, which
        /// separates them from the control codes below.
        /// </summary>
        SHIFT_WIDTH_CODE    = (1 << 7) | (1 << 0),

    /* Shift Escape Codes - 0x80 - 0x87 */
        FIELD_SHIFT_0       =  0,
        FIELD_SHIFT_1       =  1,
        FIELD_SHIFT_2       =  2,
        FIELD_SHIFT_3       =  3,
        FIELD_SHIFT_4       =  4,
        FIELD_SHIFT_5       =  5,
        FIELD_SHIFT_6       =  6,
        FIELD_SHIFT_7       =  7,
        /// <summary>
        /// The shift amount is read as code &amp; FIELD_SHIFT_MASK, giving 0–7. FIELD_SHIFT_SHIFT
        /// is 0, so no shift is needed.
        /// </summary>
        FIELD_SHIFT_MASK    = (0x07 << 0),
        FIELD_SHIFT_SHIFT   = (0 << 0),

    /* Width Escape Codes - 0x90 - 0xF0 */
        FIELD_WIDTH_1      = (1 << 7) | (1 << 4),
        /// <summary>
        /// The width is read as (code &amp; FIELD_WIDTH_MASK) &gt;&gt; FIELD_WIDTH_SHIFT, so 0xB0
        /// gives 3. Width 0 has no member.
        /// </summary>
        FIELD_WIDTH_2      = (1 << 7) | (2 << 4),
        FIELD_WIDTH_3      = (1 << 7) | (3 << 4),
        FIELD_WIDTH_4      = (1 << 7) | (4 << 4),
        FIELD_WIDTH_5      = (1 << 7) | (5 << 4),
        FIELD_WIDTH_6      = (1 << 7) | (6 << 4),
        FIELD_WIDTH_7      = (1 << 7) | (7 << 4),
        FIELD_WIDTH_MASK   = (7  << 4),
        FIELD_WIDTH_SHIFT  = 4,

    /* String Control Codes */
        SENSOR_TYPE                 = 0x88,
        /// <summary>
        /// Every control code from 0x88 through 0xff has bit 3 set, which matches
        /// SPECIFIC_CODE_MASK.
        /// </summary>
        SENSOR_CAL_TYPE             = 0x89,

        OUTPUT_TYPE                 = 0x8c,

        /// <summary>
        /// Numbered parameters are 0x98 + n for n from 0 to 7, so SENSOR_PARAMETER_5 is 0x9d.
        /// </summary>
        SENSOR_PARAMETER_0          = 0x98,
        SENSOR_PARAMETER_1          = 0x99,
        SENSOR_PARAMETER_2          = 0x9a,
        SENSOR_PARAMETER_3          = 0x9b,
        SENSOR_PARAMETER_4          = 0x9c,
        SENSOR_PARAMETER_5          = 0x9d,
        SENSOR_PARAMETER_6          = 0x9e,
        SENSOR_PARAMETER_7          = 0x9f,


        PARAMETER_NAME              = 0xa8,
        FB_PARAMETER_NAME           = 0xa9,
        FB_NAME                     = 0xaa,


    /* Description of Calibration */
        USER_CALIBRATE_0            = 0xc8,
        /// <summary>
        /// Numbered calibrations are 0xc8 + n for n from 0 to 7, so USER_CALIBRATE_7 is 0xcf.
        /// </summary>
        USER_CALIBRATE_1            = 0xc9,
        USER_CALIBRATE_2            = 0xca,
        USER_CALIBRATE_3            = 0xcb,
        USER_CALIBRATE_4            = 0xcc,
        USER_CALIBRATE_5            = 0xcd,
        USER_CALIBRATE_6            = 0xce,
        USER_CALIBRATE_7            = 0xcf,
        USER_CALIBRATE              = 0xd8,
        USER_CALIBRATION_NAME       = 0xfb,

    /* List of available calibrations */
        CONFIG_LIST                 = 0xfc,
        DEVICE_NAME_STRING          = 0xfd,
        CALIBRATIONLIST             = 0xfe,

        /// <summary>
        /// ENDOFLIST (0xff) marks the end of a list, just as ENDOFSTRING (0x00) marks the end of a
        /// single string.
        /// </summary>
        ENDOFLIST                   = 0xff
    };
};
