namespace Peldenor.Sensor.SmartSensor {
    /// <summary>
    /// Maximum number of supported sensors, maximum number of physical inputs. 
    /// </summary>
    public enum SmartSensor_MaxValues {
        /// <summary>
        /// Maximum number of entries in the sensor map. 
        /// </summary>
        MAXSENSORS = 3,
        /// <summary>
        /// Maximum number of entries in the outputs map. 
        /// </summary>
        MAXOUTPUTS = 3,
        /// <summary>
        /// Maximum number of entries in the holding registers.  
        /// </summary>
        MAXHOLDINGREGISTERS = 3,
        /// <summary>
        /// Maximum number of entries in the parameters map. 
        /// </summary>
        MAXPARAMETERS = 15,
        /// <summary>
        /// Maximum number of entries in the scaling map. 
        /// </summary>
        MAXSCALING = (MAXSENSORS+MAXHOLDINGREGISTERS+1),
        /// <summary>
        /// Maximum number of variable blocks. 
        /// </summary>
        MAXBLOCKS = 31,
        /// <summary>
        /// Maximum number of block parameters. 
        /// </summary>
        MAXBLOCKPARAMETERS = 31,
        /// <summary>
        /// Maximum number of special registers. 
        /// </summary>
        MAXSPECIALREGISTERS = 31,

    };

    /// <summary>
    /// Sensor measurement types available for the Configuration Map
    /// </summary>
    public enum SmartSensor_Measurement_Types {
        NULL_TYPE = 0,
        TEMPERATURE = 1,
        HUMIDITY=2,
        BAROMETRIC= 3,

        LIGHT = 4,
        DIFFERENTIAL_PRESSURE = 5,

        VOLTAGE = 16,
        MILLIVOLT = 17,
        AMPERE = 18,
        MILLIAMP = 19,

        DIGITAL_IO = 23,
        DIGITAL_INPUT = 24,

        PULSE_RATE = 25,
        PULSE_WIDTH = 26,
        PULSE_DELAY = 27,
        DUTY_CYCLE = 28,

        COUNTER = 29,
        UP_DOWN_COUNTER = 30,
        QUAD_COUNTER = 31,

        TC = 32,
        RTD = 33,
        THERMISTOR = 34,
        IR = 35,
        CJC = 36,

        PH = 37,
        CO2 = 38,

        BRIDGE    = 39,
        PRESSURE  = 40,
        ACCELERATION = 41,
        INCLINATION = 42,
        MAGNETOMETER = 43,
        SPEED = 44,
        DISTANCE = 45,

        SERIAL = 48,

        ADC_COUNTS = 49,

        PARTICLE_CONCENTRATION = 50,
        PARTICLE_DENSITY = 51,
        PARTICLE_SIZE = 52,

        HEATFLUX = 53,

        DEWPOINT = 54,

        CLAMP_ON = 55,

        TVOC = 56,
        LEAK = 57,

        HEAT_INDEX = 58,
        HUMIDEX = 59,

        /// <summary>
        /// One above the highest type (HUMIDEX, 59), usable as an exclusive upper bound. Not every
        /// value below it is defined: 6 to 15, 20 to 22 and 46 to 47 are unused.
        /// </summary>
        MAX_TYPES = 60

    }

    /// <summary>
    /// Bit values used for the Min Max Block control value
    /// </summary>
    public enum SmartSensor_MinMaxBlock_Controls : uint {
		MIN_MONITORING = 0x00000020,
		MAX_MONITORING = 0x00000040,
		/// <summary>
		/// Equals MIN_MONITORING | MAX_MONITORING.
		/// </summary>
		MINMAX_MONITORING = 0x00000060,

		/// <summary>
		/// Example: control 0x00000560 gives source (0x560 &amp; 0x7F00) &gt;&gt; 8 = 5, with
		/// MINMAX_MONITORING set.
		/// </summary>
		SOURCE_MASK = 0x00007F00,
		SOURCE_SHIFT = 8,

		LATCH_STATUS = 0x00008000,

		MIN_VALUE_MASK = 0x007F0000,
		MIN_VALUE_SHIFT = 16,
		MIN_VARIABLE_SELECT = 0x00800000,

		MAX_VALUE_MASK = 0x7F000000,
		MAX_VALUE_SHIFT = 24,
		MAX_VARIABLE_SELECT = 0x80000000
    };

    /// <summary>
    /// SmartSensor_Output_Mapping is used to describe the mapping blocks associated with each output as well as on/off settings
    /// </summary>
    public enum SmartSensor_Output_Mapping {
		MAPPING_DISABLED = 0,
		MAPPING_ENABLED = 0x10,
		ON_OFF_OUTPUT = 0x01,

		MAPPING_APPLIED = 0x80,
		/// <summary>
		/// Every MAP_SENSOR value includes MAPPING_APPLIED (0x80). MAP_SENSOR_0 also equals
		/// MAPPING_APPLIED | MAPPING_ENABLED.
		/// </summary>
		MAP_SENSOR_0 = 0x90,
		MAP_SENSOR_1 = 0xA0,
		MAP_SENSOR_2 = 0xC0,
		MAP_SENSOR_30 = 0xE0
    };

    /// <summary>
    /// Used to define the Output types supported by the SmartSensor products – ON_OFF outputs, PWM, Servo and MA
    /// </summary>
    public enum SmartSensor_Output_Types {
        NULL_OUTPUT = 0,
        ON_OFF_OUTPUT = 1,
        PWM_OUTPUT = 2,
        SERVO_OUTPUT = 3,
        MA_OUTPUT = 4
    }

    /// <summary>
    /// SmartSensor_PWM_Info are bits used to describe how the various PWM outputs on SmartSensor Protocol products are to operate.
    /// </summary>
    public enum SmartSensor_PWM_Info
    {
        /// <summary>
        /// The rate is a code from 0 to 3 in the low two bits.
        /// </summary>
        RATE_DISABLED = 0x00,
        RATE_0P1_HZ = 0x01,
        RATE_1P0_HZ = 0x02,
        RATE_10P0_HZ = 0x03,

        PWM_ACTIVE_LOW = 0x10,

        PWM_INVERTING_DRIVER = 0x40,
        /// <summary>
        /// This and PWM_OPEN_DRAIN are 0, so HasFlag on them is always true. Compare (value &amp;
        /// the matching _MASK) with the member instead.
        /// </summary>
        PWM_NON_INVERTING_DRIVER = 0x00,
        PWM_INVERTING_DRIVER_MASK = 0x40,

        PWM_PUSH_PULL = 0x80,
        PWM_OPEN_DRAIN = 0x00,
        PWM_PUSH_PULL_MASK = 0x80

    }

    /// <summary>
    /// Used to define the system and sensor status bits for a SmartSensor product
    /// </summary>
    public enum SmartSensor_Status
    {
        SENSOR_0			        = 0x0001,
        SENSOR_1			        = 0x0002,
        SENSOR_2			        = 0x0004,
        SENSOR_3			        = 0x0008,
        /// <summary>
        /// Union of the four per-sensor bits.
        /// </summary>
        SENSOR_ALL			        = 0x000F,

        POWER_RESET			        = 0x0010,
        DEVICE_RESET		        = 0x0020,
        INTR_ACTIVE			        = 0x0040,
        SYSTEM_FAULT		        = 0x0080,

        SENSOR_VALID		        = 0x0100,
        EXTRACT_VALID		        = 0x0200,
        READ_ACTIVE			        = 0x0400,
        SENSOR_FAULT		        = 0x0800,

        HEALTH_FAULT		        = 0x1000,
        DEVICE_READY		        = 0x2000,
        EXTENDED_FACTORY_ACCESS     = 0x4000,
        UNLOCKED			        = 0x8000
    };

    /// <summary>
    /// Firmware bit fields used to define the operation of the SmartSensor protocol Min Clamp variables.
    /// A minimum clamp is used to define the lowest value an output can take when scaling.  For Min/Max
    /// outputs like 4-20 mA, this is the low-value or zero point.  For ON-OFF and PWM outputs this is the 
    /// low value.  Output min clamps are almost always set to 0.
    /// </summary>
    public enum SmartSensor_Transfer_1_Parameters : uint
    {
        /// <summary>
        /// Example: 0x0000850A gives a min clamp of 0x0A and a max clamp of (0x850A &amp;
        /// MAX_CLAMP_MASK) &gt;&gt; 8 = 5, with MAX_CLAMP_ENABLE set.
        /// </summary>
        MIN_CLAMP_SHIFT = 0,
        MIN_CLAMP_MASK = 0x000000007F,
        MIN_CLAMP_OPT = 0x00000080,

        MAX_CLAMP_SHIFT = 8,
        MAX_CLAMP_MASK = 0x0000007F00,
        MAX_CLAMP_ENABLE = 0x00008000,

        ERROR_VALUE_SHIFT = 16,
        ERROR_VALUE_MASK = 0x00007F0000,
        ERROR_VALUE_ENABLE = 0x00800000,

        OUTPUT_SHIFT = 24,
        OUTPUT_MASK = 0x000000007F000000,
        OUTPUT_ENABLE = 0x0000000080000000

     } ;

    /// <summary>
    /// Firmware bit fields used to describe the operation of the SmartSensor protocol type transfer blocks.
    /// </summary>
    public enum SmartSensor_Transfer_Controls : uint
    {
        /// <summary>
        /// SCALED_TRANSFER is 0, meaning PERCENT_OUTPUT is clear, so it can't be tested as a flag.
        /// </summary>
        SCALED_TRANSFER = 0,
        PERCENT_OUTPUT = 0x20,

        /// <summary>
        /// Three 7-bit fields at bits 8, 16 and 24, each with an option bit directly above it
        /// (0x8000, 0x800000, 0x80000000). This is the same layout as the Min/Max block controls.
        /// </summary>
        TRANSFER_VARIABLE_SHIFT = 8,
        TRANSFER_VARIABLE_MASK = 0x0000007F00,
        TRANSFER_VARIABLE_OPT = 0x00008000,

        GAIN_FACTOR_SHIFT = 16,
        GAIN_FACTOR_MASK = 0x00007F0000,
        GAIN_FACTOR_OPT = 0x00800000,

        OFFSET_FACTOR_SHIFT = 24,
        OFFSET_FACTOR_MASK = 0x000000007F000000,
        OFFSET_FACTOR_OPT = 0x0000000080000000
    };

    
    /// <summary>
    /// Firmware trigger codes embedded in the various trigger masks (only first 4 bits). 
    /// </summary>
    public enum SmartSensor_Triggers : ushort
    {
        /// <summary>
        /// Values 1 to 8 are codes in the low four bits, not single bits. CLEAR_LOG (3) equals
        /// EXTRACT_RECORD | EXTRACT_NEXT, so test (value &amp; 0x000F) == code rather than HasFlag.
        /// </summary>
        EXTRACT_RECORD = 0x0001,
        EXTRACT_NEXT = 0x0002,
        CLEAR_LOG = 0x0003,
        DEVICE_RESET = 0x0004,
        FACTORY_RESET = 0x0005,
        POWER_RESET = 0x0006,
        PASSWORD_RESET = 0x0007,
        AUTHENTICATE = 0x0008,
        /// <summary>
        /// Event 1 uses the same two-bit pattern as event 0, two bits higher (0x10 &lt;&lt; 2 =
        /// 0x40). The TRIGGER_RESET members set both bits.
        /// </summary>
        RESET_EVENT_0 = 0x0010,
        TRIGGER_EVENT_0 = 0x0020,
        TRIGGER_RESET_EVENT_0 = 0x0030,

        RESET_EVENT_1 = 0x0040,
        TRIGGER_EVENT_1 = 0x0080,
        TRIGGER_RESET_EVENT_1 = 0x00C0,

        READ_SENSORS = 0x0100,
        LOG_SENSORS = 0x0200,
        CLEAR_FB_STATUS = 0x4000,
        BOOT_STRAP = 0x8000
    };

    
    /// <summary>
    /// SmartSensor_Type_DIO defines the mode of a digital I/O channel.  Most digital I/O channels are simple IO, but
    /// there are some supporting common DIO formats like Rate and Pulse Width.
    /// </summary>
    public enum SmartSensor_Type_DIO {
		/// <summary>
		/// Each _ALT member is its base mode plus one, so bit 0 marks the alternate form and value
		/// &amp; ~1 gives the base mode.
		/// </summary>
		INPUT_OUTPUT = 0,
		INPUT_OUTPUT_ALT = 1,

		RATE = 2,
		RATE_ALT = 3,
		WIDTH = 4,
		WIDTH_ALT = 5,
		DUTY_CYCLE = 6,
		DUTY_CYCLE_ALT = 7,
		DELAY = 8,
		DELAY_ALT = 9,

		COUNTER = 10,
		COUNTER_ALT = 11,
		UP_DOWN_COUNTER = 12,
		UP_DOWN_COUNTER_ALT = 13,
		QUAD_COUNTER = 14,
		QUAD_COUNTER_ALT = 15
    };

    /// <summary>
    /// SmartSensor_Type_Process defines the Potentially Analog Input/Output Range that can be assigned to a sensor
    /// </summary>
    public enum SmartSensor_Type_Process {
        PROCESS_4_20_mA = 0,
        PROCESS_0_24_mA = 1,

        PROCESS_0_10_V = 2,
        PROCESS_0_1_V = 3,
        PROCESS_0_P1_V = 4,

        PROCESS_PLUS_MINUS_10_V = 5,
        PROCESS_PLUS_MINUS_1_V = 6,
        PROCESS_PLUS_MINUS_P1_V = 7,
        PROCESS_PLUS_MINUS_P05_V = 8,

        PROCESS_0_2_V = 9
    };

    /// <summary>
    /// Type_RTD defines the Resistive Thermal Device types supported by the SmartSensor.
    /// </summary>
    public enum SmartSensor_Type_RTD {
		RTD_385_100 = 0,
		RTD_385_500 = 1,
		RTD_385_1000 = 2,
		RTD_392_100 = 3,
		RTD_3916_100 = 4
    };

    /// <summary>
    /// Type_TC defines the Thermocouple types supported by the SmartSensor.
    /// </summary>
    public enum SmartSensor_Type_TC {
		TYPE_J = 0,
		TYPE_K = 1,
		TYPE_T = 2,
		TYPE_E = 3,
		TYPE_N = 4,
		TYPE_DNJ = 5,
		TYPE_R = 6,
		TYPE_S = 7,
		TYPE_B = 8,
		TYPE_C = 9,

		/// <summary>
		/// One above TYPE_C, so it equals the number of thermocouple types.
		/// </summary>
		END_OF_TC_TYPES = 10
    };
    
    /// <summary>
    /// SmartSensor_VariableSelect is used to select various Variable Spaces to the SmartSensor system.
    /// </summary>
    public enum SmartSensor_VariableSelect : uint {
        /// <summary>
        /// The low five bits hold an index from 0 to 31 and bits 5 and 6 select the space. For
        /// 0x45, the space is FBA_SELECT (0x40) and the index is 5.
        /// </summary>
        INDEX_FIELD = 0x0000001F,
        STD_SELECT = 0x00000000,
        BPA_SELECT = 0x00000020,
        FBA_SELECT = 0x00000040,
        SPC_SELECT = 0x00000060,
        VARIABLE_SPACE_MASK = 0x00000060,
        OPT_SELECT = 0x00000080
    };

    /// <summary>
    /// SmartSensor_VariableSelect_Base is used to describe the various Variable Spaces available.
    /// </summary>
    public enum SmartSensor_VariableSelect_Base : uint {
        /// <summary>
        /// Sensors, readings, outputs and holding registers start 4 apart. That covers the 3
        /// entries allowed by MAXSENSORS, MAXOUTPUTS and MAXHOLDINGREGISTERS.
        /// </summary>
        SENSORS = 0x0000,
        READINGS = 0x0004,
        OUTPUTS = 0x0008,
        HOLDING = 0x000C,
        PARAMETERS = 0x0010,
        BLOCK_PARAMETERS = 0x0020,
        BLOCK_VALUES = 0x0040,
        SCALING_VALUES = 0x0060,
        SPECIAL_REGISTERS = 0x0070,
        CONSTANT_VALUES = 0x0080
    };

    /// <summary>
    /// SmartSensor_VariableSpace is used to describe the various Variable Spaces available.
    /// </summary>
    public enum SmartSensor_VariableSpace {
        /// <summary>
        /// These values match STD_SELECT, BPA_SELECT, FBA_SELECT and SPC_SELECT in
        /// SmartSensor_VariableSelect.
        /// </summary>
        PARAMETER_SPACE = 0x00,
        FB_PARAMETER_SPACE = 0x20,
        BLOCK_SPACE = 0x40,
        SPECIAL_REGISTER_SPACE = 0x60,

        LAST_READING_SPACE = 0x80,
        SENSOR_READING_SPACE = 0x81
    };

    /// <summary>
    /// String_Escape_Codes are some constants used to define various arguments when reading things like the Block Map
    /// </summary>
    public enum String_Escape_Codes {
		/// <summary>
		/// Shares the value 0 with FIELD_SHIFT_0 and FIELD_SHIFT_SHIFT. Converting 0 to a name may
		/// give any of them, so compare values, not names.
		/// </summary>
		ENDOFSTRING = 0,
		ESCAPE_CODE_MASK = 0x80,
		SPECIFIC_CODE_MASK = 0x08,

		SHIFT_WIDTH_CODE = 0x81,

        // Various shift flags
		FIELD_SHIFT_0 = 0,
        /// <summary>
        /// FIELD_SHIFT_1 to FIELD_SHIFT_7 take 1 to 7 by implicit increment, so a member inserted
        /// above them would renumber them.
        /// </summary>
        FIELD_SHIFT_1,
        FIELD_SHIFT_2,
        FIELD_SHIFT_3,
        FIELD_SHIFT_4,
        FIELD_SHIFT_5,
        FIELD_SHIFT_6,
        FIELD_SHIFT_7,
		FIELD_SHIFT_MASK = 0x07,
		FIELD_SHIFT_SHIFT = 0,

        // Various width flags
		FIELD_WIDTH_1 = 0x90,   // 0x90
        FIELD_WIDTH_2 = 0xA0,   // 0xA0
        FIELD_WIDTH_3 = 0xB0,   // 0xB0
        FIELD_WIDTH_4 = 0xC0,   // 0xC0
        FIELD_WIDTH_5 = 0xD0,   // 0xD0
        FIELD_WIDTH_6 = 0xE0,   // 0xE0
        FIELD_WIDTH_7 = 0xF0,   // 0xF0
		FIELD_WIDTH_MASK = 0x70,
		FIELD_WIDTH_SHIFT = 4,

        // Interpretation code
		SENSOR_TYPE = 0x88,
		SENSOR_CAL_TYPE = 0x89,
		OUTPUT_TYPE = 0x8C,

		/// <summary>
		/// The parameter number is in the low three bits: 0x9D &amp; 0x07 is 5. USER_CALIBRATE_0 to
		/// USER_CALIBRATE_7 follow the same pattern from 0xC8.
		/// </summary>
		SENSOR_PARAMETER_0 = 0x98,
		SENSOR_PARAMETER_1 = 0x99,
		SENSOR_PARAMETER_2 = 0x9A,
		SENSOR_PARAMETER_3 = 0x9B,
		SENSOR_PARAMETER_4 = 0x9C,
		SENSOR_PARAMETER_5 = 0x9D,
		SENSOR_PARAMETER_6 = 0x9E,
		SENSOR_PARAMETER_7 = 0x9F,

		PARAMETER_NAME = 0xA8,
        FB_PARAMETER_NAME = 0xA9,
        FB_NAME = 0xAA,

		USER_CALIBRATE_0 = 0xC8,
		USER_CALIBRATE_1 = 0xC9,
		USER_CALIBRATE_2 = 0xCA,
		USER_CALIBRATE_3 = 0xCB,
		USER_CALIBRATE_4 = 0xCC,
		USER_CALIBRATE_5 = 0xCD,
		USER_CALIBRATE_6 = 0xCE,
		USER_CALIBRATE_7 = 0xCF,
		USER_CALIBRATE = 0xD8,
		USER_CALIBRATION_NAME = 0xFB,

		CONFIG_LIST = 0xFC,
		DEVICE_NAME_STRING = 0xFD,
		CALIBRATIONLIST = 0xFE,
		ENDOFLIST = 0xFF
    };

    /// <summary>
    /// Options available for these products
    /// </summary>
    public enum Sub_GHz_Options : ushort {
        PELDENOR_SUB_915 = 0x100,
        PELDENOR_SUB_863 = 0x200,

        PELDENOR_SUB_433 = 0x300,

        /// <summary>
        /// Bits 8 to 10 hold the band as a code. PELDENOR_SUB_433 (0x300) equals the other two
        /// ORed, so compare (value &amp; RADIO_BAND) for equality. HIGH_POWER is a separate bit.
        /// </summary>
        RADIO_BAND = 0x700,
        HIGH_POWER = 0x8000
    };

}
