/*
 * Shared constants for talking to smart sensor modules and their interface devices: register
 * offsets and addresses, command and status bit flags, data type codes, error codes, object type
 * identifiers and hardware identifiers. Most flag enums are combined with bitwise OR and tested
 * with AND, and several define masks that isolate a multi-bit field inside a 16-bit word, such as
 * RADIO_MASK, CLOCK_DIVIDE_MASK and RADIO_BAND_MASK. II2CInterface is the one contract here:
 * callers read and write typed values or raw byte blocks by channel, device address and register
 * index, and each call returns an I2C_ERRORS code.
 */
namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Bit flags in the bootstrap control word: the low five bits request an operation and bits 5
    /// to 7 report faults, so ANY_FAULT (0x20 | 0x40 | 0x80 = 0x00E0) ANDed with the word is
    /// nonzero whenever any fault bit is set.
    /// </summary>
    public enum BootStrap_Control : int
    {
        WRITE_CMD = 0x0001,
        ERASE_CMD = 0x0002,
        INFO_READ_CMD = 0x0004,
        CRC_VERIFY_CMD = 0x0008,
        RESET_CMD = 0x0010,
        INDEX_FAULT = 0x0020,
        CRC_FAULT = 0x0040,
        ADDRESS_FAULT = 0x0080,
        ANY_FAULT = (INDEX_FAULT | CRC_FAULT | ADDRESS_FAULT)
    };
    /// <summary>
    /// The underlying type is uint so that 0xFFFFFFFF and 0xFFFFFFFE fit as constants; with an int
    /// base these literals would not compile without a cast.
    /// </summary>
    public enum Calibration_Reset_Values : uint
    {
        RESET_FACTORY_CALIBRATION = 0xFFFFFFFF,
        RESET_BASE_MODULE_TYPE = 0xFFFFFFFE
    }
    /// <summary>
    /// Bits 0 to 2 are single flags, while bits 5 to 7 hold the radio field: mask with RADIO_MASK
    /// before comparing, e.g. 0x0045 &amp; 0x00E0 = 0x0040, which is BLE_RADIO. Because NO_RADIO is
    /// zero it can only be recognised by equality after masking, not by a bit test.
    /// </summary>
    public enum Device_Extension_Control : ushort
    {
        SHUTDOWN_ACK = 0x0001,
        FORCE_ENUMERATION = 0x0002,
        AUTHENTICATION_REQUIRED = 0x0004,

        RADIO_MASK = 0x00E0,
        NO_RADIO = 0x0000,
        PELDENOR_SUBGHZ = 0x0020,
        BLE_RADIO = 0x0040,
    }
    /// <summary>
    /// Two matching nibbles: bits 0 to 3 describe probe 0 and bits 4 to 7 describe probe 1, so
    /// shifting a probe 0 flag left by 4 gives the probe 1 flag, e.g. PROBE_0_PW_FAULT 0x04 becomes
    /// PROBE_1_PW_FAULT 0x40.
    /// </summary>
    public enum Device_Extension_Probe_Status : ushort
    {
        PROBE_0_ACTIVE = 0x0001,
        PROBE_0_AUTH_FAULT = 0x0002,
        PROBE_0_PW_FAULT = 0x0004,
        PROBE_0_INTR = 0x0008,
        PROBE_1_ACTIVE = 0x0010,
        PROBE_1_AUTH_FAULT = 0x0020,
        PROBE_1_PW_FAULT = 0x0040,
        PROBE_1_INTR = 0x0080
    }
    /// <summary>
    /// Mixes single flags with a battery level field in bits 4 to 7 where each level has its own
    /// bit; BATTERY_0 is zero, so an empty level shows only as no bit set under BATTERY_ANY
    /// (0x00F0).
    /// </summary>
    public enum Device_Extension_Status : ushort
    {
        BATTERY_POWERED = 0x0001,
        BATTERY_LOW = 0x0002,
        SHUTDOWN_REQUIRED = 0x0004,
        BATTERY_0 = 0,
        BATTERY_25 = 0x0010,
        BATTERY_50 = 0x0020,
        BATTERY_75 = 0x0040,
        BATTERY_100 = 0x0080,
        BATTERY_ANY = (BATTERY_25 | BATTERY_50 | BATTERY_75 | BATTERY_100),
        PROBE_ATTACHED = 0x0100,
        AUTHENTICATION_FAULT = 0x0200,
        PASSWORD_FAULT = 0x0400,
        USER_PASSWORD_PENDING = 0x0800,
        PASSWORD_ACTIVE = 0x1000,
        POWER_FAULT = 0x2000,
        PROBE_ENUMERATING = 0x4000,
        EXTENDED_STATUS_VALID = 0x8000
    }
    /// <summary>
    /// Fixed bus addresses for each module kind, held as int to match the Address parameter of
    /// II2CInterface.
    /// </summary>
    public enum Enum_SmartModule_Address : int
    {
        SMART_OUTPUT = 0x60,
        ISOLATED_OUTPUT = 0x62,
        SMART_SENSOR = 0x68
    }
    /// <summary>
    /// The low three bits (CLOCK_DIVIDE_MASK) hold a rate code in which each step halves the rate
    /// from 64 Hz, with 7 meaning disabled; the other members are separate bits above that field.
    /// Example: 0x0023 &amp; 0x0007 = 3, CLOCK_DIVIDE_8HZ, with HIGH_SPEED_PROCESS_OPTION (0x0020)
    /// also set.
    /// </summary>
    public enum High_Speed_Control_Flags : ushort
    {
        CLOCK_DIVIDE_64HZ = 0,
        CLOCK_DIVIDE_32HZ,
        CLOCK_DIVIDE_16HZ,
        CLOCK_DIVIDE_8HZ,
        CLOCK_DIVIDE_4HZ,
        CLOCK_DIVIDE_2HZ,
        CLOCK_DIVIDE_1HZ,
        CLOCK_DIVIDE_DISABLED,
        CLOCK_DIVIDE_MASK = 0x0007,
        HIGH_SPEED_PROCESS_OPTION = 0x0020,
        HIGH_SPEED_LOG_OPTION = 0x0040,
        HIGH_SPEED_INTR_OPTION = 0x0080,
        HIGH_SPEED_OVERRUN = 0x0100,
        HIGH_SPEED_CONTROL_DISABLE = 0x8000        
    }
    /// <summary>
    /// Byte width of each fixed-size type; several names share a value here, so converting a number
    /// back to a name is ambiguous, and STRINGTYPE and BYTESTYPE have no entry.
    /// </summary>
    public enum I2C_Datatype_Size : int
    {
        U8TYPE = 1,  S8TYPE = 1,
        U16TYPE = 2, S16TYPE = 2,
        U32TYPE = 4, S32TYPE = 4, FLOATTYPE = 4,
        BOOLEANTYPE = 1
    };
    /// <summary>
    /// Type codes passed as I2C_Type; unlike I2C_Datatype_Size every member has a distinct value,
    /// so a switch over it can tell all ten apart.
    /// </summary>
    public enum I2C_Datatypes : int
    {
        U8TYPE = 0,
        S8TYPE = 1,
        U16TYPE = 2,
        S16TYPE = 3,
        U32TYPE = 4,
        S32TYPE = 5,
        FLOATTYPE = 6,
        STRINGTYPE = 7,
        BOOLEANTYPE = 8,
        BYTESTYPE = 9
    }
    /// <summary>
    /// NO_ERROR is zero, so success is a comparison with 0; the failures count up from 1
    /// (NO_CONNECTION) to 11 (I2C_DEVICE_ERROR), and UN_DEFINED_ERROR sits apart at -1.
    /// </summary>
    public enum I2C_ERRORS : int
    {
        UN_DEFINED_ERROR = -1,
        NO_ERROR = 0,
        NO_CONNECTION,
        READ_TIMEOUT,
        INVALID_READ_LENGTH,
        WRITE_TIMEOUT,
        INVALID_WRITE_LENGTH,
        INVALID_DATA_TYPE,
        INVALID_WRITE_RESPONSE,
        WRITE_ERROR,
        INVALID_LENGTH,
        MODBUS_RESPONSE_ERROR,
        I2C_DEVICE_ERROR
    };
    /// <summary>
    /// Byte offsets of the calibration fields, leaving four bytes for gain before offset starts at
    /// 4.
    /// </summary>
    public enum I2C_Sensor_Calibration : int
    {
        GAIN=0,
        OFFSET=4
    }
    // point to the ordinal definitions in the Smart Sensor metadata      
    public enum I2C_Sensor_Definitions : int
    {
        SENSORTYPE = 0,
        DATAFORMATTYPE = 1,
        SENSOR_CONFIG = 2,
        SENSOR_DEVICE = 3,
        SENSORUNITS = 4,
    }
    /// <summary>
    /// Two overload pairs: the typed pair passes a value boxed in an object by ref with length
    /// defaulting to 0, and the raw pair moves a byte array of a given length at a register.
    /// </summary>
    public interface II2CInterface
    {
        /// <summary>
        /// Result is passed by ref, so the implementation can replace the object the caller handed
        /// in.
        /// </summary>
        I2C_ERRORS Read(int Channel, int Address, int index, I2C_Datatypes I2C_Type, ref object Result, int length = 0);
        I2C_ERRORS Write(int Channel, int Address, int index, I2C_Datatypes I2C_Type, ref object dataIn, int length = 0);
        /// <summary>
        /// data is an out parameter, so every implementation has to assign it before returning,
        /// whatever error code it gives.
        /// </summary>
        I2C_ERRORS Read(int Channel, int Address, int register, int length, out byte[] data);
        I2C_ERRORS Write(int Channel, int Address, int register, int length, byte[] data);
        CommLib.CommParams GetCommParams();
    }
    /// <summary>
    /// Object type identifiers in IPSO Smart Object numbering: 0x0003 is the device object, 0x0C80
    /// to 0x0D15 are standard objects and 0x80E9 upward are extra types. Unknown is 99999, above
    /// the 16-bit range every other member fits in.
    /// </summary>
    public enum IPSO_Object_Types : uint
    {
        DEVICE = 0x0003,
        IPSO_DIGITAL_INPUT = 0x0C80,
        IPSO_DIGITAL_OUTPUT = 0x0C81,
        IPSO_ANALOG_INPUT = 0x0C82,
        IPSO_ANALOG_OUTPUT = 0x0C83,
        IPSO_GENERIC_SENSOR = 0x0CE4,
        IPSO_LUMINANCE = 0x0CE5,
        IPSO_PRESENCE = 0x0CE6,
        IPSO_TEMPERATURE = 0x0CE7,
        IPSO_HUMIDITY = 0x0CE8,
        IPSO_POWER_MANAGEMENT = 0x0CE9,
        IPSO_ACTUATION = 0x0CEA,
        IPSO_SETPOINT = 0x0CEC,
        IPSO_LOAD_CONTROL = 0x0CEE,
        IPSO_LIGHT_CONTROL = 0x0CEF,
        IPSO_POWER_CONTROL = 0x0CF0,
        IPSO_ACCELEROMETER = 0x0CF1,
        IPSO_MAGNETOMETER = 0x0CF2,
        IPSO_BAROMETER = 0x0CF3,
        IPSO_VOLTAGE = 0x0CF4,
        IPSO_CURRENT = 0x0CF5,
        IPSO_FREQUENCY = 0x0CF6,
        IPSO_DEPTH = 0x0CF7,
        IPSO_PERCENTAGE = 0x0CF8,
        IPSO_ALTITUDE = 0x0CF9,
        IPSO_LOAD = 0x0CFA,
        IPSO_PRESSURE = 0x0CFB,
        IPSO_LOUDNESS = 0x0CFC,
        IPSO_CONCENTRATION = 0x0CFD,
        IPSO_ACIDITY = 0x0CFE,
        IPSO_CONDUCTIVITY = 0x0CFF,
        IPSO_POWER = 0x0D00,
        IPSO_POWER_FACTOR = 0x0D01,
        IPSO_DISTANCE = 0x0D02,
        IPSO_ENERGY = 0x0D03,
        IPSO_DIRECTION = 0x0D04,
        IPSO_TIME = 0x0D05,
        IPSO_GYROMETER = 0x0D06,
        IPSO_COLOUR = 0x0D07,
        IPSO_LOCATION = 0x0D08,
        IPSO_POSITIONER = 0x0D09,
        IPSO_BUZZER = 0x0D0A,
        IPSO_AUDIO_CLIP = 0x0D0B,
        IPSO_TIMER = 0x0D0C,
        IPSO_ADDRESSABLE_TEXT_DISP = 0x0D0D,
        IPSO_ON_OFF_SWITCH = 0x0D0E,
        IPSO_DIMMER = 0x0D0F,
        IPSO_UP_DOWN_CONTROL = 0x0D10,
        IPSO_MULTI_AXIS_JOYSTICK = 0x0D11,
        IPSO_RATE = 0x0D12,
        IPSO_PUSH_BUTTON = 0x0D13,
        IPSO_MULTI_STATE_SELECTOR = 0x0D14,
        IPSO_BITMAPPED_DIN = 0x0D15,
        IPSO_X_PWM_OUT = 0x80E9,
        IPSO_X_COUNTER = 0x80EA,
        IPSO_X_UP_DOWN_COUNTER = 0x80EB,
        IPSO_X_QUAD_COUNTER = 0x80EC,
        IPSO_X_PULSE_WIDTH = 0x80ED,
        IPSO_X_PULSE_DELAY = 0x80EE,
        IPSO_X_DUTY_CYCLE = 0x80EF,
        IPSO_X_USER_PARAMETER = 0x814C,
        IPSO_X_FUNCTION_BLOCK = 0x8156,
        IPSO_X_DATALOGGER = 0x8160,
        IPSO_X_INCLINOMETER = 0x8161,
        IPSO_X_MAGNETOMETER = 0x8162,
        IPSO_X_DEWPOINT = 0x8163,
        IPSO_X_HEATINDEX = 0x8164,
        IPSO_X_HUMIDEX = 0x8165,
        IPSO_X_HEATFLUX = 0x816A,
        Unknown = 99999
    }
    /// <summary>
    /// Unknown is 0x0000, so a zeroed or default field reads as Unknown; several low codes match
    /// SS_Base_Module_Types, e.g. XW_ED and XW_HARDWARE are both 0x0C and FZS5400 matches
    /// FZS5400_HARDWARE at 0x0E.
    /// </summary>
    public enum Interface_Device_Type : ushort
    {
        ZW_ED = 0x0001,
        ZW_EDA = 0x0002,
        ZW_CM = 0x0003,
        XW_ED = 0x000C,
        XW_EDA = 0x000D,
        FZS5400 = 0x000E,
        IF_001A = 0xFF00,
        IF_002 = 0xFF01,
        IF_003 = 0xFF02,
        IF_004 = 0xFF03,
        IF_005 = 0xFF04,
        IF_006 = 0xFF05,
        IF_007 = 0xFF06,
        IF_008 = 0xFF07,
        IF_009 = 0xFF08,
        ZW_REC = 0xFFF0,
        IF_001 = 0xFFF1,
        Unknown = 0x0000
    };
    /// <summary>
    /// Bit flags for the kinds of entry a list offers; SENSOR_READING_TYPE is the OR of the first
    /// two (1 | 2 = 3), and CONSTANT_TYPE takes the top bit of a 16-bit word.
    /// </summary>
    public enum List_Selection_Type : uint
    {
        NO_LIST_TYPE = 0,
        SENSOR_TYPE = 1,
        READING_TYPE = 2,
        OUTPUT_TYPE = 4,
        HOLDING_TYPE = 8,
        SENSOR_READING_TYPE = (SENSOR_TYPE | READING_TYPE),
        PARAMETER_TYPE = 0x0010,
        BLOCK_PARAMETER_TYPE = 0x0020,
        BLOCK_VALUE_TYPE = 0x0040,
        SCALING_REGISTER_TYPE = 0x0080,
        SPECIAL_REGISTER_TYPE = 0x0100,
        CONSTANT_TYPE = 0x8000        
    };
    /// <summary>
    /// Record kinds numbered 0 to 5 in declaration order, so inserting a member renumbers every
    /// later kind.
    /// </summary>
    public enum Log_Record_Types : uint
    {
        HEALTH_RECORD = 0,
        TIME_CHANGE,
        POWER_UP,
        POWER_DOWN,
        SENSOR_CHANGE,
        DEVICE_RESET
    };
    /// <summary>
    /// Shift counts in bits; LOW_BYTE_SHIFT and BYTE_3_OF_WORD_SHIFT both equal 8, so mapping 8
    /// back to a name can give either.
    /// </summary>
    public enum Modbus_Byte_Access : int
    {
        HIGH_BYTE_SHIFT = 0,
        LOW_BYTE_SHIFT = 8,
        BYTE_3_OF_WORD_SHIFT = 8,
        BYTE_2_OF_WORD_SHIFT = 16,
        LOW_BYTE_OF_WORD_SHIFT = 24
    }
    /// <summary>
    /// Raw 32-bit float patterns with every exponent bit set, so reinterpreted as a float each is
    /// infinity or NaN; ANDing with NAN_MASK keeps only that exponent part, e.g. 0x7F800003 &amp;
    /// 0x7F800000 = 0x7F800000, and NAN_MASK shares its value with NAN_VALUE.
    /// </summary>
    public enum NAN_Errors : uint
    {
        NAN_VALUE =     0x7F800000, //'+' infinity  
        NAN_OPEN =      0x7F800001, //'+' infinity  
        NAN_SHORT =     0x7F800002, //'+' infinity  
        NAN_RANGE =     0x7F800003, //'+' infinity  
        NAN_MASK =      0x7F800000, //mask to ignore error value
        NAN_INVALID =   0xFFFFFFFF  //'-' infinity
    }
    /// <summary>
    /// States numbered 0 to 11 in declaration order; inserting a member renumbers every later
    /// state.
    /// </summary>
    public enum PROBE_PROCESS_STATE : ushort
    {
        PROBE_IDLE = 0,
        PROBE_POWERUP,
        PROBE_POWERUP_WAIT,
        PROBE_ENUMERATE,
        PROBE_PASSWORD_VERIFY,
        PROBE_SET_INTERRUPT,
        PROBE_OPERATING,
        PROBE_CONNECTED,
        PROBE_ACCESS_FAIL,
        PROBE_ACCESS_RETRY,
        PROBE_REPOWER,
        PROBE_POWERDOWN_WAIT
    };
    /// <summary>
    /// Three fixed 16-bit codes rather than flags: locked is 0, unlocked is 0x0101 with both bytes
    /// 0x01, and no access is all ones.
    /// </summary>
    public enum Password_States : ushort
    {
        PASSWORD_LOCKED = 0,
        PASSWORD_UNLOCKED = 0x0101,
        PASSWORD_NO_ACCESS = 0xFFFF
    };
    /// <summary>
    /// Hardware codes, mostly consecutive; IF_006_HARDWARE and SS_006_HARDWARE share 0x0F, so a
    /// 0x0F read back is one enum value with two possible names.
    /// </summary>
    public enum SS_Base_Module_Types : ushort
    {
        ED_HARDWARE = 0x01,
        ED_A_HARDWARE = 0x02,
        CM_HARDWARE = 0x03,
        BTHL_HARDWARE = 0x04,
        IR136_HARDWARE = 0x05,
        IR137_HARDWARE = 0x06,
        IR138_HARDWARE = 0x07,
        LPDSP_HARDWARE = 0x08,
        CO2TH_HARDWARE = 0x09,
        ADXL_HARDWARE = 0x0A,
        BTH_NUGGET_HARDWARE = 0x0B,
        XW_HARDWARE = 0x0C,
        XWA_HARDWARE = 0x0D,
        FZS5400_HARDWARE = 0x0E,
        IF_006_HARDWARE = 0x0F,
        SS_006_HARDWARE = 0x0F,     // Same Hardware, SW defined.
        SP_001_HARDWARE = 0x10,
        SP_003_HARDWARE = 0x11,
        SP_005_HARDWARE = 0x12,
        SP_006_HARDWARE = 0x13,
        SP_007_HARDWARE = 0x14,
        SP_008_HARDWARE = 0x15,
        SP_009_HARDWARE = 0x16,
        SP_010_HARDWARE = 0x17,
        SP_011_HARDWARE = 0x18,
        SP_012_HARDWARE = 0x19,
        SP_013_HARDWARE = 0x1A,
        SP_014_HARDWARE = 0x1B,
        SP_015_HARDWARE = 0x1C,
        SP_016_HARDWARE = 0x1D,
        SP_017_HARDWARE = 0x1E,
        SP_018_HARDWARE = 0x1F,
        SP_019_HARDWARE = 0x20,
        SP_020_HARDWARE = 0x21,
        SP_021_HARDWARE = 0x22,
        SP_022_HARDWARE = 0x23,
        SP_023_HARDWARE = 0x24,
        SP_024_HARDWARE = 0x25,
        SP_025_HARDWARE = 0x26,
        SP_026_HARDWARE = 0x27,
        SP_027_HARDWARE = 0x28,
        SP_028_HARDWARE = 0x29,
        SP_029_HARDWARE = 0x2A,
        SP_030_HARDWARE = 0x2B,
        SP_031_HARDWARE = 0x2C,
        SP_032_HARDWARE = 0x2D,
        SP_033_HARDWARE = 0x2E,
        SP_035_HARDWARE = 0x2F,
        SS_015_HARDWARE = 0x3C,
        SP_SSU_HARDWARE = 0x40,
        DEMO_6989_LAUNCHPAD = 0x80,
        SP_901_HARDWARE = 0x81,
        SP_902_HARDWARE = 0x82,
        SP_903_HARDWARE = 0x83,
        SP_904_HARDWARE = 0x84        
    };
    /// <summary>
    /// Byte offsets into the module register map, with the spacing giving each field's width: four
    /// bytes for DEVICE_ID (0 to 3), two for SYSTEM_CONTROL (20 to 21), one for NUMBEROFSENSORS
    /// (26). Sensor data sits at 60 + 4n and the 8-byte sensor definitions at 96 + 8n, e.g. n = 2
    /// gives 68 and 112; SENSOR_DEFINITIONS aliases the first definition.
    /// </summary>
    public enum SS_Index_Register : int
    {
        DEVICE_ID = 0,
        VERSION = 4,
        HARDWARE_VERSION = 8,
        SENSOR_OUTPUT_SELECT = 12,
        BLOCK_START_OFFSET = 13,
        OPERATING_HOURS = 14,
        EVENT_0_TIME_BASE = 16,   
        EVENT_1_TIME_BASE = 18,
        SYSTEM_CONTROL = 20,
        INTERRUPT_STATUS = 22,
        INTERRUPT_CONTROL = 24,
        NUMBEROFSENSORS = 26,
        NUMBEROFOUTPUTS = 27,
        OPERATING_TEMP = 28,
        OPERATING_VOLT = 29,
        FAULT_PROCESS = 30, // byte register
        FAULT_CODE = 31,    // byte register
        EVENT_0_TIMER = 32,
        EVENT_1_TIMER = 34,
        SYSTEM_STATUS = 36,
        TRIGGER_REQUESTS = 38,
        EXTRACT_START_TIME = 40,
        EXTRACT_END_TIME = 44,
        INDEX_ACCESS_REGISTER = 48,
        FACTORY_ACCESS = 50,
        BLOCK_ACCESS = 51,
        SENSOR_ACCESS = 52,
        EXTENSION_ACCESS = 53,
        NUMBER_OF_RECORDS = 54,
        CURRENT_TIME = 56,
        SENSOR_DATA_0 = 60,
        SENSOR_DATA_1 = 64,
        SENSOR_DATA_2 = 68,
        SENSOR_DATA_3 = 72,
        EXTRACT_TIME = 76,
        EXTRACT_DATA_0 = 80,
        EXTRACT_DATA_1 = 84,
        EXTRACT_DATA_2 = 88,
        EXTRACT_DATA_3 = 92,
        SENSOR_DEFINITIONS = 96,
        SENSOR_DEFINITION_0 = 96,
        SENSOR_DEFINITION_1 = 104,
        SENSOR_DEFINITION_2 = 112,
        SENSOR_DEFINITION_3 = 120,
        /// <summary>
        /// User parameters run from 128 to 223, 96 bytes before DEVICE_NAME.
        /// </summary>
        USER_PARAMETERS = 128,
        DEVICE_NAME = 224,
        OUTPUT_0 = 240,
        OUTPUT_1 = 244,
        OUTPUT_2 = 248,
        OUTPUT_3 = 252
    };
    /// <summary>
    /// Packs three fields: radio kind in bits 5 to 7 (INTERFACE_TYPE_MASK), band in bits 8 to 10
    /// (RADIO_BAND_MASK) and a high power bit 15. Band codes are values, not flags, since 0x300
    /// equals 0x100 | 0x200, so mask and compare: 0x8320 &amp; 0x0700 = 0x0300, the 433 band code,
    /// with sub-GHz kind (0x20) and high power set.
    /// </summary>
    public enum SS_Interface_RadioControl : ushort
    {
        NO_RADIO = 0,
        PELDENOR_SUB_GHZ = 0x20,
        PELDENOR_BLE = 0x40,
        INTERFACE_TYPE_MASK = 0xE0,
        PELDENOR_SUB_915 = 0x100,
        PELDENOR_SUB_863 = 0x200,
        PELDENOR_SUB_433 = 0x300,
        RADIO_BAND_MASK = 0x700,
        HIGH_POWER = 0x8000,
    }
    /// <summary>
    /// Register addresses in the block 0xEFD0 to 0xEFFF; the gaps show multi-register fields, e.g.
    /// INTERFACE_PASSWORD takes eight registers before DEVICE_ID at 0xEFE8, and each error, retry
    /// and cycle counter takes two.
    /// </summary>
    public enum SS_Interface_Registers : ushort
    {
        READ_ERRORS = 0xEFD0,
        WRITE_ERRORS = 0xEFD2,
        INDIRECT_ERRORS = 0xEFD4,
        READ_RETRY = 0xEFD6,
        WRITE_RETRY = 0xEFD8,
        READ_CYCLES = 0xEFDA,
        WRITE_CYCLES = 0xEFDC,

        INTERFACE_PASSWORD = 0xEFE0,
        DEVICE_ID = 0xEFE8,
        FW_VERSION = 0xEFEC,
        HW_VERSION = 0xEFEE,
        DEVICE_TYPE = 0xEFF0,
        SYSTEM_CONTROL = 0xEFF1,
        I2C_ADDRESS = 0xEFF2,
        I2C_SPEED = 0xEFF3,
        SERIAL_CONFIG = 0xEFF4,
        MODBUS_ADDRESS = 0xEFF5,
        MODBUS_ADDR_RANGE = 0xEFF6,
        SYSTEM_STATUS = 0xEFF7,
        MAN_DATE = 0xEFF8,
        USER_HOURS = 0xEFF9,
        OPERATING_TIME = 0xEFFA,
        CORE_VERSION = 0xEFFC,
        INTERFACE_CONTROL = 0xEFFE,
        GATEWAY_CONTROL = 0xEFFF
    }
    /// <summary>
    /// Independent bits combined with OR; bits 2, 3, 7, 11 and 13 have no name here.
    /// </summary>
    public enum SS_Interface_System_Control : ushort
    {
        INTR_PROCESS_MODE = 0x0001,
        INTR_NOTIFY_MODE = 0x0002,

        VERBOSE_MODE = 0x0010,
        HEX_FORMAT = 0x0020,
        CLI_MODE_ENABLED = 0x0040,

        FORCE_ENUMERATION = 0x0100,
        FACTORY_RESET = 0x0200,
        DEVICE_RESET = 0x0400,
        CLEAR_STATS = 0x1000,

        BOOT_MODE = 0x4000,
        AUTHENTICATION_REQUIRED = 0x8000        
    };
    /// <summary>
    /// Several names match Device_Extension_Status but sit at other bits, e.g. PROBE_ATTACHED is
    /// 0x0001 here and 0x0100 there, so the two words cannot be tested with each other's enum; bits
    /// 8 to 11 are unnamed.
    /// </summary>
    public enum SS_Interface_System_Status : ushort
    {   
        PROBE_ATTACHED              = 0x0001,
        AUTHENTICATION_FAULT        = 0x0002,
        NETWORK_PASSWORD_FAULT      = 0x0004,
        USER_PASSWORD_PENDING       = 0x0008,

        DEVICE_PASSWORD_SET         = 0x0010,
        INTERFACE_POWER_FAULT       = 0x0020,
        INTERFACE_PROBE_PROCESSING  = 0x0040,
        DEVICE_PASSWORD_VALID       = 0x0080,

        INTERFACE_UNLOCKED          = 0x1000,
        INTERFACE_PARIAL_LOCKED     = 0x2000,
        INTERFACE_BOOTSTRAP_PENDING = 0x4000,
        DEVICE_READY                = 0x8000,
    }
    /// <summary>
    /// Three consecutive registers from 0xF000: CONTROL_LENGTH, then ADDRESS at 0xF001 and DATA at
    /// 0xF002, just above the interface block.
    /// </summary>
    public enum SS_Modbus_BootStrap_Registers : int
    {
        CONTROL_LENGTH = 0xF000,
        ADDRESS,
        DATA
    }
}
