/*
 * Declares only enumerations, with no methods or shared state: Modbus register addresses for a
 * SmartSensor device, offsets into its factory and index spaces, and the bit layouts of words held
 * in those registers. Packed fields are read by AND-ing a word with a *_MASK member and shifting
 * right by the matching *_SHIFT member, and written the reverse way. Function-block words decode
 * their low byte through SmartSensor_BlockControl and SmartSensor_BlockType, and the alarm,
 * control, math and EOP enums place their own values in the same bits 5–6. No enum has the Flags
 * attribute, so a combined value formats as a number unless it equals a member.
 */
namespace Peldenor.Sensor.SmartSensor
{
    #region SMartSensor enumerations
    /// <summary>
    /// NON through N_Ext take the implicit values 0 to 3. That is the same range produced by
    /// masking a math-block word with SmartSensor_MathBlock_Controls.EXTENSIONS and shifting right
    /// by EXTENSIONSHIFT; for example 0x40 yields 2, Two_Ext.
    /// </summary>
    public enum SmartSensor_MathExtension
    {
        NON = 0,
        One_Ext,
        Two_Ext,
        N_Ext
    }

    /// <summary>
    /// SmartSensor Error CODES
    /// </summary>
    /// <remarks>
    /// Defined Error Codes and Error Masks for the "Error Register"
    /// </remarks>
    public enum SmartSensor_Errors
    {
        /// <summary>
        /// Each code sets only the high byte and leaves the low byte 0x00. OP_VOLTAGE_TEMPERATURE
        /// equals OP_TEMPERATURE | OP_VOLTAGE (0xc100 | 0xc200 = 0xc300), so a value carrying both
        /// conditions matches that member exactly rather than needing a bit test.
        /// </summary>
        OP_TEMPERATURE				        = 0xc100,   // Register Value
        OP_VOLTAGE					        = 0xc200,   // Register Value
        OP_VOLTAGE_TEMPERATURE		        = 0xc300,   // Register Value
        TIMEOUT						        = 0x9100,   // Register Value

        WATCHDOG					        = 0x9200,   // Device Power Status at Startup
        BROWNOUT					        = 0x9300    // Device Power Status at Startup
    };

    /// <summary>
    /// SmartSensor Configuration
    /// </summary>
    /// <remarks>
    /// Defined Values for the "IO" Device Configuration register
    /// </remarks>
    public enum SmartSensor_Config
    {
        /// <summary>
        /// Members occupy bits 7 to 4 of the byte, and USER_ASSIGNED is the two top bits together
        /// (0x80 | 0x40 = 0xC0). Test a register for USER_ASSIGNED with (value &amp; 0xC0) == 0xC0,
        /// because a plain equality check fails once APPLY_SCALING or LOCKED is also set. Without
        /// the Flags attribute, AVAILABLE | APPLY_SCALING (0xA0) formats as 160.
        /// </summary>
        AVAILABLE				            = 0x80,
        CHANNEL					            = 0x40,
        USER_ASSIGNED				        = (AVAILABLE | CHANNEL),
        APPLY_SCALING				        = 0x20,
        LOCKED					            = 0x10,
    }

    /// <summary>
    /// SmartSensor Control Overrides
    /// </summary>
    /// <remarks>
    /// Defined Values for the "SmartSensor_Override" control register
    /// </remarks>
    public enum SmartSensor_Controls
    {
        /// <summary>
        /// Each of the sixteen members is a distinct single bit from 0x0001 to 0x8000. Together
        /// they cover every bit of a 16-bit register, so any combination fits in a ushort; test one
        /// with (value &amp; (int)member) != 0.
        /// </summary>
        ENABLE_SENSOR_CHANGE_LOG	        = 0x0001,
        ENABLE_POWER_CHANGE_LOG		        = 0x0002,
        ENABLE_HEALTH_FAULT_LOG		        = 0x0004,
        ENABLE_TIME_CHANGE_LOG		        = 0x0008,

        ENABLE_EVENT_0_READ			        = 0x0010,
        ENABLE_EVENT_0_LOG			        = 0x0020,
        ENABLE_EVENT_1_READ			        = 0x0040,
        ENABLE_EVENT_1_LOG			        = 0x0080,

        ENABLE_INTR_READ			        = 0x0100,
        ENABLE_INTR_LOG				        = 0x0200,
        ENABLE_INTERNAL_READ		        = 0x0400,
        ENABLE_LOG_TRACKING			        = 0x0800,

        ENABLE_FUNCTION_BLOCK		        = 0x1000,
        ENABLE_HEALTH_MONITOR		        = 0x2000,
        ENABLE_LOG_OVERWRITE		        = 0x4000,
        ENABLE_RTC					        = 0x8000,
    }

    /// <summary>
    /// SmartSensor Modbus Registers
    /// </summary>
    public enum SS_Modbus_Register
    {
        /// <summary>
        /// Address map for the Modbus register space from 0xf000. Explicit values fix the start of
        /// each group, and the gaps show which entries span more than one 16-bit register:
        /// DEVICE_ID, FIRMWARE_VERSION and HARDWARE_VERSION each take two.
        /// </summary>
        DEVICE_ID                           = 0xf000,
        FIRMWARE_VERSION                    = 0xf002,
        HARDWARE_VERSION                    = 0xf004,
        LIST_INDEX_BLOCK_START              = 0xf006,

        /// <summary>
        /// Members without an initializer count up by one from LIST_INDEX_BLOCK_START, so
        /// USER_HOURS is 0xf007 and TRIGGER_REQUESTS is 0xf013. Inserting or reordering a member
        /// here shifts every following implicit address.
        /// </summary>
        USER_HOURS,
        EVENT_0_TIMEBASE,
        EVENT_1_TIMEBASE,
        SYSTEM_CONTROL,
        INTERRUPT_STATUS,
        INTERRUPT_CONTROL,
        NUMBEROFIO,
        OPERATING_PARM,
        FAULT_STATUS,
        EVENT_0_TIMER,
        EVENT_1_TIMER,
        SYSTEM_STATUS,
        TRIGGER_REQUESTS,
        EXTRACT_START_TIME,
        /// <summary>
        /// EXTRACT_START_TIME lands on 0xf014. The +2 steps make it and EXTRACT_END_TIME two
        /// registers wide, which places EXTRACT_END_TIME at 0xf016 and INDEX_REGISTER at 0xf018.
        /// </summary>
        EXTRACT_END_TIME			        = (EXTRACT_START_TIME + 2),
        INDEX_REGISTER                      = (EXTRACT_END_TIME + 2),
        INDEX_DATA,
        TUNNEL_DATA,
        NUMBER_OF_RECORDS,
        CURRENT_TIME,
        /// <summary>
        /// Counting reaches CURRENT_TIME at 0xf01c, so this explicit 0xf01e leaves CURRENT_TIME two
        /// registers wide. From here on, each sensor and extract entry is set explicitly at a step
        /// of 2.
        /// </summary>
        SENSOR_0_DATA                       = 0xf01e,
        SENSOR_1_DATA                       = 0xf020,
        SENSOR_2_DATA                       = 0xf022,
        SENSOR_3_DATA                       = 0xf024,
        EXTRACT_TIME                        = 0xf026,
        EXTRACT_0_DATA                      = 0xf028,
        EXTRACT_1_DATA                      = 0xf02a,
        EXTRACT_2_DATA                      = 0xf02c,
        EXTRACT_3_DATA                      = 0xf02e,

        /// <summary>
        /// Definition and units alternate two registers apart, so sensor n's definition is at
        /// 0xf030 + 4n and its units at 0xf032 + 4n; for sensor 3 these are 0xf03c and 0xf03e. User
        /// parameter k is at 0xf040 + 2k, so k = 15 gives 0xf05e.
        /// </summary>
        SENSOR_0_DEFINITION                 = 0xf030,
        SENSOR_0_UNITS                      = 0xf032,
        SENSOR_1_DEFINITION                 = 0xf034,
        SENSOR_1_UNITS                      = 0xf036,
        SENSOR_2_DEFINITION                 = 0xf038,
        SENSOR_2_UNITS                      = 0xf03a,
        SENSOR_3_DEFINITION                 = 0xf03c,
        SENSOR_3_UNITS                      = 0xf03e,
        USER_PARAMETER_0                    = 0xf040,
        USER_PARAMETER_1                    = 0xf042,
        USER_PARAMETER_2                    = 0xf044,
        USER_PARAMETER_3                    = 0xf046,
        USER_PARAMETER_4                    = 0xf048,
        USER_PARAMETER_5                    = 0xf04a,
        USER_PARAMETER_6                    = 0xf04c,
        USER_PARAMETER_7                    = 0xf04e,
        USER_PARAMETER_8                    = 0xf050,
        USER_PARAMETER_9                    = 0xf052,
        USER_PARAMETER_10                   = 0xf054,
        USER_PARAMETER_11                   = 0xf056,
        USER_PARAMETER_12                   = 0xf058,
        USER_PARAMETER_13                   = 0xf05a,
        USER_PARAMETER_14                   = 0xf05c,
        USER_PARAMETER_15                   = 0xf05e,

        /// <summary>
        /// Gain and offset follow the same pattern: sensor n's gain is 0xf060 + 4n and its offset
        /// 0xf062 + 4n, which gives 0xf068 and 0xf06a for sensor 2.
        /// </summary>
        SENSOR_0_GAIN                       = 0xf060,
        SENSOR_0_OFFSET                     = 0xf062,
        SENSOR_1_GAIN                       = 0xf064,
        SENSOR_1_OFFSET                     = 0xf066,
        SENSOR_2_GAIN                       = 0xf068,
        SENSOR_2_OFFSET                     = 0xf06a,
        SENSOR_3_GAIN                       = 0xf06c,
        SENSOR_3_OFFSET                     = 0xf06e,

        /// <summary>
        /// Eight registers, 0xf070 to 0xf077, lie between DEVICE_NAME and OUTPUT_0, and no other
        /// member is assigned in that span.
        /// </summary>
        DEVICE_NAME                         = 0xf070,

        OUTPUT_0                            = 0xf078,
        OUTPUT_1                            = 0xf07a,
        OUTPUT_2                            = 0xf07c,
        OUTPUT_3                            = 0xf07e,

        /// <summary>
        /// CORE_VERSION sits four registers after FACTORY_DEVICE_ID. RTC_CALIBRATION and
        /// FEATURE_BITS count on to 0xf087 and 0xf088, and the explicit 0xf08a below gives
        /// FEATURE_BITS two registers.
        /// </summary>
        FACTORY_DEVICE_ID			        = 0xf080,
        CORE_VERSION                        = 0xf084,
        BLOCKSTART_RETRY                    = 0xf086,
        RTC_CALIBRATION,
        FEATURE_BITS,

        /// <summary>
        /// Implicit counting runs from here up to CALIBRATION_DATE at 0xf095 and OPERATING_TIME at
        /// 0xf096. The explicit CALIBRATION_TIME of 0xf098 keeps OPERATING_TIME two registers wide.
        /// </summary>
        DEFAULT_EVENT_0_TIMEBASE            = 0xf08a,
        DEFAULT_EVENT_1_TIMEBASE,
        DEFAULT_SYSTEM_CONTROL,
        DEFAULT_INTERRUPT_CONTROL,
        IO_DEVICE_LIST_INDEX,
        IO_DEVICE_LIST_SELECT,

        ERROR_COUNT_0,
        ERROR_COUNT_1,
        ERROR_COUNT_2,
        ERROR_COUNT_3,
        MANUFACTURED_DATE,
        CALIBRATION_DATE,
        OPERATING_TIME,
        CALIBRATION_TIME                    = 0xf098,

        /// <summary>
        /// The four descriptors take 0xf09a to 0xf09d. BASE_HARDWARE_TYPE then counts to 0xf09e,
        /// SEEK_SKIP_SIZE to 0xf09f and IO_DEVICE_LIST_NAMES to 0xf0a0.
        /// </summary>
        OUTPUT_0_DESCRIPTOR                 = 0xf09a,
        OUTPUT_1_DESCRIPTOR,
        OUTPUT_2_DESCRIPTOR,
        OUTPUT_3_DESCRIPTOR,
        BASE_HARDWARE_TYPE,
        SEEK_SKIP_SIZE,
        IO_DEVICE_LIST_NAMES,

        /// <summary>
        /// CALIBRATION_DATA at 0xF100 leaves 0xC0 registers before USER_PASSWORD at 0xf1c0, and the
        /// two password entries are 8 registers apart.
        /// </summary>
        CALIBRATION_DATA			        = 0xF100,
        USER_PASSWORD				        = 0xf1c0,
        NETWORK_PASSWORD                    = 0xf1c8,

        /// <summary>
        /// Starts a run of single-register entries at 0xF1e0 that ends with MODBUS_ADDRESS_RANGE at
        /// 0xF1e7. These members have other values than the like-named ones in
        /// SS_Modbus_ZW_Extension_Register.
        /// </summary>
        I2C_ADDRESS					        = 0xF1e0,
        SERIAL_CONFIG,
        MODBUS_ADDRESS,
        HIGH_SPEED_CONTROL,
        CURRENT_I2C_ADDRESS,
        LAST_RESET,
        EXTENSION_CONTROL_REGISTER,
        MODBUS_ADDRESS_RANGE,

        /// <summary>
        /// OUTPUT_SCALE_LOW_HIGH and OUTPUT_0_LOW_SCALE share 0xF1f0. With duplicate values,
        /// Enum.ToString and Enum.GetName can return either name, so compare numbers rather than
        /// formatted text. Output n's low scale is 0xF1f0 + 4n and its high scale two registers
        /// further on; for output 3 these are 0xF1fc and 0xF1fe.
        /// </summary>
        OUTPUT_SCALE_LOW_HIGH		        = 0xF1f0,	// NOT SMARTSENSOR
        OUTPUT_0_LOW_SCALE			        = 0xF1f0,
        OUTPUT_0_HIGH_SCALE                 = 0xF1f2,
        OUTPUT_1_LOW_SCALE                  = 0xF1f4,
        OUTPUT_1_HIGH_SCALE                 = 0xF1f6,
        OUTPUT_2_LOW_SCALE                  = 0xF1f8,
        OUTPUT_2_HIGH_SCALE                 = 0xF1fa,
        OUTPUT_3_LOW_SCALE                  = 0xF1fc,
        OUTPUT_3_HIGH_SCALE                 = 0xF1fe,

        /// <summary>
        /// Block spaces start at explicit addresses. The four config name lists are 0x20 apart, so
        /// output n's list begins at 0xF380 + 0x20n.
        /// </summary>
        FB_PROGRAM					        = 0xF200,
        FB_PARAMETERS				        = 0xF300,
        FB_PARAMETER_TYPES			        = 0xF340,
        FB_BLOCK_CONTROL_STATUS		        = 0xF360,
        OUTPUT_0_CONFIG_NAME_LIST	        = 0xF380,
        OUTPUT_1_CONFIG_NAME_LIST	        = 0xF3a0,
        OUTPUT_2_CONFIG_NAME_LIST	        = 0xF3c0,
        OUTPUT_3_CONFIG_NAME_LIST	        = 0xF3e0,

        /// <summary>
        /// Each sensor has a 0x80-register space (0xF400, 0xF480, 0xF500, 0xF580) with the same
        /// inner layout, so sensor n's entry at offset k is 0xF400 + 0x80n + k. PRECISION,
        /// FUNCTION, RESERVED and MINVALUE count on from IPSO_OBJECTTYPE at offset 0x54 to 0x58.
        /// The explicit MAXVALUE at 0x5a then gives MINVALUE two registers.
        /// </summary>
        SENSOR_0_SPACE				        = 0xF400,
        SENSOR_0_IPSO_OBJECTTYPE	        = (SENSOR_0_SPACE + 0x54),
        SENSOR_0_IPSO_PRECISION,
        SENSOR_0_FUNCTION,
        SENSOR_0_IPSO_RESERVED,
        SENSOR_0_IPSO_MINVALUE,
        SENSOR_0_IPSO_MAXVALUE		        = (SENSOR_0_SPACE + 0x5a),
        SENSOR_0_IPSO_MINRANGE		        = (SENSOR_0_SPACE + 0x5c),
        SENSOR_0_IPSO_MAXRANGE		        = (SENSOR_0_SPACE + 0x5e),
        /// <summary>
        /// Four parameter groups follow from offset 0x60, each eight registers long, with VALUE,
        /// MINIMUM, MAXIMUM and STEP two apart. Parameter p's VALUE sits at offset 0x60 + 8p, so
        /// sensor 0's parameter 2 value is 0xF470.
        /// </summary>
        SENSOR_0_PARAMETER_0_VALUE	        = (SENSOR_0_SPACE + 0x60),
        SENSOR_0_PARAMETER_0_MINIMUM        = (SENSOR_0_SPACE + 0x62),
        SENSOR_0_PARAMETER_0_MAXIMUM        = (SENSOR_0_SPACE + 0x64),
        SENSOR_0_PARAMETER_0_STEP           = (SENSOR_0_SPACE + 0x66),
        /// <summary>
        /// The CALIBRATE names are aliases holding the same values as the PARAMETER entries, so
        /// formatting one of these values may print either name.
        /// </summary>
        SENSOR_0_CALIBRATE_0_VALUE	        = SENSOR_0_PARAMETER_0_VALUE,
        SENSOR_0_CALIBRATE_0_MINIMUM        = SENSOR_0_PARAMETER_0_MINIMUM,
        SENSOR_0_CALIBRATE_0_MAXIMUM        = SENSOR_0_PARAMETER_0_MAXIMUM,
        SENSOR_0_CALIBRATE_0_STEP           = SENSOR_0_PARAMETER_0_STEP,
        SENSOR_0_PARAMETER_1_VALUE          = (SENSOR_0_SPACE + 0x68),
        SENSOR_0_PARAMETER_1_MINIMUM        = (SENSOR_0_SPACE + 0x6a),
        SENSOR_0_PARAMETER_1_MAXIMUM        = (SENSOR_0_SPACE + 0x6c),
        SENSOR_0_PARAMETER_1_STEP           = (SENSOR_0_SPACE + 0x6e),
        SENSOR_0_CALIBRATE_1_VALUE	        = SENSOR_0_PARAMETER_1_VALUE,
        SENSOR_0_CALIBRATE_1_MINIMUM        = SENSOR_0_PARAMETER_1_MINIMUM,
        SENSOR_0_CALIBRATE_1_MAXIMUM        = SENSOR_0_PARAMETER_1_MAXIMUM,
        SENSOR_0_CALIBRATE_1_STEP           = SENSOR_0_PARAMETER_1_STEP,
        SENSOR_0_PARAMETER_2_VALUE          = (SENSOR_0_SPACE + 0x70),
        SENSOR_0_PARAMETER_2_MINIMUM        = (SENSOR_0_SPACE + 0x72),
        SENSOR_0_PARAMETER_2_MAXIMUM        = (SENSOR_0_SPACE + 0x74),
        SENSOR_0_PARAMETER_2_STEP           = (SENSOR_0_SPACE + 0x76),
        SENSOR_0_CALIBRATE_2_VALUE	        = SENSOR_0_PARAMETER_2_VALUE,
        SENSOR_0_CALIBRATE_2_MINIMUM        = SENSOR_0_PARAMETER_2_MINIMUM,
        SENSOR_0_CALIBRATE_2_MAXIMUM        = SENSOR_0_PARAMETER_2_MAXIMUM,
        SENSOR_0_CALIBRATE_2_STEP           = SENSOR_0_PARAMETER_2_STEP,
        SENSOR_0_PARAMETER_3_VALUE          = (SENSOR_0_SPACE + 0x78),
        SENSOR_0_PARAMETER_3_MINIMUM        = (SENSOR_0_SPACE + 0x7a),
        SENSOR_0_PARAMETER_3_MAXIMUM        = (SENSOR_0_SPACE + 0x7c),
        SENSOR_0_PARAMETER_3_STEP           = (SENSOR_0_SPACE + 0x7e),
        SENSOR_0_CALIBRATE_3_VALUE	        = SENSOR_0_PARAMETER_3_VALUE,
        SENSOR_0_CALIBRATE_3_MINIMUM        = SENSOR_0_PARAMETER_3_MINIMUM,
        SENSOR_0_CALIBRATE_3_MAXIMUM        = SENSOR_0_PARAMETER_3_MAXIMUM,
        SENSOR_0_CALIBRATE_3_STEP           = SENSOR_0_PARAMETER_3_STEP,

        SENSOR_1_SPACE				        = 0xF480,
        SENSOR_1_IPSO_OBJECTTYPE	        = (SENSOR_1_SPACE + 0x54),
        SENSOR_1_IPSO_PRECISION,
        SENSOR_1_FUNCTION,
        SENSOR_1_IPSO_RESERVED,
        SENSOR_1_IPSO_MINVALUE,
        SENSOR_1_IPSO_MAXVALUE		        = (SENSOR_1_SPACE + 0x5a),
        SENSOR_1_IPSO_MINRANGE		        = (SENSOR_1_SPACE + 0x5c),
        SENSOR_1_IPSO_MAXRANGE		        = (SENSOR_1_SPACE + 0x5e),
        SENSOR_1_PARAMETER_0_VALUE	        = (SENSOR_1_SPACE + 0x60),
        SENSOR_1_PARAMETER_0_MINIMUM        = (SENSOR_1_SPACE + 0x62),
        SENSOR_1_PARAMETER_0_MAXIMUM        = (SENSOR_1_SPACE + 0x64),
        SENSOR_1_PARAMETER_0_STEP           = (SENSOR_1_SPACE + 0x66),
        SENSOR_1_PARAMETER_1_VALUE          = (SENSOR_1_SPACE + 0x68),
        SENSOR_1_PARAMETER_1_MINIMUM        = (SENSOR_1_SPACE + 0x6a),
        SENSOR_1_PARAMETER_1_MAXIMUM        = (SENSOR_1_SPACE + 0x6c),
        SENSOR_1_PARAMETER_1_STEP           = (SENSOR_1_SPACE + 0x6e),
        SENSOR_1_PARAMETER_2_VALUE          = (SENSOR_1_SPACE + 0x70),
        SENSOR_1_PARAMETER_2_MINIMUM        = (SENSOR_1_SPACE + 0x72),
        SENSOR_1_PARAMETER_2_MAXIMUM        = (SENSOR_1_SPACE + 0x74),
        SENSOR_1_PARAMETER_2_STEP           = (SENSOR_1_SPACE + 0x76),
        SENSOR_1_PARAMETER_3_VALUE          = (SENSOR_1_SPACE + 0x78),
        SENSOR_1_PARAMETER_3_MINIMUM        = (SENSOR_1_SPACE + 0x7a),
        SENSOR_1_PARAMETER_3_MAXIMUM        = (SENSOR_1_SPACE + 0x7c),
        SENSOR_1_PARAMETER_3_STEP           = (SENSOR_1_SPACE + 0x7e),

        /// <summary>
        /// As for sensor 0, each CALIBRATE entry reuses a PARAMETER address. For example, sensor
        /// 1's CALIBRATE_2_VALUE is 0xF480 + 0x70 = 0xF4F0.
        /// </summary>
        SENSOR_1_CALIBRATE_0_VALUE	        = SENSOR_1_PARAMETER_0_VALUE,
        SENSOR_1_CALIBRATE_0_MINIMUM        = SENSOR_1_PARAMETER_0_MINIMUM,
        SENSOR_1_CALIBRATE_0_MAXIMUM        = SENSOR_1_PARAMETER_0_MAXIMUM,
        SENSOR_1_CALIBRATE_0_STEP           = SENSOR_1_PARAMETER_0_STEP,
        SENSOR_1_CALIBRATE_1_VALUE	        = SENSOR_1_PARAMETER_1_VALUE,
        SENSOR_1_CALIBRATE_1_MINIMUM        = SENSOR_1_PARAMETER_1_MINIMUM,
        SENSOR_1_CALIBRATE_1_MAXIMUM        = SENSOR_1_PARAMETER_1_MAXIMUM,
        SENSOR_1_CALIBRATE_1_STEP           = SENSOR_1_PARAMETER_1_STEP,
        SENSOR_1_CALIBRATE_2_VALUE	        = SENSOR_1_PARAMETER_2_VALUE,
        SENSOR_1_CALIBRATE_2_MINIMUM        = SENSOR_1_PARAMETER_2_MINIMUM,
        SENSOR_1_CALIBRATE_2_MAXIMUM        = SENSOR_1_PARAMETER_2_MAXIMUM,
        SENSOR_1_CALIBRATE_2_STEP           = SENSOR_1_PARAMETER_2_STEP,
        SENSOR_1_CALIBRATE_3_VALUE	        = SENSOR_1_PARAMETER_3_VALUE,
        SENSOR_1_CALIBRATE_3_MINIMUM        = SENSOR_1_PARAMETER_3_MINIMUM,
        SENSOR_1_CALIBRATE_3_MAXIMUM        = SENSOR_1_PARAMETER_3_MAXIMUM,
        SENSOR_1_CALIBRATE_3_STEP           = SENSOR_1_PARAMETER_3_STEP,

        /// <summary>
        /// Sensor 2's space starts at 0xF500, so IPSO_OBJECTTYPE is 0xF554. The last entry,
        /// PARAMETER_3_STEP, is 0xF57e, just below sensor 3's space.
        /// </summary>
        SENSOR_2_SPACE				        = 0xF500,
        SENSOR_2_IPSO_OBJECTTYPE	        = (SENSOR_2_SPACE + 0x54),
        SENSOR_2_IPSO_PRECISION,
        SENSOR_2_FUNCTION,
        SENSOR_2_IPSO_RESERVED,
        SENSOR_2_IPSO_MINVALUE,
        SENSOR_2_IPSO_MAXVALUE		        = (SENSOR_2_SPACE + 0x5a),
        SENSOR_2_IPSO_MINRANGE		        = (SENSOR_2_SPACE + 0x5c),
        SENSOR_2_IPSO_MAXRANGE		        = (SENSOR_2_SPACE + 0x5e),
        SENSOR_2_PARAMETER_0_VALUE	        = (SENSOR_2_SPACE + 0x60),
        SENSOR_2_PARAMETER_0_MINIMUM        = (SENSOR_2_SPACE + 0x62),
        SENSOR_2_PARAMETER_0_MAXIMUM        = (SENSOR_2_SPACE + 0x64),
        SENSOR_2_PARAMETER_0_STEP           = (SENSOR_2_SPACE + 0x66),
        SENSOR_2_PARAMETER_1_VALUE          = (SENSOR_2_SPACE + 0x68),
        SENSOR_2_PARAMETER_1_MINIMUM        = (SENSOR_2_SPACE + 0x6a),
        SENSOR_2_PARAMETER_1_MAXIMUM        = (SENSOR_2_SPACE + 0x6c),
        SENSOR_2_PARAMETER_1_STEP           = (SENSOR_2_SPACE + 0x6e),
        SENSOR_2_PARAMETER_2_VALUE          = (SENSOR_2_SPACE + 0x70),
        SENSOR_2_PARAMETER_2_MINIMUM        = (SENSOR_2_SPACE + 0x72),
        SENSOR_2_PARAMETER_2_MAXIMUM        = (SENSOR_2_SPACE + 0x74),
        SENSOR_2_PARAMETER_2_STEP           = (SENSOR_2_SPACE + 0x76),
        SENSOR_2_PARAMETER_3_VALUE          = (SENSOR_2_SPACE + 0x78),
        SENSOR_2_PARAMETER_3_MINIMUM        = (SENSOR_2_SPACE + 0x7a),
        SENSOR_2_PARAMETER_3_MAXIMUM        = (SENSOR_2_SPACE + 0x7c),
        SENSOR_2_PARAMETER_3_STEP           = (SENSOR_2_SPACE + 0x7e),

        SENSOR_2_CALIBRATE_0_VALUE	        = SENSOR_2_PARAMETER_0_VALUE,
        SENSOR_2_CALIBRATE_0_MINIMUM        = SENSOR_2_PARAMETER_0_MINIMUM,
        SENSOR_2_CALIBRATE_0_MAXIMUM        = SENSOR_2_PARAMETER_0_MAXIMUM,
        SENSOR_2_CALIBRATE_0_STEP           = SENSOR_2_PARAMETER_0_STEP,
        SENSOR_2_CALIBRATE_1_VALUE	        = SENSOR_2_PARAMETER_1_VALUE,
        SENSOR_2_CALIBRATE_1_MINIMUM        = SENSOR_2_PARAMETER_1_MINIMUM,
        SENSOR_2_CALIBRATE_1_MAXIMUM        = SENSOR_2_PARAMETER_1_MAXIMUM,
        SENSOR_2_CALIBRATE_1_STEP           = SENSOR_2_PARAMETER_1_STEP,
        SENSOR_2_CALIBRATE_2_VALUE	        = SENSOR_2_PARAMETER_2_VALUE,
        SENSOR_2_CALIBRATE_2_MINIMUM        = SENSOR_2_PARAMETER_2_MINIMUM,
        SENSOR_2_CALIBRATE_2_MAXIMUM        = SENSOR_2_PARAMETER_2_MAXIMUM,
        SENSOR_2_CALIBRATE_2_STEP           = SENSOR_2_PARAMETER_2_STEP,
        SENSOR_2_CALIBRATE_3_VALUE	        = SENSOR_2_PARAMETER_3_VALUE,
        SENSOR_2_CALIBRATE_3_MINIMUM        = SENSOR_2_PARAMETER_3_MINIMUM,
        SENSOR_2_CALIBRATE_3_MAXIMUM        = SENSOR_2_PARAMETER_3_MAXIMUM,
        SENSOR_2_CALIBRATE_3_STEP           = SENSOR_2_PARAMETER_3_STEP,

        /// <summary>
        /// Sensor 3's space runs from 0xF580 to PARAMETER_3_STEP at 0xF5fe, directly below
        /// DEVICE_EXTENSIONS at 0xF600.
        /// </summary>
        SENSOR_3_SPACE				        = 0xF580,
        SENSOR_3_IPSO_OBJECTTYPE	        = (SENSOR_3_SPACE + 0x54),
        SENSOR_3_IPSO_PRECISION,
        SENSOR_3_FUNCTION,
        SENSOR_3_IPSO_RESERVED,
        SENSOR_3_IPSO_MINVALUE,
        SENSOR_3_IPSO_MAXVALUE		        = (SENSOR_3_SPACE + 0x5a),
        SENSOR_3_IPSO_MINRANGE		        = (SENSOR_3_SPACE + 0x5c),
        SENSOR_3_IPSO_MAXRANGE		        = (SENSOR_3_SPACE + 0x5e),

        SENSOR_3_PARAMETER_0_VALUE	        = (SENSOR_3_SPACE + 0x60),
        SENSOR_3_PARAMETER_0_MINIMUM        = (SENSOR_3_SPACE + 0x62),
        SENSOR_3_PARAMETER_0_MAXIMUM        = (SENSOR_3_SPACE + 0x64),
        SENSOR_3_PARAMETER_0_STEP           = (SENSOR_3_SPACE + 0x66),

        SENSOR_3_PARAMETER_1_VALUE          = (SENSOR_3_SPACE + 0x68),
        SENSOR_3_PARAMETER_1_MINIMUM        = (SENSOR_3_SPACE + 0x6a),
        SENSOR_3_PARAMETER_1_MAXIMUM        = (SENSOR_3_SPACE + 0x6c),
        SENSOR_3_PARAMETER_1_STEP           = (SENSOR_3_SPACE + 0x6e),

        SENSOR_3_PARAMETER_2_VALUE          = (SENSOR_3_SPACE + 0x70),
        SENSOR_3_PARAMETER_2_MINIMUM        = (SENSOR_3_SPACE + 0x72),
        SENSOR_3_PARAMETER_2_MAXIMUM        = (SENSOR_3_SPACE + 0x74),
        SENSOR_3_PARAMETER_2_STEP           = (SENSOR_3_SPACE + 0x76),

        SENSOR_3_PARAMETER_3_VALUE          = (SENSOR_3_SPACE + 0x78),
        SENSOR_3_PARAMETER_3_MINIMUM        = (SENSOR_3_SPACE + 0x7a),
        SENSOR_3_PARAMETER_3_MAXIMUM        = (SENSOR_3_SPACE + 0x7c),
        SENSOR_3_PARAMETER_3_STEP           = (SENSOR_3_SPACE + 0x7e),

        /// <summary>
        /// Unlike the sensor spaces, the extension entries are one register apart,
        /// DEVICE_EXTENSIONS + 0 through + 7 (0xF600 to 0xF607). DEVICE_EXTENSION_LENGTH shares its
        /// value with DEVICE_EXTENSIONS itself.
        /// </summary>
        DEVICE_EXTENSIONS			        = 0xF600,
        DEVICE_EXTENSION_LENGTH		        = DEVICE_EXTENSIONS + 0,
        DEVICE_EXTENSION_VBAT		        = DEVICE_EXTENSIONS + 1,
        DEVICE_EXTESNION_VUSB		        = DEVICE_EXTENSIONS + 2,
        DEVICE_EXTENSION_STATUS		        = DEVICE_EXTENSIONS + 3,
        DEVICE_EXTENSION_SWITCHES	        = DEVICE_EXTENSIONS + 4,
        DEVICE_EXTENSION_BATTERY_CAP	    = DEVICE_EXTENSIONS + 5,
        DEVICE_EXTENSION_CONTROL	        = DEVICE_EXTENSIONS + 6,
        DEVICE_EXTENSION_PROBE_STATUS	    = DEVICE_EXTENSIONS + 7,
        DEVICE_EXTENSION_NAMES		        = 0xF620,
        DEVICE_EXTENSION_INTERFACE_PASSWORD  = 0xF678,
        SCRATCH_PAD					        = 0xF680,
        /// <summary>
        /// SENSOR_NAMES, OUTPUT_NAMES and PARAMETER_NAMES start 0x20 registers apart.
        /// </summary>
        SENSOR_NAMES				        = 0xF700,
        OUTPUT_NAMES				        = 0xF720,
        PARAMETER_NAMES				        = 0xF740,
        COMPLIANCE_CERTIFICATE		        = 0xf7e0,
    }

    /// <summary>
    /// Counts up from 0XF600, the same base as SS_Modbus_Register.DEVICE_EXTENSIONS. EXTENSION_SIZE
    /// through SWITCHES equal DEVICE_EXTENSION_LENGTH through DEVICE_EXTENSION_SWITCHES (0xF600 to
    /// 0xF604). MODBUS_ADDRESS and SERIAL_CONFIG take 0xF605 and 0xF606, the values of
    /// DEVICE_EXTENSION_BATTERY_CAP and DEVICE_EXTENSION_CONTROL. They differ from
    /// SS_Modbus_Register's MODBUS_ADDRESS and SERIAL_CONFIG at 0xF1e2 and 0xF1e1.
    /// </summary>
    public enum SS_Modbus_ZW_Extension_Register
    {
        EXTENSION_SIZE = 0XF600,
        BATTERY_VOLTAGE,
        POWER_VOLTAGE,
        BOARD_STATUS,
        SWITCHES,
        MODBUS_ADDRESS,
        SERIAL_CONFIG,
    };

    /// <summary>
    /// SmartSensor DataTypes
    /// <remarks>
    /// These are 3 bit descriptions of the data type value for each IO, saved
    /// into the factory configuration area, in the hight register of the IO
    /// configuration longs
    /// </remarks>
    /// </summary>
    public enum SmartSensor_DataTypes
    {
        /// <summary>
        /// The three flags are bits 5, 6 and 7 of one byte and can be OR-ed, for example
        /// CALIBRATIONENABLE | SMART_SENSE = 0xA0. Bits 0 to 4 have no member here.
        /// </summary>
        CALIBRATIONENABLE		= 0x20,
        SENSOR_WRITEABLE		= 0x40,
        SMART_SENSE				= 0x80,
    }

    /// <summary>
    /// IPSO Function Types
    /// <remarks>
    /// These are the defined functions for the sensor calibration commands.    
    /// This deals with the data and actions function
    /// </remarks>
    /// </summary>
    public enum Sensor_Function_Types : ushort
    {
        /// <summary>
        /// C# has no octal literals, so 01 is simply 1. RESET_IPSO_MINMAX uses the low byte, while
        /// each calibration member below is one bit of the high byte, from (1&lt;&lt;8) = 0x0100 up
        /// to (0x20&lt;&lt;8) = 0x2000. A low-byte code and high-byte flags can therefore share one
        /// ushort without overlapping.
        /// </summary>
        RESET_IPSO_MINMAX		            = 01,

        SENSOR_CALIBRATE_START	            = (1<<8),
        SENSOR_CAPTURE_LOW		            = (2<<8),
        SENSOR_CAPTURE_HIGH		            = (4<<8),
        SENSOR_CALIBRATE_MODE	            = (8<<8),
        SENSOR_CALIBRATE_STATUS	            = (0x10<<8),
        SENSOR_CALIBRATE_RESET	            = (0x20<<8)

    }
    
    /// <summary>
    /// Packs three independent choices into one value: bits 0–1 for the low range, bits 2–3 for the
    /// high range and bit 4 for the system case. Every *_LOW member is 0, so it is what remains
    /// when nothing is OR-ed in. For example, LOW_RANGE_ERROR_PASSTHRU | HIGH_RANGE_ERROR_HIGH |
    /// SYSTEM_ERROR_HIGH = 2 | 4 | 16 = 0x16, and the high-range choice reads back as (0x16
    /// &gt;&gt; 2) &amp; 3 = 1. No member names the value 3 in either two-bit field.
    /// </summary>
    public enum SmartSensor_4_20_mA_Info
    {
        LOW_RANGE_ERROR_LOW     = 0,
        LOW_RANGE_ERROR_HIGH    = (1),
        LOW_RANGE_ERROR_PASSTHRU = (2),

        HIGH_RANGE_ERROR_LOW    = (0),
        HIGH_RANGE_ERROR_HIGH   = (1 << 2),
        HIGH_RANGE_ERROR_PASSTHRU = (2 << 2),

        SYSTEM_ERROR_LOW        = (0),
        SYSTEM_ERROR_HIGH       = (1 << 4),
    }

    /// <summary>
    /// SmartSensor factory configuration register addresses (from factory)
    /// </summary>
    public enum SmartSensor_Factory_Index
    {
        /// <summary>
        /// Offsets are even: the leading entries are 4 apart and the timebase, control and
        /// error-count entries 2 apart. Adding half of an offset to 0xf080 gives the like-named
        /// SS_Modbus_Register address for several entries, for example FEATURE_BITS 16 → 0xf088,
        /// DEFAULT_EVENT_0_TIMEBASE 20 → 0xf08a and CALIBRATION_TIME 48 → 0xf098.
        /// </summary>
        DEVICEID                    = 0,
        HARDWARE_VERSION            = 4,
        CORE_VERSION                = 8,
        HARDWARE_INFO		        = 12,

        FEATURE_BITS		        = 16,
        DEFAULT_EVENT_0_TIMEBASE    = 20,    
        DEFAULT_EVENT_1_TIMEBASE    = 22,    
        DEFAULT_CONTROL             = 24,    
        DEFAULT_INTERRUPT           = 26,

        SENSOR_LIST_SELECT          = 28,
        SENSOR_LIST_INDEX           = 30,
        SENSOR_0_ERROR_COUNT        = 32,
        SENSOR_1_ERROR_COUNT        = 34,
        SENSOR_2_ERROR_COUNT        = 36,
        SENSOR_3_ERROR_COUNT        = 38,

        MANUFACTURED_DATE           = 40,
        CALIBRATION_DATE            = 40,
        OPERATING_TIME		        = 44,
        CALIBRATION_TIME	        = 48,

        /// <summary>
        /// Output configurations are 2 apart, so output n is at 52 + 2n; output 3 gives 58.
        /// </summary>
        OUTPUT_0_CONFIGURATION	    = 52,
        OUTPUT_1_CONFIGURATION	    = 54,
        OUTPUT_2_CONFIGURATION	    = 56,
        OUTPUT_3_CONFIGURATION	    = 58,

        BASE_HARDWARE_TYPE          = 60,
        SENTINEL_DEVICE_TYPE        = 62,

        SENSOR_LIST_NAMES           = 64,
    }

    /// <summary>
    /// Each of the sixteen enable bits sits at the same position as the like-named bit in
    /// SmartSensor_Interrupt_Status, from SENSOR_CHANGE at 0x0001 to FB_INTR_7 at 0x8000. Because
    /// of this, (status &amp; enable) keeps exactly the status bits whose enable bit is also set.
    /// </summary>
    public enum SmartSensor_Interrupt_Control
    {
        ENABLE_SENSOR_CHANGE_INTR = 0x0001,
        ENABLE_POWER_CHANGE_INTR = 0x0002,
        ENABLE_HEALTH_FAULT_INTR = 0x0004,
        ENABLE_EVENT_0_INTR      = 0x0008,

        ENABLE_EVENT_1_INTR    = 0x0010,
        ENABLE_DATA_READY_INTR = 0x0020,
        ENABLE_FUNCTION_BLOCK_INTR = 0x0040,
        ENABLE_LOG_DATA_READY_INTR = 0x0080,

        /// <summary>
        /// The eight FB_INTR bits fill the high byte, so function-block interrupt k is 0x0100
        /// &lt;&lt; k; k = 3 gives 0x0800.
        /// </summary>
        ENABLE_FB_INTR_0       = 0x0100,
        ENABLE_FB_INTR_1       = 0x0200,
        ENABLE_FB_INTR_2       = 0x0400,
        ENABLE_FB_INTR_3       = 0x0800,

        ENABLE_FB_INTR_4       = 0x1000,
        ENABLE_FB_INTR_5       = 0x2000,
        ENABLE_FB_INTR_6       = 0x4000,
        ENABLE_FB_INTR_7       = 0x8000
    }

    /// <summary>
    /// Bit positions mirror SmartSensor_Interrupt_Control one for one, so a numeric cast between
    /// the two enums maps each status bit onto its enable bit.
    /// </summary>
    public enum SmartSensor_Interrupt_Status
    {
        SENSOR_CHANGE_INTR      = 0x0001,
        POWER_CHANGE_INTR       = 0x0002,
        HEALTH_FAULT_INTR       = 0x0004,
        EVENT_0_INTR            = 0x0008,

        EVENT_1_INTR            = 0x0010,
        DATA_READY_INTR         = 0x0020,
        FUNCTION_BLOCK_INTR     = 0x0040,
        LOG_DATA_READY_INTR     = 0x0080,

        FB_INTR_0               = 0x0100,
        FB_INTR_1               = 0x0200,
        FB_INTR_2               = 0x0400,
        FB_INTR_3               = 0x0800,

        FB_INTR_4               = 0x1000,
        FB_INTR_5               = 0x2000,
        FB_INTR_6               = 0x4000,
        FB_INTR_7               = 0x8000
    }

    /// <summary>
    /// Sensor access spaces are 0x100 apart, so sensor n's space is 0x800 + 0x100n; sensor 2 gives
    /// 0xA00.
    /// </summary>
    public enum SmartSensor_IndexRegisterSelect
    {
        FACTORY_CONFIG_SPACE        = 0x100,
        LIST_NAME_SPACE             = 0x140,
        FACTORY_CALIB_SPACE         = 0x200,
        BLOCK_PROGRAM_SPACE         = 0x400,

        BLOCK_PARAMETER_SPACE       = 0x700,
        SENSOR_0_ACCESS_SPACE       = 0x800,
        SENSOR_1_ACCESS_SPACE       = (SENSOR_0_ACCESS_SPACE + 0x100),
        SENSOR_2_ACCESS_SPACE       = (SENSOR_0_ACCESS_SPACE + 0x200),
        SENSOR_3_ACCESS_SPACE       = (SENSOR_0_ACCESS_SPACE + 0x300),

        EXTENSION_INFO_SPACE        = 0xc00,
        EXTENSION_USER_SPACE        = 0xd00,
        STRING_NAME_SPACE           = 0xe00,
    }

    /// <summary>
    /// Flags in a 32-bit word with uint as the underlying type. Bits 0 to 10 are single features,
    /// and bits 20 to 23 form a four-bit field whose bits are COMM_0 to COMM_3. Bits 24, 25, 26 and
    /// 28 are further single flags, while bits 11 to 19, 27 and 29 to 31 have no member.
    /// </summary>
    public enum SmartSensor_FeatureBits : uint
    {
        DLGE                        = 1,
        INTRPL                      = (1 << 1),
        INTRIE                      = (1 << 2),
        INTRPE                      = (1 << 3),
        CSMP                        = (1 << 4),
        FRST                        = (1 << 5),
        FOVR                        = (1 << 6),
        FLCK                        = (1 << 7),
        FBAE                        = (1 << 8),

        FBLE                        = (1 << 9),
        SDLSE                       = (1 << 10),
        /// <summary>
        /// To read the field, AND with this mask (0x00F00000) and shift right by 20. A word with
        /// COMM_2 set gives (0x00400000 &amp; 0x00F00000) &gt;&gt; 20 = 4. The mask covers exactly
        /// the four COMM bits.
        /// </summary>
        FEB_COMM_TYPE_MASK          = (0xf << 20),
        COMM_0                      = (1 << 20),
        COMM_1                      = (1 << 21),
        COMM_2                      = (1 << 22),
        COMM_3                      = (1 << 23),
        UFBE                        = (1 << 24),

        HVME                        = (1 <<25),
        PREE                        = (1 << 26),

        AUTH                        = (1 << 28),
    }

    // MathBlock All operators
    public enum SmartSensor_MathBlock_All_Operators : uint
    {
        // stack commands
        SOURCEFIELD			= 0x1f,
        /// <summary>
        /// An instruction byte splits into an operator in bits 5–7 (OPERATORFIELD, 0xE0) and a
        /// SOURCEFIELD operand in bits 0–4 (0x1F). For example, ADD_I with operand 3 encodes as
        /// 0x20 | 0x03 = 0x23, and decodes as 0x23 &amp; 0xE0 = ADD_I and 0x23 &amp; 0x1F = 3.
        /// </summary>
        OPERATORFIELD		= (7 << 5),

        LOAD				= (0 << 5),
        ADD_I				= (1 << 5),
        SUB_I				= (2 << 5),
        MUL_I				= (3 << 5),
        DIV_I				= (4 << 5),
        MOD_I				= (5 << 5),
        SAVE				= (6 << 5),
        /// <summary>
        /// STACK_OP, OPERATORFIELD and FTOI all equal 0xE0. Each stack operation from FTOI (0xE0)
        /// to EOB (0xFF) has all three operator bits set, so it decodes as STACK_OP, and its low
        /// five bits, 0 to 31, pick the operation.
        /// </summary>
        STACK_OP			= (7 << 5),

        /// <summary>
        /// The following members count up by one from 0xE0: ADD is 0xE1, SHFT_L 0xEF, SHFT_R 0xF0
        /// and EOB 0xFF. Inserting a member shifts every later code. The 32 entries exactly fill
        /// the low five bits, so appending another would give 0x100, which no longer fits in the
        /// byte.
        /// </summary>
        FTOI				= 0xe0,		// stack ops
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        ITOF,
        CLR,
        INC, DEC,
        CMPL,

        // stack logical operators
        NOT,
        BIT_AND,
        BIT_OR,
        BIT_XOR,
        SHFT_L,
        SHFT_R,					/* Stack Operations */

        // stack comparison operators
        GT,
        GT_EQ,
        EQ,
        NT_EQ,
        LT_EQ,
        LT,

        // stack boolean operators
        LOG_AND,
        LOG_OR,

        // data access methods
        STD_ACCESS,
        BPA_ACCESS,
        FBA_ACCESS,
        SPC_ACCESS,

        // stack call/return
        IF,
        ELSE,
        EOB,
    }

    // MathBlock stack operators
    public enum SmartSensor_MathBlock_StackOperators : uint
    {
        /// <summary>
        /// Repeats the stack-operation codes on their own. SHFT_L at 0xef and SHFT_R at 0xf0 are
        /// set explicitly but equal what implicit counting would give. Each name therefore has the
        /// same number as in SmartSensor_MathBlock_All_Operators, and a cast by value between the
        /// two enums keeps the meaning.
        /// </summary>
        FTOI				= 0xe0,
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        ITOF,
        CLR,
        INC, DEC,
        CMPL,

        // stack logical operators
        NOT,
        BIT_AND,
        BIT_OR,
        BIT_XOR,
        SHFT_L              = 0xef,
        SHFT_R              = 0xf0,		/* Stack Operations */

        // stack comparison operators
        GT,
        GT_EQ,
        EQ,
        NT_EQ,
        LT_EQ,
        LT,

        // stack boolean operators
        LOG_AND,
        LOG_OR,

        // data access methods
        STD_ACCESS,
        BPA_ACCESS,
        FBA_ACCESS,
        SPC_ACCESS,

        // stack call/return
        IF,
        ELSE,
        EOB,
    }

    // MathBlock simple operators
    public enum SmartSensor_MathBlock_Operators : uint
    {
        // stack commands
        SOURCEFIELD			= 0x1f,
        /// <summary>
        /// Holds the operator half of SmartSensor_MathBlock_All_Operators with identical values,
        /// covering the eight operator codes 0x00 to 0xE0 and the two field masks.
        /// </summary>
        OPERATORFIELD		= (7 << 5),

        LOAD				= (0 << 5),
        ADD_I				= (1 << 5),
        SUB_I				= (2 << 5),
        MUL_I				= (3 << 5),
        DIV_I				= (4 << 5),
        MOD_I				= (5 << 5),
        SAVE				= (6 << 5),
        STACK_OP			= (7 << 5),
    }

    // MathBlock controls
    public enum SmartSensor_MathBlock_Controls
    {
        /// <summary>
        /// EXTENSIONS and EXTENSIONSHIFT equal SmartSensor_BlockControl.MODE_MASK and MODE_SHIFT,
        /// so both read the same two bits. A word of 0x43 gives (0x43 &amp; 0x60) &gt;&gt; 5 = 2.
        /// </summary>
        EXTENSIONS = 0x60,	// bit 6 + bit 5 --> 2 extensions - no negative values
        EXTENSIONSHIFT = 5,
    }

    // AlarmBlock control codes
    public enum SmartSensor_AlarmBlock_Controls : uint
    {
        /// <summary>
        /// Modes occupy bits 5–6: HI 0x00, LO 0x20, HI_LO 0x40 and BAND 0x60. Compare the field
        /// after masking with 0x60 instead of testing single bits, because BAND_MODE is LO_MODE |
        /// HI_LO_MODE and HI_MODE is 0.
        /// </summary>
        HI_MODE				= 0,
        LO_MODE				= (1 << 5),
        HI_LO_MODE			= (1 << 6),
        BAND_MODE			= (0x3 << 5),

        /// <summary>
        /// The source is a six-bit field in bits 8–13, read as (word &amp; SOURCE_MASK) &gt;&gt;
        /// SOURCE_SHIFT; a word of 0x2500 gives 0x25 = 37.
        /// </summary>
        SOURCE_SHIFT		= 8,
        SOURCE_MASK			= 0x3f00,

        EVENTSELECT			= (1 << 14),
        LATCHED				= (1 << 15),

        // on tine shift for save read
        ONACTIONTIME_SHIFT	= 16,
        /// <summary>
        /// The third byte holds a five-bit on-time in bits 16–20 and three action flags in bits
        /// 21–23. For 0x00A30000 the time is (0x00A30000 &amp; ONTIME_MASK) &gt;&gt; 16 = 3,
        /// ONACTION_SETINTR and ONACTION_SETTIMER are set, and ONACTION_TRIGGER is clear.
        /// </summary>
        ONTIME_MASK			= (0x1f << 16),
        ONACTION_SETINTR	= (1 << (16 + 5)),
        ONACTION_TRIGGER	= (1 << (16 + 6)),
        ONACTION_SETTIMER	= (1 << (16 + 7)),

        // off tine shift for save read
        OFFACTIONTIME_SHIFT	= 24,
        /// <summary>
        /// The top byte repeats that layout for the off side, with the time in bits 24–28 read via
        /// OFFTIME_MASK and OFFACTIONTIME_SHIFT and the flags in bits 29–31.
        /// </summary>
        OFFTIME_MASK		= (0x1f << 24),
        OFFACTION_SETINTR	= (1 << (24 + 5)),
        OFFACTION_TRIGGER	= (1 << (24 + 6)),
        /// <summary>
        /// Written as 1u because 1 &lt;&lt; 31 in int arithmetic is a negative constant, which the
        /// compiler will not convert to the uint underlying type. The other bit-31 members in the
        /// block enums use 1u for the same reason.
        /// </summary>
        OFFACTION_RESTORETIMER	= (1u << (24 + 7)),
    }

    // AlarmBlock parameter 
    public enum SmartSensor_AlarmBlock_Parameters : uint
    {
        /// <summary>
        /// Four bytes with the same shape: a seven-bit value (mask 0x7f shifted by 0, 8, 16 or 24)
        /// and a flag in the byte's top bit. For 0x00008500, the high threshold is (0x8500 &amp;
        /// HIGH_THRESHOLD_MASK) &gt;&gt; 8 = 5, HIGH_THRESHOLD_OPT (0x8000) is set and the low
        /// threshold is 0.
        /// </summary>
        LOW_THRESHOLD_SHIFT	= 0,
        LOW_THRESHOLD_MASK  = (0x7f << 0),
        LOW_THRESHOLD_OPT   = (1 << (0 + 7)),

        HIGH_THRESHOLD_SHIFT = 8,
        HIGH_THRESHOLD_MASK = (0x7f << 8),
        HIGH_THRESHOLD_OPT  = (1 << (8 + 7)),

        ON_TIME_SHIFT		= 16,
        ON_TIME_MASK		= (0x7f << 16),
        ON_TIME_OPT			= (1 << (16 + 7)),

        OUTPUT_SHIFT		= 24,
        OUTPUT_MASK			= (0x7f << 24),
        OUTPUT_ENABLE		= (1u << (24 + 7)),
    }

    // ControlBlock controls
    public enum SmartSensor_ControlBlock_Controls : uint
    {
        /// <summary>
        /// Modes reuse bits 5–6 as in the alarm controls: 0x00, 0x20, 0x40 and CONSTANT_SOAK 0x60.
        /// CONSTANT_SOAK is NO_CYCLE_TRACKING | CONSTANT_CYCLE, so compare the masked field to a
        /// member rather than testing single bits.
        /// </summary>
        RAMP_SOAK_DISABLED	= 0,
        NO_CYCLE_TRACKING	= (1 << 5),
        CONSTANT_CYCLE		= (1 << 6),
        CONSTANT_SOAK		= (3 << 5),

        /// <summary>
        /// Each of the upper three bytes carries a seven-bit selector and an enable flag in its top
        /// bit. For example, 0x00008A00 selects process variable 0x0A = 10 with
        /// PROCESS_VARIABLE_ENABLE set.
        /// </summary>
        PROCESS_VARIABLE_SHIFT = 8,
        PROCESS_VARIABLE_MASK  = (0x7f << 8),
        PROCESS_VARIABLE_ENABLE = (1 << ( 8 + 7 )),
        
        SETPOINT_VARIABLE_SHIFT = 16,
        SETPOINT_VARIABLE_MASK  = (0x7f << 16),
        SETPOINT_VARIABLE_ENABLE = (1 << (16 + 7)),

        REVERSE_OUTPUT_SHIFT	= 24,
        REVERSE_OUTPUT_MASK		= (0x7f << 24),
        REVERSE_OUTPUT_ENABLE	= (1u << (24 + 7)),
    }

    // ControlBlock first parameter controls
    public enum SmartSensor_ControlBlock_0_Parameters : uint
    {
        /// <summary>
        /// Uses the same byte layout as SmartSensor_AlarmBlock_Parameters: deadband, ramp time,
        /// soak time and direct output each get seven bits plus a top-bit flag. A ramp time of 20
        /// with its flag encodes as (20 | 0x80) &lt;&lt; 8 = 0x9400.
        /// </summary>
        DEADBAND_SHIFT		= 0,
        DEADBAND_MASK		= (0x7f << 0),
        DEADBAND_OPT		= (1 << (0 + 7)),

        RAMP_TIME_SHIFT		= 8,
        RAMP_TIME_MASK		= (0x7f << 8),
        RAMP_TIME_OPT		= (1 << (8 + 7)),

        SOAK_TIME_SHIFT		= 16,
        SOAK_TIME_MASK		= (0x7f << 16),
        SOAK_TIME_OPT		= (1 << (16 + 7)),

        DIRECT_OUTPUT_SHIFT = 24,
        DIRECT_OUTPUT_MASK	= (0x7f << 24),
        DIRECT_OUTPUT_ENABLE = (1u << (24 + 7)),
    }

    // ControlBlock second parameter controls
    public enum SmartSensor_ControlBlock_1_Parameters : uint
    {
        /// <summary>
        /// A further word with the same seven-bit-plus-flag layout, here for the KP, KI and KD
        /// selectors and the integral limit. KD at 0x45 with KD_VARIABLE_ENABLED set encodes as
        /// 0x00C50000.
        /// </summary>
        KP_VARIABLE_SHIFT   = 0,
        KP_VARIABLE_MASK	= (0x7f << 0),
        KP_VARIABLE_ENABLED = (1 << (0 + 7)),

        KI_VARIABLE_SHIFT   = 8,
        KI_VARIABLE_MASK	= (0x7f << 8),
        KI_VARIABLE_ENABLED = (1 << (8 + 7)),

        KD_VARIABLE_SHIFT   = 16,
        KD_VARIABLE_MASK	= (0x7f << 16),
        KD_VARIABLE_ENABLED = (1 << (16 + 7)),

        MAX_INTEGRAL_SHIFT  = 24,
        MAX_INTEGRAL_MASK	= (0x7f << 24),
        MAX_INTEGRAL_OPT	= (1u << (24 + 7)),
    }

    // EOP Block commands
    public enum SmartSensor_EopBlock_Controls : uint
    {
        /// <summary>
        /// Both values sit in bits 5–6, the bits read by SmartSensor_BlockControl.MODE_MASK.
        /// EOP_END_ALL is 0x60, mode 3 after shifting by MODE_SHIFT, and EOP_EOB_SEGMENT is mode 0.
        /// </summary>
        EOP_EOB_SEGMENT		= 0,
        EOP_END_ALL         = 0x60,
    }

    /// <summary>
    /// enum to the smartsensor type (upper 12 bits of device id)
    /// </summary>
    public enum SmartSensor_BlockType : uint
    {
        /// <summary>
        /// Every value is even and lies within BLOCK_TYPE_MASK (0x1e), so a word masked with 0x1e
        /// compares directly to these members with no shift. EOP equals the mask itself, meaning
        /// all four type bits are set.
        /// </summary>
        ALARM	            = 0x00,
        MATH	            = 0x02,
        MINMAX	            = 0x04,
        CONTROL	            = 0x06,
        TRANSFER            = 0x08,
        EOP		            = 0x1e,
        BLOCK_TYPE_MASK     = 0x1e,
    }

    /// <summary>
    /// enum to the smartsenor control code
    /// </summary>
    public enum SmartSensor_BlockControl : uint
    {
        /// <summary>
        /// Lays out the low byte of a block word: bit 0 enable, bits 1–4 type, bits 5–6 mode and
        /// bit 7 status. For 0x27, ENABLE is set, 0x27 &amp; TYPE_MASK = 0x06 =
        /// SmartSensor_BlockType.CONTROL, and (0x27 &amp; MODE_MASK) &gt;&gt; MODE_SHIFT = 1.
        /// </summary>
        ENABLE              = 0x01,
        TYPE_MASK           = 0x1e,
        MODE_MASK           = 0x60,
        /// <summary>
        /// MODE_SHIFT is a shift count, not a bit, even though it shares the enum with masks.
        /// Tested as a flag, 0x05 would read as ENABLE plus bit 2.
        /// </summary>
        MODE_SHIFT          = 0x05,
        STATUS              = 0x80,
    }
    #endregion
}
