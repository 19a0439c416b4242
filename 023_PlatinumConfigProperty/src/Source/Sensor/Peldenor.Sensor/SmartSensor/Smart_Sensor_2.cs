/*
 * Lays out the numeric map for smart sensor modules over I2C and Modbus. It covers module bus
 * addresses, byte offsets in the device's index space, the matching 16-bit Modbus register
 * numbers, and the bit layouts of status, control, trigger and function-block words. A name in
 * SS_Index_Register sits at a byte offset, and the same name in SS_Modbus_Register sits at 0xf000
 * plus half that offset, since one register holds two bytes. The function-block enums share one
 * packing: the low byte holds enable, type and mode bits, and each upper byte holds a 7-bit field
 * plus a flag in its top bit.
 */
using System;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Command bits take bits 0–4 and fault bits take bits 5–7 of one control byte. ANY_FAULT is
    /// 0xe0, so (value &amp; ANY_FAULT) != 0 reports any of the three faults in a single test.
    /// </summary>
    public enum BootStrap_Control
    {
        WRITE_CMD = 1 << 0,
        ERASE_CMD = 1 << 1,
        READ_CMD = 1 << 2,

        CHKSUM_CMD = 1 << 3,
        RESET_CMD = 1 << 4,

        INDEX_FAULT = 1 << 5,
        COMMAND_FAULT = 1 << 6,
        ADDRESS_FAULT = 1 << 7,
        ANY_FAULT = (INDEX_FAULT | COMMAND_FAULT | ADDRESS_FAULT),

    }

    /// <summary>
    /// The lower two addresses are the same numbers as SMART_OUTPUT_ADDRESS in the Platinum
    /// configuration.
    /// </summary>
    public enum Enum_SmartModule_Address
    {
        SMART_OUTPUT = 0x60,
        ISOLATED_OUTPUT = 0x62,
        SMART_SENSOR = 0x68
    }

    // corresponds to the underlying type, used when creating structures
    public enum I2C_Datatype_Size
    {
        /// <summary>
        /// These resolve to 1, 1, 2, 2, 4, 4, 4 and 1 bytes. Because several names share a value,
        /// Enum.ToString on 4 cannot tell U32TYPE, S32TYPE and FLOATTYPE apart, so mapping a size
        /// back to a type name is ambiguous.
        /// </summary>
        U8TYPE = sizeof(byte),
        S8TYPE = sizeof(sbyte),
        U16TYPE = sizeof(UInt16),
        S16TYPE = sizeof(Int16),
        U32TYPE = sizeof(UInt32),
        S32TYPE = sizeof(Int32),
        FLOATTYPE = sizeof(float),
        BOOLEANTYPE = sizeof(bool),
    };

    /// <summary>
    /// These are ordinal codes 0–9, not sizes, so they cannot be cast into I2C_Datatype_Size.
    /// STRINGTYPE and BYTESTYPE have no counterpart there.
    /// </summary>
    public enum I2C_Datatypes
    {
        U8TYPE = 0,
        S8TYPE,
        U16TYPE,
        S16TYPE,
        U32TYPE,
        S32TYPE,
        FLOATTYPE,
        STRINGTYPE,
        BOOLEANTYPE,
        BYTESTYPE,
    };

    /// <summary>
    /// Single-bit selectors on a uint base. SENSOR_READING_TYPE is 0x0f, the union of the four I/O
    /// bits, and CONSTANT_TYPE stands alone at bit 15 (0x8000).
    /// </summary>
    public enum List_Selection_Type : uint
    {
        NO_LIST_TYPE = 0,
        SENSOR_TYPE = 1 << 0,
        READING_TYPE = 1 << 1,
        OUTPUT_TYPE = 1 << 2,
        HOLDING_TYPE = 1 << 3,
        SENSOR_READING_TYPE = SENSOR_TYPE | READING_TYPE | OUTPUT_TYPE | HOLDING_TYPE,
        PARAMETER_TYPE = 1 << 4,
        BLOCK_PARAMETER_TYPE = 1 << 5,
        BLOCK_VALUE_TYPE = 1 << 6,
        SCALING_REGISTER_TYPE = 1 << 7,
        SPECIAL_REGISTER_TYPE = 1 << 8,
        CONSTANT_TYPE = 1 << 15
    };

    /// <summary>
    /// Shift counts in bits: HIGH_BYTE is 0, LOW_BYTE and BYTE_3 are 8, BYTE_2 is 16 and
    /// LOW_BYTE_OF_WORD is 24. For example, (value &gt;&gt; BYTE_2_OF_WORD_SHIFT) &amp; 0xff picks
    /// bits 16–23.
    /// </summary>
    public enum Modbus_Byte_Access
    {
        HIGH_BYTE_SHIFT = 0,
        LOW_BYTE_SHIFT = sizeof(byte) * 8,
        BYTE_3_OF_WORD_SHIFT = LOW_BYTE_SHIFT,
        BYTE_2_OF_WORD_SHIFT = BYTE_3_OF_WORD_SHIFT + sizeof(byte) * 8,
        LOW_BYTE_OF_WORD_SHIFT = BYTE_2_OF_WORD_SHIFT + sizeof(byte) * 8,
    };

    public enum PlatinumRegisters
    {
        I2C_INTERFACE = 0x1010,
        I2C_DATA = 0x1012
    }

    /// <summary>
    /// Byte offsets into the module's index space, where multi-byte items are spaced by their size.
    /// SENSOR_DATA_1 at 0x3c steps by sizeof(float) = 4 to 0x40, 0x44 and 0x48, which leaves
    /// EXTRACT_TIME directly after at 0x4c.
    /// </summary>
    public enum SS_Index_Register
    {
        DEVICE_ID = 0x00,
        VERSION = 0x04,
        HARDWARE_VERSION = 0x08,
        SENSOR_OUTPUT_SELECT = 0x0c,
        BLOCK_START_OFFSET = 0x0d,
        OPERATING_HOURS = 0x0e,
        EVENT_1_TIME_BASE = 0x10,
        EVENT_2_TIME_BASE = 0x12,
        SYSTEM_CONTROL = 0x14,
        INTERRUPT_STATUS = 0x16,
        INTERRUPT_CONTROL = 0x18,
        NUMBEROFSENSORS = 0x1a,
        NUMBEROFOUTPUTS = 0x1b,
        OPERATING_TEMP = 0x1c,
        OPERATING_VOLT = 0x1d,
        FAULT_PROCESS = 0x1e,
        FAULT_CODE = 0x1f,
        EVENT_1_TIMER = 0x20,
        EVENT_2_TIMER = 0x22,
        SYSTEM_STATUS = 0x24,
        TRIGGER_REQUESTS = 0x26,
        EXTRACT_START_TIME = 0x28,
        EXTRACT_END_TIME = 0x2c,
        INDEX_ACCESS_REGISTER = 0x30,
        FACTORY_ACCESS = 0x32,
        BLOCK_ACCESS = 0x33,
        SENSOR_ACCESS = 0x34,
        EXTENSION_ACCESS = 0x35,
        NUMBER_OF_RECORDS = 0x36,
        CURRENT_TIME = 0x38,
        SENSOR_DATA_1 = 0x3c,
        SENSOR_DATA_2 = SENSOR_DATA_1 + sizeof(float),
        SENSOR_DATA_3 = SENSOR_DATA_2 + sizeof(float),
        SENSOR_DATA_4 = SENSOR_DATA_3 + sizeof(float),
        EXTRACT_TIME = 0x4c,
        EXTRACT_DATA_1 = 0x50,
        EXTRACT_DATA_2 = EXTRACT_DATA_1 + sizeof(float),
        EXTRACT_DATA_3 = EXTRACT_DATA_2 + sizeof(float),
        EXTRACT_DATA_4 = EXTRACT_DATA_3 + sizeof(float),
        /// <summary>
        /// Each sensor definition spans 8 bytes: 0x60, 0x68, 0x70 and 0x78.
        /// </summary>
        SENSOR_DEFINITIONS = 0x60,
        SENSOR_DEFINITION_1 = SENSOR_DEFINITIONS,
        SENSOR_DEFINITION_2 = 0x68,
        SENSOR_DEFINITION_3 = 0x70,
        SENSOR_DEFINITION_4 = 0x78,
        USER_PARAMETERS = 0x80,
        DEVICE_NAME = 0xe0,
        /// <summary>
        /// OUTPUT_1 to OUTPUT_4 run 0xf0, 0xf4, 0xf8, 0xfc, the last 4-byte slot below 0x100.
        /// </summary>
        OUTPUT_1 = 0xf0,
        OUTPUT_2 = OUTPUT_1 + sizeof(float),
        OUTPUT_3 = OUTPUT_2 + sizeof(float),
        OUTPUT_4 = OUTPUT_3 + sizeof(float),
    };

    /// <summary>
    /// Each register is 16 bits, so a 4-byte item takes two registers and the + sizeof(UInt16)
    /// steps advance by 2. A name shared with SS_Index_Register sits at 0xf000 plus half its byte
    /// offset: SENSOR_DATA_1 at 0x3c becomes 0xf01e, and DEVICE_NAME at 0xe0 becomes 0xf070.
    /// </summary>
    public enum SS_Modbus_Register
    {
        DEVICE_ID = 0xf000,
        VERSION = 0xf002,
        HARDWARE_VERSION = 0xf004,
        IO_DEVICE_LIST_INDEX_BLOCK_START = 0xf006,
        OPERATING_HOURS = 0xf007,
        EVENT_1_TIME_BASE = 0xf008,
        EVENT_2_TIME_BASE = 0xf009,
        SYSTEM_CONTROL = 0xf00a,
        INTERRUPT_STATUS = 0xf00b,
        INTERRUPT_CONTROL = 0xf00c,
        NUMBEROFIO = 0xf00d,
        OPERATING_PARM = 0xf00e,
        FAULT_STATUS = 0xf00f,
        EVENT_1_TIMER = 0xf010,
        EVENT_2_TIMER = 0xf011,
        SYSTEM_STATUS = 0xf012,
        TRIGGER_REQUESTS = 0xf013,
        EXTRACT_START_TIME = 0xf014,
        /// <summary>
        /// EXTRACT_START_TIME covers 0xf014–0xf015, so EXTRACT_END_TIME lands on 0xf016.
        /// </summary>
        EXTRACT_END_TIME = EXTRACT_START_TIME + sizeof(UInt16),
        NUMBER_OF_RECORDS = 0xf01b,
        CURRENT_TIME = 0xf01c,
        SENSOR_1_DATA = 0xf01e,
        SENSOR_2_DATA = SENSOR_1_DATA + sizeof(UInt16),
        SENSOR_3_DATA = SENSOR_2_DATA + sizeof(UInt16),
        SENSOR_4_DATA = SENSOR_3_DATA + sizeof(UInt16),
        EXTRACT_TIME = 0xf026,
        EXTRACT_1_DATA = 0xf028,
        EXTRACT_2_DATA = EXTRACT_1_DATA + sizeof(UInt16),
        EXTRACT_3_DATA = EXTRACT_2_DATA + sizeof(UInt16),
        EXTRACT_4_DATA = EXTRACT_3_DATA + sizeof(UInt16),
        /// <summary>
        /// Definition and units registers alternate: SENSOR_1_DEFINITION is 0xf030, SENSOR_1_UNITS
        /// is 0xf032, and so on up to SENSOR_4_UNITS at 0xf03e.
        /// </summary>
        SENSOR_DEFINITIONS = 0xf030,
        SENSOR_1_DEFINITION = SENSOR_DEFINITIONS,
        SENSOR_1_UNITS = SENSOR_1_DEFINITION + sizeof(UInt16),
        SENSOR_2_DEFINITION = SENSOR_1_UNITS + sizeof(UInt16),
        SENSOR_2_UNITS = SENSOR_2_DEFINITION + sizeof(UInt16),
        SENSOR_3_DEFINITION = SENSOR_2_UNITS + sizeof(UInt16),
        SENSOR_3_UNITS = SENSOR_3_DEFINITION + sizeof(UInt16),
        SENSOR_4_DEFINITION = SENSOR_3_UNITS + sizeof(UInt16),
        SENSOR_4_UNITS = SENSOR_4_DEFINITION + sizeof(UInt16),
        /// <summary>
        /// Sixteen parameters at 2-register steps run from 0xf040 to 0xf05e, ending just below
        /// SENSOR_1_GAIN at 0xf060.
        /// </summary>
        USER_PARAMETERS = 0xf040,
        USER_PARAMETER_1 = USER_PARAMETERS,
        USER_PARAMETER_2 = USER_PARAMETER_1 + sizeof(UInt16),
        USER_PARAMETER_3 = USER_PARAMETER_2 + sizeof(UInt16),
        USER_PARAMETER_4 = USER_PARAMETER_3 + sizeof(UInt16),
        USER_PARAMETER_5 = USER_PARAMETER_4 + sizeof(UInt16),
        USER_PARAMETER_6 = USER_PARAMETER_5 + sizeof(UInt16),
        USER_PARAMETER_7 = USER_PARAMETER_6 + sizeof(UInt16),
        USER_PARAMETER_8 = USER_PARAMETER_7 + sizeof(UInt16),
        USER_PARAMETER_9 = USER_PARAMETER_8 + sizeof(UInt16),
        USER_PARAMETER_10 = USER_PARAMETER_9 + sizeof(UInt16),
        USER_PARAMETER_11 = USER_PARAMETER_10 + sizeof(UInt16),
        USER_PARAMETER_12 = USER_PARAMETER_11 + sizeof(UInt16),
        USER_PARAMETER_13 = USER_PARAMETER_12 + sizeof(UInt16),
        USER_PARAMETER_14 = USER_PARAMETER_13 + sizeof(UInt16),
        USER_PARAMETER_15 = USER_PARAMETER_14 + sizeof(UInt16),
        USER_PARAMETER_16 = USER_PARAMETER_15 + sizeof(UInt16),
        /// <summary>
        /// Gain and offset pairs take two registers each, spanning 0xf060–0xf06e. The 4-byte
        /// spacing of GAIN and OFFSET in I2C_Sensor_Calibration becomes a 2-register step here.
        /// </summary>
        SENSOR_1_GAIN = 0xf060,
        SENSOR_1_OFFSET = SENSOR_1_GAIN + sizeof(UInt16),
        SENSOR_2_GAIN = SENSOR_1_OFFSET + sizeof(UInt16),
        SENSOR_2_OFFSET = SENSOR_2_GAIN + sizeof(UInt16),
        SENSOR_3_GAIN = SENSOR_2_OFFSET + sizeof(UInt16),
        SENSOR_3_OFFSET = SENSOR_3_GAIN + sizeof(UInt16),
        SENSOR_4_GAIN = SENSOR_3_OFFSET + sizeof(UInt16),
        SENSOR_4_OFFSET = SENSOR_4_GAIN + sizeof(UInt16),
        DEVICE_NAME = 0xf070,
        OUTPUT_1 = 0xf078,
        OUTPUT_2 = OUTPUT_1 + sizeof(UInt16),
        OUTPUT_3 = OUTPUT_2 + sizeof(UInt16),
        OUTPUT_4 = OUTPUT_3 + sizeof(UInt16),
        /// <summary>
        /// The factory block starts at 0xf080. SmartSensor_Factory_Index offsets map into it as
        /// 0xf080 plus half the byte offset: DEFAULT_EVENT_1_TIMEBASE at 20 gives 0xf08a, and
        /// SENSOR_LIST_NAMES at 64 gives 0xf0a0, the value of IO_DEVICE_LIST_NAMES.
        /// </summary>
        FACTORY_DEVICE_ID = 0xf080,
        FACTORY_VERSION = 0xf082,
        CORE_VERSION = 0xf084,
        HARDWARE_INFO = 0xf086,
        FEATURE_BITS = 0xf088,
        /// <summary>
        /// From here, byte-sized items step by sizeof(byte) = 1, so each takes the next register
        /// number: 0xf08a, 0xf08b, 0xf08c, 0xf08d, then 0xf08e and 0xf08f.
        /// </summary>
        DEFAULT_EVENT_1_TIMEBASE = 0xf08a,
        DEFAULT_EVENT_2_TIMEBASE = DEFAULT_EVENT_1_TIMEBASE + sizeof(byte),
        DEFAULT_SYSTEM_CONTROL = DEFAULT_EVENT_2_TIMEBASE + sizeof(byte),
        DEFAULT_INTERRUPT_CONTROL = DEFAULT_SYSTEM_CONTROL + sizeof(byte),
        IO_DEVICE_LIST_SELECT = DEFAULT_INTERRUPT_CONTROL + sizeof(byte),
        IO_DEVICE_LIST_INDEX = IO_DEVICE_LIST_SELECT + sizeof(byte),
        ERROR_COUNT_1 = 0xf090,
        ERROR_COUNT_2 = ERROR_COUNT_1 + sizeof(byte),
        ERROR_COUNT_3 = 0xf092,
        ERROR_COUNT_4 = ERROR_COUNT_3 + sizeof(byte),
        MANUFACTURED_DATE = 0xf094,
        CALIBRATION_DATE = MANUFACTURED_DATE + sizeof(byte),
        OPERATING_TIME = 0xf096,
        CALIBRATION_TIME = OPERATING_TIME + sizeof(UInt16),
        OUTPUT_1_DESCRIPTOR = 0xf09a,
        OUTPUT_2_DESCRIPTOR = OUTPUT_1_DESCRIPTOR + sizeof(byte),
        OUTPUT_3_DESCRIPTOR = OUTPUT_2_DESCRIPTOR + sizeof(byte),
        OUTPUT_4_DESCRIPTOR = OUTPUT_3_DESCRIPTOR + sizeof(byte),
        BASE_HARDWARE_TYPE = 0xf09e,
        SENTINEL_DEVICE_TYPE = BASE_HARDWARE_TYPE + sizeof(byte),
        IO_DEVICE_LIST_NAMES = 0xf0a0,
        CALIBRATION_DATA = 0xf100,
        DEVICE_PARAMETER_DATA = 0xf1f0,
        FB_PROGRAM = 0xf200,
        FB_PARAMETERS = 0xf300,
        OUTPUT_1_CONFIG_NAME_LIST = 0xf380,
        OUTPUT_2_CONFIG_NAME_LIST = 0xf3a0,
        OUTPUT_3_CONFIG_NAME_LIST = 0xf3c0,
        OUTPUT_4_CONFIG_NAME_LIST = 0xf3e0,
        /// <summary>
        /// Per-sensor spaces are 0x80 registers apart. They match the 0x100-byte steps of
        /// SENSOR_n_ACCESS_SPACE in SmartSensor_IndexRegisterSelect, since 0x800 / 2 + 0xf000 =
        /// 0xf400.
        /// </summary>
        SENSOR_1_SPACE = 0xf400,
        SENSOR_2_SPACE = 0xf480,
        SENSOR_3_SPACE = 0xf500,
        SENSOR_4_SPACE = 0xf580,
        DEVICE_EXTENSIONS = 0xf600,
        SCRATCH_PAD = 0xf680,
        SENSOR_NAMES = 0xf700,
        OUTPUT_NAMES = 0xf710,
        PARAMETER_NAMES = 0xf720,
        FB_BLOCK_NAMES = 0xf760,
        FB_PARAMETER_NAMES = 0xf7e0
    }

    /// <summary>
    /// A separate map whose numbers 0xf000, 0xf001 and 0xf002 overlap DEVICE_ID and nearby entries
    /// in SS_Modbus_Register, so a register number alone does not tell which map is meant.
    /// </summary>
    public enum SS_Modbus_BootStrap_Registers
    {
        CONTROL_LENGTH = 0xf000,
        ADDRESS = CONTROL_LENGTH + sizeof(byte),
        DATA = ADDRESS + sizeof(byte),
        
    }

    public enum SmartSensor_MaxValues
    {
        MAXSENSORS = 3, /* includes internal modules (temperature) */
        MAXOUTPUTS = 3, /* includes internal modules (temperature) */
        MAXHOLDINGREGISTERS = 3,
        MAXPARAMETERS = 15,
        MAXSCALING = 7,
        MAXBLOCKS = 31,
        MAXBLOCKPARAMETERS = 31, /* the bytes of this size */
        MAXSPECIALREGISTERS = 31
    }

    /// <summary>
    /// FEB_COMM_TYPE_MASK is 0x0f &lt;&lt; 20 = 0x00f00000, a 4-bit field in bits 20–23 that is
    /// read as (bits &amp; mask) &gt;&gt; 20. The uint base lets flags reach bit 31.
    /// </summary>
    public enum SmartSensor_FeatureBits : uint
    {
        FEB_DATA_LOGGING_ENABLE = 1 << 0,
        FEB_HARDWARE_SENSOR_LIST = 1 << 1,
        FEB_INTR_ENABLE = 1 << 2,
        FEB_INTR_PULSE_ENABLE = 1 << 3,
        FEB_FUNCTION_BLOCK_ENABLE = 1 << 8,
        FEB_FUNCTION_LOCK_ENABLE = 1 << 9,
        FEB_COMM_TYPE_MASK = ((1 << 4) - 1) << 20,
        FEB_USER_FEATURE_BIT_ENABLE = 0x1 << 24,
        FEB_HEALTH_VOLTAGE_ENABLE = 1 << 25,
    }

    /// <summary>
    /// Sixteen single-bit flags, so the whole status fits in one 16-bit register. Bits 0–3 flag
    /// sensors 1–4 individually.
    /// </summary>
    public enum SmartSensor_Status
    {
        SENSOR_1 = 1 << 0,
        SENSOR_2 = 1 << 1,
        SENSOR_3 = 1 << 2,
        SENSOR_4 = 1 << 3,
        POWER_RESET = 1 << 4,
        DEVICE_RESET = 1 << 5,
        INTR_ACTIVE = 1 << 6,
        SYSTEM_FAULT = 1 << 7,
        SENSOR_VALID = 1 << 8,
        EXTRACT_VALID = 1 << 9,
        READ_ACTIVE = 1 << 10,
        SENSOR_FAULT = 1 << 11,
        HEALTH_FAULT = 1 << 12,
        DEVICE_READY = 1 << 13,
        EXTENDED_FACTORY_ACCESS = 1 << 14,
        UNLOCKED = 1 << 15,
    }

    /// <summary>
    /// Bits 0–15 of one 16-bit control word; several options are combined with |.
    /// </summary>
    public enum SmartSensor_Controls
    {
        ENABLE_SENSOR_CHANGE_LOG = 1 << 0,
        ENABLE_POWER_CHANGE_LOG  = 1 << 1,
        ENABLE_HEALTH_FAULT_LOG  = 1 << 2,
        ENABLE_TIME_CHANGE_LOG   = 1 << 3,
        ENABLE_EVENT_1_READ      = 1 << 4,
        ENABLE_EVENT_1_LOG       = 1 << 5,
        ENABLE_EVENT_2_READ      = 1 << 6,
        ENABLE_EVENT_2_LOG       = 1 << 7,
        ENABLE_INTR_READ      = 1 << 8,
        ENABLE_INTR_LOG      = 1 << 9,
        ENABLE_INTR_RESET_EVENT_1 = 1 << 10,
        ENABLE_INTR_RESET_EVENT_2 = 1 << 11,
        ENABLE_FUNCTION_BLOCK = 1 << 12,
        ENABLE_HEALTH_MONITOR = 1 << 13,
        ENABLE_LOG_OVERWRITE = 1 << 14,
        ENABLE_RTC = 1 << 15,

    }

    /// <summary>
    /// Not every member is a single bit. CLEAR_LOG 3 equals EXTRACT_RECORD | EXTRACT_NEXT,
    /// FACTORY_RESET 5 equals EXTRACT_RECORD | DEVICE_RESET, and POWER_RESET 6 equals EXTRACT_NEXT
    /// | DEVICE_RESET. A bitwise test for one of the low bits therefore also matches these codes,
    /// so compare the low three bits as a whole to tell them apart.
    /// </summary>
    public enum SmartSensor_Triggers
    {
        EXTRACT_RECORD = 1 << 0,
        EXTRACT_NEXT = 1 << 1,
        CLEAR_LOG = 3,
        DEVICE_RESET = 1 << 2,
        FACTORY_RESET = 5,
        POWER_RESET = 6,

        RESET_EVENT_1 = 1 << 4,
        TRIGGER_EVENT_1 = 1 << 5,
        /// <summary>
        /// 0x30, both event-1 bits in one value; TRIGGER_RESET_EVENT_2 below is 0xc0 in the same
        /// way.
        /// </summary>
        TRIGGER_RESET_EVENT_1 = (RESET_EVENT_1 | TRIGGER_EVENT_1),

        RESET_EVENT_2 = (1 << 6),
        TRIGGER_EVENT_2 = (1 << 7),
        TRIGGER_RESET_EVENT_2 = (RESET_EVENT_2 | TRIGGER_EVENT_2),

        READ_SENSORS = 1 << 8,
        LOG_SENSORS = 1 << 9,
        CLEAR_FB_STATUS = 1 << 14,
        BOOT_STRAP = 1 << 15
    }

    public enum SmartSensor_HardwareInfo
    {
        SENSOR_DEFINITION_SELECT = 0,
        BLOCK_START = 1,
        OPERATING_TIME = 2
    }

    public enum SmartSensor_Factory_Index
    {
        DEVICEID = 0,
        HARDWARE_VERSION = 4,
        CORE_VERSION = 8,
        HARDWARE_INFO = 12,
        FEATURE_BITS = 16,
        DEFAULT_EVENT_1_TIMEBASE = 20,
        DEFAULT_EVENT_2_TIMEBASE = 22,
        DEFAULT_CONTROL = 24,
        DEFAULT_INTERRUPT = 26,
        SENSOR_LIST_SELECT = 28,
        SENSOR_LIST_INDEX = 30,
        SENSOR_1_ERROR_COUNT = 32,
        SENSOR_2_ERROR_COUNT = 34,
        SENSOR_3_ERROR_COUNT = 36,
        SENSOR_4_ERROR_COUNT = 38,
        MANUFACTURED_DATE = 40,
        CALIBRATION_DATE = MANUFACTURED_DATE,
        OPERATING_TIME = 44,
        CALIBRATION_TIME = 48,
        OUTPUT_1_CONFIGURATION = 52,
        OUTPUT_2_CONFIGURATION = 54,
        OUTPUT_3_CONFIGURATION = 56,
        OUTPUT_4_CONFIGURATION = 58,
        BASE_HARDWARE_TYPE = 60,
        SENTINEL_DEVICE_TYPE = 62,
        SENSOR_LIST_NAMES = 64
    }

    /// <summary>
    /// Device codes 1–8 are consecutive, and CONFIGURABLE is the high bit (0x80) of the byte.
    /// </summary>
    public enum SmartSensor_Devices
    {
        NULL = 0,
        FILE = 0x1,
        ADC = 0x2,
        SHT75 = 0x3,
        TMP275 = 0x4,
        MS8607 = 0x05,
        TSL4531 = 0x6,
        MS5534 = 0x7,
    MLX90614 = 0x8,
        CONFIGURABLE = 0x80
    }

    /// <summary>
    /// Flags in the top three bits of a byte: 0x20, 0x40 and 0x80.
    /// </summary>
    public enum SmartSensor_DataTypes
    {
        CALIBRATIONENABLE = 0x20,
        CONFIGURABLE = 0x40,
        SMART_SENSE = 0x80
    }

    /// <summary>
    /// USER_ASSIGNED (0xc0) is AVAILABLE | CHANNEL, so (cfg &amp; CHANNEL) != 0 is also true for a
    /// user-assigned entry. Test (cfg &amp; 0xc0) == USER_ASSIGNED to single it out.
    /// </summary>
    public enum SmartSensor_Config
    {
        AVAILABLE = 0x80,
        CHANNEL = 0x40,
        USER_ASSIGNED = 0xc0,
        APPLY_SCALING = 0x20,
        LOCKED = 0x10,
    }

    /// <summary>
    /// Each enable bit has the same position as its flag in SmartSensor_Interrupt_Status; for
    /// example, EVENT_1 is bit 3 (0x08). Bit 7 has no member in either enum.
    /// </summary>
    public enum SmartSensor_Interrupt_Control
    {
        ENABLE_SENSOR_CHANGE_INTR = 1 << 0,
        ENABLE_POWER_CHANGE_INTR = 1 << 1,
        ENABLE_HEALTH_FAULT_INTR = 1 << 2,
        ENABLE_EVENT_1_INTR = 1 << 3,
        ENABLE_EVENT_2_INTR = 1 << 4,
        ENABLE_DATA_VALID_INTR = 1 << 5,
        ENABLE_FUNCTION_BLOCK_INTR = 1 << 6,
        ENABLE_FB_INTR_1 = 1 << 8,
        ENABLE_FB_INTR_2 = 1 << 9,
        ENABLE_FB_INTR_3 = 1 << 10,
        ENABLE_FB_INTR_4 = 1 << 11,
        ENABLE_FB_INTR_5 = 1 << 12,
        ENABLE_FB_INTR_6 = 1 << 13,
        ENABLE_FB_INTR_7 = 1 << 14,
        ENABLE_FB_INTR_8 = 1 << 15,
    }

    public enum SmartSensor_Interrupt_Status
    {
        SENSOR_CHANGE_INTR = 1 << 0,
        POWER_CHANGE_INTR = 1 << 1,
        HEALTH_FAULT_INTR = 1 << 2,
        EVENT_1_INTR = 1 << 3,
        EVENT_2_INTR = 1 << 4,
        DATA_VALID_INTR = 1 << 5,
        FUNCTION_BLOCK_INTR = 1 << 6,
        FB_INTR_1 = 1 << 8,
        FB_INTR_2 = 1 << 9,
        FB_INTR_3 = 1 << 10,
        FB_INTR_4 = 1 << 11,
        FB_INTR_5 = 1 << 12,
        FB_INTR_6 = 1 << 13,
        FB_INTR_7 = 1 << 14,
        FB_INTR_8 = 1 << 15,
    }

    /// <summary>
    /// Type codes are already shifted left by one so they sit inside
    /// SmartSensor_BlockControl.TYPE_MASK (0x1e): ALARM 0, MATH 2, MINMAX 4, CONTROL 6, LAST 8 and
    /// EOP 0x1e. Compare (control &amp; TYPE_MASK) with them directly, with no extra shift. Because
    /// ALARM is 0, a cleared type field reads as ALARM.
    /// </summary>
    public enum SmartSensor_BlockType : uint
    {
        ALARM = (0 << 1),
        MATH = (1 << 1),
        MINMAX = (2 << 1),
        CONTROL = (3 << 1),
        LAST = (4 << 1),
        EOP = ((1 << 4) - 1) << 1
    }

    /// <summary>
    /// One block control byte: bit 0 is ENABLE, bits 1–4 the type (0x1e), bits 5–6 the mode (0x60)
    /// and bit 7 STATUS. For example, an enabled MATH block is 0x01 | 0x02 = 0x03.
    /// </summary>
    public enum SmartSensor_BlockControl : uint
    {
        ENABLE = 1 << 0,
        TYPE_MASK = (((1 << 4) - 1) << 1),
        MODE_MASK = (((1 << 2) - 1) << 5),
        STATUS = 1 << 7
    }

    /// <summary>
    /// These are the 0–3 values of the two-bit field extracted with SmartSensor_MathBlock_Controls.
    /// </summary>
    public enum SmartSensor_MathExtension
    {
        NON = 0,
        One_Ext = 1,
        Two_Ext = 2,
        N_Ext = 3
    }

    /// <summary>
    /// EXTENSIONS (0x60) covers the same two bits as BlockControl.MODE_MASK, and (control &amp;
    /// EXTENSIONS) &gt;&gt; EXTENSIONSHIFT yields 0–3, matching SmartSensor_MathExtension.
    /// </summary>
    public enum SmartSensor_MathBlock_Controls
    {
        EXTENSIONS = 3 << 5, //N > 0 when processes Byte4 and the Byte3 if these are Extension codes
        EXTENSIONSHIFT = 5,
    }

    /* I-Vector equivalect for source select and operator field = SourceField + OperationField*/
    public enum SmartSensor_MathBlock_Operators : uint
    {
        /// <summary>
        /// One instruction byte: the low five bits (0x1f) select the source and the top three
        /// (0xe0) the operator, so ADD_I with source 3 is 0x20 | 3 = 0x23. LOAD is 0, so a LOAD
        /// instruction is just its source number.
        /// </summary>
        SOURCEFIELD = 0x1f,
        OPERATORFIELD = 0x7 << 5,
        LOAD = (0 << 5 | 0),
        ADD_I = (1 << 5),
        SUB_I = (2 << 5),
        MUL_I = (3 << 5),
        DIV_I = (4 << 5),
        MOD_I = (5 << 5),
        SAVE = (6 << 5),
        STACK_OP = (7 << 5)
    }

    /* I-Vector equivalect for source select and operator field = SourceField + OperationField*/
    public enum SmartSensor_MathBlock_StackOperators : uint
    {
        /// <summary>
        /// When the operator bits equal STACK_OP (0xe0), the source field instead picks one of 32
        /// stack operations, running from FTOI at 0xe0 and ADD at 0xe1 up to EOB at 0xff.
        /// </summary>
        FTOI = (7 << 5),
        ADD = ((7 << 5) + 1),
        SUB = ((7 << 5) + 2),
        MUL = ((7 << 5) + 3),
        DIV = ((7 << 5) + 4),
        MOD = ((7 << 5) + 5),
        ITOF = ((7 << 5) + 6),
        CLR = ((7 << 5) + 7),
        INC = ((7 << 5) + 8),
        DEC = ((7 << 5) + 9),
        CMPL = ((7 << 5) + 10),
        NOT = ((7 << 5) + 11),
        BIT_AND = ((7 << 5) + 12),
        BIT_OR = ((7 << 5) + 13),
        BIT_XOR = ((7 << 5) + 14),
        SHFT_L = ((7 << 5) + 15),
        SHFT_R = ((7 << 5) + 16),
        GT = ((7 << 5) + 17),
        GT_EQ = ((7 << 5) + 18),
        EQ = ((7 << 5) + 19),
        NT_EQ = ((7 << 5) + 20),
        LT_EQ = ((7 << 5) + 21),
        LT = ((7 << 5) + 22),
        LOG_AND = ((7 << 5) + 23),
        LOG_OR = ((7 << 5) + 24),
        STD_ACCESS = ((7 << 5) + 25),
        EPA_ACCESS = ((7 << 5) + 26),
        FBA_ACCESS = ((7 << 5) + 27),
        USR_ACCESS = ((7 << 5) + 28),
        IF = ((7 << 5) + 29),
        ELSE = ((7 << 5) + 30),
        EOB = ((7 << 5) + 31)
    }
    
    /* I-Vector equivalect for source select and operator field = SourceField + OperationField*/
    public enum SmartSensor_MathBlock_All_Operators : uint
    {
        /// <summary>
        /// This is the union of the two enums above. STACK_OP and FTOI are both 0xe0, so ToString
        /// or Enum.GetName on 0xe0 may return either name.
        /// </summary>
        SOURCEFIELD   = 0x1f,
        OPERATORFIELD = 0x7 << 5,
        LOAD = (0 << 5 | 0),
        ADD_I = (1 << 5),
        SUB_I = (2 << 5),
        MUL_I = (3 << 5),
        DIV_I = (4 << 5),
        MOD_I = (5 << 5),
        SAVE = (6 << 5),
        STACK_OP = (7 << 5),
        FTOI = (7 << 5),
        ADD = ((7 << 5) + 1),
        SUB = ((7 << 5) + 2),
        MUL = ((7 << 5) + 3),
        DIV = ((7 << 5) + 4),
        MOD = ((7 << 5) + 5),
        ITOF = ((7 << 5) + 6),
        CLR = ((7 << 5) + 7),
        INC = ((7 << 5) + 8),
        DEC = ((7 << 5) + 9),
        CMPL = ((7 << 5) + 10),
        NOT = ((7 << 5) + 11),
        BIT_AND = ((7 << 5) + 12),
        BIT_OR = ((7 << 5) + 13),
        BIT_XOR = ((7 << 5) + 14),
        SHFT_L = ((7 << 5) + 15), 
        SHFT_R = ((7 << 5) + 16),
        GT = ((7 << 5) + 17),
        GT_EQ = ((7 << 5) + 18),
        EQ = ((7 << 5) + 19),
        NT_EQ = ((7 << 5) + 20),
        LT_EQ = ((7 << 5) + 21),
        LT = ((7 << 5) + 22),
        LOG_AND = ((7 << 5) + 23),
        LOG_OR = ((7 << 5) + 24),
        STD_ACCESS = ((7 << 5) + 25),
        EPA_ACCESS = ((7 << 5) + 26),
        FBA_ACCESS = ((7 << 5) + 27),
        USR_ACCESS = ((7 << 5) + 28),
        IF = ((7 << 5) + 29),
        ELSE = ((7 << 5) + 30),
        EOB = ((7 << 5) + 31)
    }

    /// <summary>
    /// The full 32-bit alarm word has the mode in bits 5–6, a 6-bit source in bits 8–13 (0x3f00)
    /// and flags in bits 14 and 15. Above that come an on-action byte (time in bits 16–20, actions
    /// in 21–23) and an off-action byte (time in 24–28, actions in 29–31). HI_MODE is 0, so compare
    /// the masked mode rather than testing it as a flag.
    /// </summary>
    public enum SmartSensor_AlarmBlock_Controls : uint
    {
        HI_MODE = 0 << 5,
        LO_MODE = 1 << 5,
        HI_LO_MODE = 2 << 5,
        BAND_MODE = 3 << 5,

        SOURCE_SHIFT = 8,
        /// <summary>
        /// The (int) cast is required because, inside a uint enum's declaration, other members have
        /// type uint, while a shift count must be an int.
        /// </summary>
        SOURCE_FIELD = (((1 << 6) - 1) << (int)SOURCE_SHIFT),
        EVENTSELECT = 1 << 14,
        LATCHED = 1 << 15,

        /// <summary>
        /// For example, an on time of 5 is stored as 5 &lt;&lt; 16 = 0x50000 and, at 10 ms per
        /// count, means 50 ms. The 5-bit field tops out at 31, which is 310 ms.
        /// </summary>
        ONACTIONTIME_SHIFT = 16,
        ONTIMEFIELD = (((1 << 5) - 1) << (int)ONACTIONTIME_SHIFT), //This value multiplied by TIMEBASE_0 = 10 milliseconds starts to active the relay
        ONACTION_SETINTR = 1 << 21,
        ONACTION_TRIGGER = 1 << 22,
        ONACTION_SETTIMER = 1 << 23,

        OFFACTIONTIME_SHIFT = 24,
        OFFTIMEFIELD = (((1 << 5) - 1) << (int)OFFACTIONTIME_SHIFT), //This value multiplied by TIMEBASE_0 = 10 milliseconds starts when the alarm end
        OFFACTION_SETINTR = 1 << 29,
        OFFACTION_TRIGGER = 1 << 30,
        /// <summary>
        /// 1u is required here: 1 &lt;&lt; 31 is a negative int, which a uint enum cannot hold.
        /// </summary>
        OFFACTION_RESTORETIMER = 1u << 31
    }

    /// <summary>
    /// Four bytes, each a 7-bit value (mask 0x7f) plus an option flag in its bit 7. For example, a
    /// low threshold of 10 with its option set is (10 &lt;&lt; 8) | 0x8000 = 0x8a00.
    /// </summary>
    public enum SmartSensor_AlarmBlock_Parameters : uint
    {
        HIGH_THRESHOLD_SHIFT = 0,
        HIGH_THRESHOLD_MASK = ((1 << 7) - 1),
        HIGH_THRESHOLD_OPT = 1 << 7,

        LOW_THRESHOLD_SHIFT = 8,
        LOW_THRESHOLD_MASK = (((1 << 7) - 1) << (int)LOW_THRESHOLD_SHIFT),
        LOW_THRESHOLD_OPT = 1 << 15,

        ON_TIME_SHIFT = 16,
        ON_TIME_MASK = (((1 << 7) - 1) << (int)ON_TIME_SHIFT),
        ON_TIME_OPT = 1 << (16 + 7),

        OFF_TIME_SHIFT = 24,
        OFF_TIME_MASK = (((1 << 7) - 1) << (int)OFF_TIME_SHIFT),
        OFF_TIME_OPT = 1u << (24 + 7)
    }

    /// <summary>
    /// The monitoring flags sit in mode bits 5 and 6 of the block control byte. Each upper byte
    /// then holds a 7-bit value, with a use-as-result flag in its top bit (bits 15, 23 and 31).
    /// </summary>
    public enum SmartSensor_MinMaxBlock_Controls : uint
    {
        MIN_MONITORING = 1 << 5,
        MAX_MONITORING = 1 << 6,

        /// <summary>
        /// SOURCE_SHIFT can be used before its declaration because enum members may refer to any
        /// member of the same enum. The field covers bits 8–14 (0x7f00).
        /// </summary>
        SOURCE_FIELD = ((((1 << 7) - 1) << (int)SOURCE_SHIFT)),
        SOURCE_SHIFT = 8,
        USE_SOURCE_AS_RESULT = 1 << 15,

        MIN_VALUE_FIELD = (((1 << 7) - 1) << (int)MIN_VALUE_SHIFT),
        MIN_VALUE_SHIFT = 16,
        USE_MIN_AS_RESULT = 1 << (16 + 7),

        MAX_VALUE_FIELD = (((1 << 7) - 1) << (int)MAX_VALUE_SHIFT),
        MAX_VALUE_SHIFT = 24,
        USE_MAX_AS_RESULT = 1u << (24 + 7)
    }

    /// <summary>
    /// Same packing as the alarm parameters: four bytes, each a 7-bit value with a top-bit option.
    /// For example, INTEGRAL_OPT is bit 23 (0x800000).
    /// </summary>
    public enum SmartSensor_ControlBlock_1_Parameters : uint
    {
        DEADBAND_SHIFT = 0,
        DEADBAND_VARIABLE_MASK = ((1 << 7) - 1),
        DEADBAND_OPT = 1 << 7,

        DERIVATIVE_SHIFT = 8,
        DERIVATIVE_MASK = (((1 << 7) - 1) << (int)DERIVATIVE_SHIFT),
        DERIVATIVE_OPT = 1 << (8 + 7),

        INTEGRAL_SHIFT = 16,
        INTEGRAL_MASK = (((1 << 7) - 1) << (int)INTEGRAL_SHIFT),
        INTEGRAL_OPT = 1 << (16 + 7),

        DIRECT_REVERSE_OUTPUT_SHIFT = 24,
        DIRECT_REVERSE_OUTPUT_MASK = (((1 << 7) - 1) << (int)DIRECT_REVERSE_OUTPUT_SHIFT),
        DIRECT_REVERSE_OUTPUT_OPT = 1u << (24 + 7)
    }

    /// <summary>
    /// KP, KI and KD occupy bytes 0–2, with enable bits at 7, 15 and 23. RAMP_TIME occupies byte 3.
    /// </summary>
    public enum SmartSensor_ControlBlock_2_Parameters : uint
    {
        KP_VARIABLE_SHIFT = 0,
        KP_VARIABLE_MASK = ((1 << 7) - 1),
        KP_VARIABLE_ENABLED = 1 << 7,

        KI_VARIABLE_SHIFT = 8,
        KI_VARIABLE_MASK = (((1 << 7) - 1) << (int)KI_VARIABLE_SHIFT),
        KI_VARIABLE_ENABLED = 1 << (8 + 7),

        KD_VARIABLE_SHIFT = 16,
        KD_VARIABLE_MASK = (((1 << 7) - 1) << (int)KD_VARIABLE_SHIFT),
        KD_VARIABLE_ENABLED = 1 << (16 + 7),

        RAMP_TIME_SHIFT = 24,
        RAMP_TIME_MASK = (((1 << 7) - 1) << (int)RAMP_TIME_SHIFT),
        RAMP_TIME_OPT = 1u << (24 + 7)
    }

    /// <summary>
    /// Both values fill mode bits 5–6 of the block control byte, as 0x00 and 0x60.
    /// </summary>
    public enum SmartSensor_EopBlock_Controls : uint
    {
        EOP_EOB_SEGMENT = 0 << 5,
        EOP_END_ALL = 3 << 5
    }

    /// <summary>
    /// Modes are 0x00, 0x20, 0x40 and 0x60 in bits 5–6. Bytes 1–3 carry three 7-bit variable fields
    /// whose top bit is reserved.
    /// </summary>
    public enum SmartSensor_ControlBlock_Controls : uint
    {
        REVERSE_MODE = 0 << 5,
        DIRECT_MODE = 1 << 5,
        REVERSE_DIRECT_MODE = 2 << 5,
        RESERVED_MODE = 3 << 5,

        PROCESS_VARIABLE_SHIFT = 8,
        PROCESS_VARIABLE_FIELD = (((1 << 7) - 1) << (int)PROCESS_VARIABLE_SHIFT),
        PROCESS_VARIABLE_RESERVED = 1 << 15,

        SETPOINT_VARIABLE_SHIFT = 16,
        SETPOINT_VARIABLE_FIELD = (((1 << 7) - 1) << (int)SETPOINT_VARIABLE_SHIFT),
        SETPOINT_VARIABLE_RESERVED = 1 << (16 + 7),

        CONTROL_VARIABLE_SHIFT = 24,
        CONTROL_VARIABLE_FIELD = (((1 << 7) - 1) << (int)CONTROL_VARIABLE_SHIFT),
        CONTROL_VARIABLE_RESERVED = 1u << (24 + 7)
    }
    //Measurement Types
    public enum SmartSensor_Measurement_Types
    {
        /// <summary>
        /// Codes come in ranges: 0x01–0x04, 0x10–0x13, 0x18–0x1d, 0x20–0x24 and 0x30.
        /// </summary>
        NULL_TYPE     = 0x00,
        TEMPERATURE   = 0x01,
        HUMIDITY      = 0x02,
        BAROMETRIC    = 0x03,
        LIGHT         = 0x04,
        VOLTAGE       = 0x10,
        MILLIVOLT     = 0x11,
        AMPERE        = 0x12,
        MILLIAMP      = 0x13,
        DIGITAL_IO    = 0x18,
        PUSLE_RATE    = 0x19,
        PULSE_WIDTH   = 0x1a,
        PULSE_DELAY   = 0x1b,
        DUTY_CYCLE    = 0x1c,
        COUNTER       = 0x1d,
        TC            = 0x20,
        RTD           = 0x21,
        THERMISTOR    = 0x22,
        IR            = 0x23,
        CJC           = 0x24,
        SERIAL        = 0x30,
        /// <summary>
        /// 49 is 0x31, one above the largest listed code, SERIAL (0x30).
        /// </summary>
        MAX_TYPES     = 49
    }

    public enum SmartSensor_Output_Types
    {
        NULL_OUTPUT    = 0,
        PWM_OUTPUT     = 1,
        PROCESS_OUTPUT = 2
    }

    /// <summary>
    /// Rate codes 0–3 occupy the low bits and PWM_POLARITY is bit 4 (0x10). So 1 Hz with polarity
    /// set is 0x02 | 0x10 = 0x12.
    /// </summary>
    public enum SmartSensor_PWM_Info
    {
        RATE_DISABLED = 0,
        RATE_0P1_HZ   = 1,
        RATE_1P0_HZ   = 2,
        RATE_10P0_HZ  = 3,
        PWM_POLARITY  = 1 << 4
    }

    /// <summary>
    /// Byte bases of index-space regions, with the sensor regions 0x100 apart. Halving a base and
    /// adding 0xf000 gives the matching SS_Modbus_Register block in several cases:
    /// FACTORY_CONFIG_SPACE 0x100 gives FACTORY_DEVICE_ID 0xf080, and BLOCK_PROGRAM_SPACE 0x400
    /// gives FB_PROGRAM 0xf200.
    /// </summary>
    public enum SmartSensor_IndexRegisterSelect
    {
        FACTORY_CONFIG_SPACE = 0x100,
        LIST_NAME_SPACE = 0x140,
        FACTORY_CALIB_SPACE = 0x200,
        DEVICE_PARAMETER_SPACE = 0x300,
        BLOCK_PROGRAM_SPACE = 0x400,
        BLOCK_PARAMETER_SPACE = 0x700,
        SENSOR_1_ACCESS_SPACE = 0x800,
        SENSOR_2_ACCESS_SPACE = 0x900,
        SENSOR_3_ACCESS_SPACE = 0xa00,
        SENSOR_4_ACCESS_SPACE = 0xb00,
        EXTENSION_INFO_SPACE = 0xc00,
        EXTENSION_USER_SPACE = 0xd00
    }

}
