/*
 * Names the selector values that pick a sensor variable, and the input types for each sensor kind.
 * A selector keeps an index in its low five bits and a space in the bits above.
 * SmartSensor_VariableSpace reuses those space bits as its own values, so the two enums compare
 * directly. Each input-type enum starts at zero, and its implicit members count up by one.
 */
using System.Diagnostics;

namespace Peldenor.Sensor.SmartSensor
{
    public enum SmartSensor_VariableSpace : int
    {
        /// <summary>
        /// Values are copied from SmartSensor_VariableSelect, so the spaces are 0x00, 0x20, 0x40,
        /// 0x60 and 0x80.
        /// </summary>
        PARAMETER_SPACE     = (int)SmartSensor_VariableSelect.STD_SELECT,
        FB_PARAMETER_SPACE  = (int)SmartSensor_VariableSelect.BPA_SELECT,
        BLOCK_SPACE         = (int)SmartSensor_VariableSelect.FBA_SELECT,
        SPECIAL_REGISTER_SPACE = (int)SmartSensor_VariableSelect.SPC_SELECT,
        LAST_READING_SPACE =  (int)SmartSensor_VariableSelect.OPT_SELECT,
        /// <summary>
        /// Takes the next value after LAST_READING_SPACE, which is 0x81. That value lies outside
        /// VARIABLE_SPACE_MASK and also sets bit 0 of the index field.
        /// </summary>
        SENSOR_READING_SPACE,
    };

    public enum SmartSensor_VariableSelect : uint
    {
        INDEX_FIELD = 0x1F,
        STD_SELECT = 0,
        BPA_SELECT = (uint)(SmartSensor_VariableSelect_Base.BLOCK_PARAMETERS),     /* 0x0020 */
        FBA_SELECT = (uint)(SmartSensor_VariableSelect_Base.BLOCK_VALUES),         /* 0x0040 */
        SPC_SELECT = (uint)(SmartSensor_VariableSelect_Base.SCALING_VALUES),       /* 0x0060 */
        /// <summary>
        /// Example: a selector of 0x45 masked with 0x60 gives FBA_SELECT (0x40), and masked with
        /// INDEX_FIELD it gives index 5. OPT_SELECT, at 0x80, falls outside this mask.
        /// </summary>
        VARIABLE_SPACE_MASK = (BPA_SELECT | FBA_SELECT | SPC_SELECT), /* 0x0060 */
        OPT_SELECT = (uint)(SmartSensor_VariableSelect_Base.CONSTANT_VALUES),      /* 0x0080 */
    };

    public enum SmartSensor_VariableSelect_Base : uint
    {
        // select high bits of function selector to register address
        SENSORS = 0x00,
        READINGS = 0x04,
        OUTPUTS = 0x08,
        HOLDING = 0x0C,

        // the rest are added to base of holding registers
        PARAMETERS = 0x10,
        BLOCK_PARAMETERS = 0x20,
        BLOCK_VALUES = 0x40,
        SCALING_VALUES = 0x60,

        // optional variable selections
        SPECIAL_REGISTERS = 0x70,
        CONSTANT_VALUES = 0x80,
    };

    public enum SmartSensor_Type_DIO: int
    {
        // Core modbus DIO types
        INPUT_OUTPUT             = 0,
        /// <summary>
        /// Each base type has an even value and its _ALT form takes the next odd value. So bit 0
        /// marks the alternate, and value &amp; ~1 gives the base type.
        /// </summary>
        INPUT_OUTPUT_ALT         = (     1 ),
        RATE                     = 2,
        RATE_ALT                 = (     3 ),
        WIDTH                    = 4,
        WIDTH_ALT                = (     5 ),
        DUTY_CYCLE               = 6,
        DUTY_CYCLE_ALT           = (     7 ),
        DELAY                    = 8,
        DELAY_ALT                = (     9 ),
        COUNTER                  = 10,
        COUNTER_ALT              = (     11 ),
        UP_DOWN_COUNTER          = 12,
        UP_DOWN_COUNTER_ALT      = (     13 ),
        QUAD_COUNTER             = 14,
        QUAD_COUNTER_ALT         = (     15 ),
    };

    // Core modbus Process input types
    public enum SmartSensor_Type_Process : int
    {
        PROCESS_4_20_mA         =   0,
        PROCESS_0_24_mA,
        PROCESS_0_10_V,
        PROCESS_0_1_V,
        PROCESS_0_P1_V,

        PROCESS_PLUS_MINUS_10_V,
        PROCESS_PLUS_MINUS_1_V,
        PROCESS_PLUS_MINUS_P1_V,
        PROCESS_PLUS_MINUS_P05_V,
        /// <summary>
        /// The values run from 0 for PROCESS_4_20_mA up to 9 for PROCESS_0_2_V, in declared order.
        /// </summary>
        PROCESS_0_2_V
    };

    // Core modbus thermocouple types
    public enum SmartSensor_Type_TC : int
    {
        TYPE_J                  =   0,
        TYPE_K,
        TYPE_T,
        TYPE_E,
        TYPE_N,
        TYPE_DNJ,
        TYPE_R,
        TYPE_S,
        TYPE_B,
        TYPE_C,
        /// <summary>
        /// END_OF_TC_TYPES is 10, one past TYPE_C, which equals the number of thermocouple types.
        /// </summary>
        END_OF_TC_TYPES
    };

    // Core modbus RTD input types
    public enum SmartSensor_Type_RTD : int
    {
        RTD_385_100             =   0,
        RTD_385_500,
        RTD_385_1000,
        RTD_392_100,
        /// <summary>
        /// The values run from 0 to 4 in declared order.
        /// </summary>
        RTD_3916_100,
    };
}
