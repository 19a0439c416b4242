namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// USER_ASSIGNED is AVAILABLE | CHANNEL (0x80 | 0x40 = 0xC0). Test it with (v &amp; 0xC0) ==
    /// 0xC0, because a nonzero test also matches either single bit.
    /// </summary>
    public enum SmartSensor_Config
    {
        AVAILABLE = 0x80,
        CHANNEL = 0x40,
        USER_ASSIGNED = 0xC0,
        APPLY_SCALING = 0x20,
        LOCKED = 0x10

    }

    /// <summary>
    /// These flags take only the top three bits of the byte. The low five bits are not named here.
    /// </summary>
    public enum SmartSensor_DataTypes
    {
        CALIBRATIONENABLE = 0x20,
        SENSOR_WRITEABLE = 0x40,
        SMART_SENSE = 0x80,
    }

    /// <summary>
    /// Block types are even values in bits 1-4, the same bits as BlockControl.TYPE_MASK, so bit 0
    /// stays free for ENABLE. EOP equals BLOCK_TYPE_MASK (0x1E), so ToString on 0x1E may give
    /// either name, and EOP means all type bits are set.
    /// </summary>
    public enum SmartSensor_BlockType : uint
    {
        ALARM = 0x00,
        MATH = 0x02,
        MINMAX = 0x04,
        CONTROL = 0x06,
        TRANSFER = 0x08,
        EOP = 0x1E,
        BLOCK_TYPE_MASK = 0x1E
    }

    /// <summary>
    /// A control byte 0x45 has ENABLE set, type (0x45 &amp; 0x1E) = 0x04 MINMAX, and mode (0x45
    /// &amp; 0x60) &gt;&gt; 5 = 2. Mode values elsewhere in this file (0x00-0x60) are written
    /// pre-shifted and compare against the masked byte without shifting.
    /// </summary>
    public enum SmartSensor_BlockControl : uint
    {
        ENABLE = 0x01,
        TYPE_MASK = 0x1E,
        MODE_MASK = 0x60,
        MODE_SHIFT = 0x5,
        STATUS = 0x80
    }

    /// <summary>
    /// Each of the 16 bits is used once. Per the comments, the *_READ and change-log bits only take
    /// effect together with ENABLE_LOG_TRACKING (0x0800).
    /// </summary>
    public enum SmartSensor_Controls
    {
        /// <summary>
        /// Enables Sensor Config Change log ONLY if Log tracking is also enabled
        /// </summary>
        ENABLE_SENSOR_CHANGE_LOG = 0x0001,
        /// <summary>
        /// Enables Power change log ONLY if log tracking is also enabled
        /// </summary>
        ENABLE_POWER_CHANGE_LOG = 0x0002,
        /// <summary>
        /// Enables Health Fault log ONLY if log tracking is also enabled
        /// </summary>
        ENABLE_HEALTH_FAULT_LOG = 0x0004,
        /// <summary>
        /// Enables Time change log ONLY if log tracking is also enabled
        /// </summary>
        ENABLE_TIME_CHANGE_LOG = 0x0008,
        /// <summary>
        /// Enables logging of event 0 on read ONLY if Log tracking is also enabled
        /// </summary>
        ENABLE_EVENT_0_READ = 0x0010,
        /// <summary>
        /// Enables logging of event 0 on log, and enables timer
        /// </summary>
        ENABLE_EVENT_0_LOG = 0x0020,
        /// <summary>
        /// Enables logging of event 1 on read ONLY if Log tracking is also enabled
        /// </summary>
        ENABLE_EVENT_1_READ = 0x0040,
        /// <summary>
        /// Enable logging of event 1 on log, enables timer
        /// </summary>
        ENABLE_EVENT_1_LOG = 0x0080,
        /// <summary>
        /// Enables logging of interrupts read ONLY if Log Tracking is also enabled
        /// </summary>
        ENABLE_INTR_READ = 0x0100,
        /// <summary>
        /// Enables logging of interrupts on occurance - interrupt source
        /// </summary>
        ENABLE_INTR_LOG = 0x0200,
        /// <summary>
        /// Enables logging of internal data read ONLY if log traking is also enabled
        /// These are special functions device interenal functions
        /// </summary>
        ENABLE_INTERNAL_READ = 0x0400,
        /// <summary>
        /// Enables log tracking - this enables all other log tracking functions
        /// </summary>
        ENABLE_LOG_TRACKING = 0x0800,
        /// <summary>
        /// Enables function processing block
        /// </summary>
        ENABLE_FUNCTION_BLOCK = 0x1000,
        /// <summary>
        /// Enables device health monitoring
        /// </summary>
        ENABLE_HEALTH_MONITOR = 0x2000,
        /// <summary>
        /// Enables overwrite of previous log records with current entry
        /// Makes the FIFO of the log circular, newest entry will always
        /// overwrite the oldest entry without message. Change in time
        /// log will overwrite previous time stamp.
        /// </summary>
        ENABLE_LOG_OVERWRITE = 0x4000,
        /// <summary>
        /// Enable use of the internal Real time Clock assuming one is installed
        /// Controls use of the time stamp.
        /// </summary>
        ENABLE_RTC = 0x8000
    }

    /// <summary>
    /// The combined code is the OR of the two single faults: 0xC100 | 0xC200 = 0xC300.
    /// </summary>
    public enum SmartSensor_Errors
    {
        OP_TEMPERATURE = 0xC100,
        OP_VOLTAGE = 0xC200,
        OP_VOLTAGE_TEMPERATURE = 0xC300

    }

    /// <summary>
    /// The calibration bits run 0x0100-0x2000 in the high byte, apart from the min/max reset in bit
    /// 0.
    /// </summary>
    public enum Sensor_Function_Types : ushort
    {
        RESET_IPSO_MINMAX = 0x0001,
        SENSOR_CALIBRATE_START = 0x0100,
        SENSOR_CAPTURE_LOW = 0x0200,
        SENSOR_CAPTURE_HIGH = 0x0400,
        SENSOR_CALIBRATE_MODE = 0x0800,
        SENSOR_CALIBRATE_STATUS = 0x1000,
        SENSOR_CALIBRATE_RESET = 0x2000

    }

    /// <summary>
    /// Values fit in one byte, matching the U8 DEVICE_TYPE register, where 1 is the ED module.
    /// 0x000F and 0x0023-0x007F are unassigned.
    /// </summary>
    public enum SS_Base_Module_Types
    {
        ED_HARDWARE = 0x0001,
        ED_A_HARDWARE = 0x0002,
        CM_HARDWARE = 0x0003,
        BTHL_HARDWARE = 0x0004,
        IR136_HARDWARE = 0x0005,
        IR137_HARDWARE = 0x0006,
        IR138_HARDWARE = 0x0007,
        LPDSP_HARDWARE = 0x0008,
        CO2TH_HARDWARE = 0x0009,
        ADXL_HARDWARE = 0x000A,
        BTH_NUGGET_HARDWARE = 0x000B,
        XW_HARDWARE = 0x000C,
        XWA_HARDWARE = 0x000D,
        FZS5400_HARDWARE = 0x000E,
        SP_001_HARDWARE = 0x0010,
        SP_003_HARDWARE = 0x0011,
        SP_005_HARDWARE = 0x0012,
        SP_006_HARDWARE = 0x0013,
        SP_007_HARDWARE = 0x0014,
        SP_008_HARDWARE = 0x0015,
        SP_009_HARDWARE = 0x0016,
        SP_010_HARDWARE = 0x0017,
        SP_011_HARDWARE = 0x0018,
        SP_012_HARDWARE = 0x0019,
        SP_013_HARDWARE = 0x001A,
        SP_014_HARDWARE = 0x001B,
        SP_015_HARDWARE = 0x001C,
        SP_016_HARDWARE = 0x001D,
        SP_017_HARDWARE = 0x001E,
        SP_018_HARDWARE = 0x001F,
        SP_019_HARDWARE = 0x0020,
        SP_020_HARDWARE = 0x0021,
        SP_021_HARDWARE = 0x0022,
        DEMO_6989_LAUNCHPAD = 0x0080
    }

    /// <summary>
    /// The low byte holds the mode in bits 5-6. Each higher byte holds a 7-bit index plus an enable
    /// bit 7. For example, 0x00008500 gives process variable enabled, index (0x8500 &amp; 0x7F00)
    /// &gt;&gt; 8 = 5.
    /// </summary>
    public enum SmartSensor_ControlBlock_Controls : uint
    {
        RAMP_SOAK_DISABLED = 0x00,
        NO_CYCLE_TRACKING = 0x20,
        CONSTANT_CYCLE = 0x40,
        CONSTANT_SOAK = 0x60,
        PROCESS_VARIABLE_SHIFT = 0x08,
        PROCESS_VARIABLE_MASK = 0x00007F00,
        PROCESS_VARIABLE_ENABLE = 0x00008000,
        SETPOINT_VARIABLE_SHIFT = 0x10,
        SETPOINT_VARIABLE_MASK = 0x007f0000,
        SETPOINT_VARIABLE_ENABLE = 0x00800000,
        REVERSE_OUTPUT_SHIFT = 0x18,
        REVERSE_OUTPUT_MASK = 0x7F000000,
        REVERSE_OUTPUT_ENABLE = 0x80000000
    }

    /// <summary>
    /// There are four byte-wide fields, each a 7-bit value with an option bit on top. For example,
    /// 0x00830000 gives soak time (v &amp; 0x7F0000) &gt;&gt; 16 = 3 with SOAK_TIME_OPT set.
    /// </summary>
    public enum SmartSensor_ControlBlock_0_Parameters : uint
    {
        DEADBAND_SHIFT = 0x0,
        DEADBAND_MASK = 0X00007F,
        DEADBAND_OPT = 0X00000080,
        RAMP_TIME_SHIFT = 0x8,
        RAMP_TIME_MASK = 0X007F00,
        RAMP_TIME_OPT = 0X00008000,
        SOAK_TIME_SHIFT = 0x10,
        SOAK_TIME_MASK = 0X7F0000,
        SOAK_TIME_OPT = 0X00800000,
        DIRECT_OUTPUT_SHIFT = 0x18,
        DIRECT_OUTPUT_MASK = 0x7F000000,
        DIRECT_OUTPUT_ENABLE = 0x80000000
    };

    /// <summary>
    /// This uses the same byte-per-field layout as the parameters above, with a 7-bit value and an
    /// enable bit in each byte.
    /// </summary>
    public enum SmartSensor_ControlBlock_1_Parameters : uint
    {
        KP_VARIABLE_SHIFT = 0x0,
        KP_VARIABLE_MASK = 0x7F,
        KP_VARIABLE_ENABLED = 0x80,
        KI_VARIABLE_SHIFT = 0x8,
        KI_VARIABLE_MASK = 0x7F00,
        KI_VARIABLE_ENABLED = 0x8000,
        KD_VARIABLE_SHIFT = 0x10,
        KD_VARIABLE_MASK = 0x7F0000,
        KD_VARIABLE_ENABLED = 0x800000,
        MAX_INTEGRAL_SHIFT = 0x18,
        MAX_INTEGRAL_MASK = 0x7F000000,
        MAX_INTEGRAL_OPT = 0x80000000,
    }

    /// <summary>
    /// Source is 6 bits (8-13), below the event-select and latched bits. The on and off times are
    /// 5-bit fields at bits 16-20 and 24-28, each followed by three action bits. ONACTIONTIME_SHIFT
    /// pairs with ONTIME_MASK, so on time = (v &amp; 0x1F0000) &gt;&gt; 16.
    /// </summary>
    public enum SmartSensor_AlarmBlock_Controls : uint
    {
        HI_MODE = 0x00,
        LO_MODE = 0x20,
        HI_LO_MODE = 0x40,
        BAND_MODE = 0x60,
        SOURCE_SHIFT = 0x08,
        SOURCE_MASK = 0x3F00,
        EVENTSELECT = 0x4000,
        LATCHED = 0x8000,
        ONACTIONTIME_SHIFT = 0x10U,
        ONTIME_MASK = 0x1F0000,
        ONACTION_SETINTR = 0x200000U,
        ONACTION_TRIGGER = 0x400000U,
        ONACTION_SETTIMER = 0x800000U,
        OFFACTIONTIME_SHIFT = 0x18,
        OFFTIME_MASK = 0x1F000000,
        OFFACTION_SETINTR = 0x20000000,
        OFFACTION_TRIGGER = 0x40000000,
        OFFACTION_RESTORETIMER = 0x80000000,
    }

    /// <summary>
    /// Each byte is a 7-bit value plus flag bit 7. For example, 0x00001400 gives high threshold (v
    /// &amp; 0x7F00) &gt;&gt; 8 = 0x14 with no option bit.
    /// </summary>
    public enum SmartSensor_AlarmBlock_Parameters : uint
    {
        LOW_THRESHOLD_SHIFT = 0x0,
        LOW_THRESHOLD_MASK = 0x7F,
        LOW_THRESHOLD_OPT = 0x80,
        HIGH_THRESHOLD_SHIFT = 0x08,
        HIGH_THRESHOLD_MASK = 0x00007F00,
        HIGH_THRESHOLD_OPT = 0x8000,
        ON_TIME_SHIFT = 0x10,
        ON_TIME_MASK = 0x007F0000,
        ON_TIME_OPT = 0x00800000,
        OUTPUT_SHIFT = 0x18,
        OUTPUT_MASK = 0x7F000000,
        OUTPUT_ENABLE = 0x80000000
    }

    /// <summary>
    /// These values sit in the mode field (mask 0x60) of an EOP block's control byte.
    /// </summary>
    public enum SmartSensor_EopBlock_Controls : uint
    {
        EOP_EOB_SEGMENT = 0x00,
        EOP_END_ALL = 0x60
    }
}
