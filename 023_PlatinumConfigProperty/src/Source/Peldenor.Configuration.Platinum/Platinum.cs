/*
 * Holds the fixed numeric codes of the Platinum configuration: output-module bus addresses and
 * register offsets, serial, setpoint and tracking modes, controller states, and sensor-type and
 * unit choices. Explicit values keep each name tied to its number even if members are reordered.
 */
namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// 0x60 and 0x62 are the same numbers as SMART_OUTPUT and ISOLATED_OUTPUT in
    /// Enum_SmartModule_Address.
    /// </summary>
    public enum SMART_OUTPUT_ADDRESS
    {
        CS0_ADDRESS = 0x60,
        CS1_ADDRESS = 0x62
    }

    public enum SMART_OUTPUT_REGISTERS
    {
        DEVICEID       = 0x00,
        VERSION        = 0x04,
        CAPABILITY     = 0x08,
        SYSTEM_CONTROL = 0x0a,
        FAULT_PROCESS  = 0x0a,
        FAULT_CODE     = 0x0d,
        INTERRUPT_CONTROL = 0x0e,
        TEMPERATURE    = 0x10,
        VOLTAGE        = 0x11,
        SYSTEM_STATUS  = 0x12,
        RUN_TIME       = 0x14
    }
    
    public enum Serial_Modes
    {
        RS232 = 0,
        RS485 = 1
    }

    public enum Setpoint_Modes
    {
        ABSOLUTE     = 0,
        DEVIATION    = 1,
        REMOTE       = 2,
        EXTERNAL     = 3,
        RAMP_SOAK    = 4
    }

    public enum State
    {
        SYSTEM_LOAD         = 0,
        SYSTEM_IDLE         = 1,
        SYSTEM_INPUT_ADJUST = 2,
        SYSTEM_CONTROL_ADJUST = 3,
        SYSTEM_MODIFY       = 4,
        SYSTEM_WAIT         = 5,
        SYSTEM_RUN          = 6,
        SYSTEM_STANDBY      = 7,
        SYSTEM_STOP         = 8,
        SYSTEM_PAUSE        = 9,
        SYSTEM_FAULT        = 10,
        SYSTEM_SHUTDOWN     = 11,
        SYSTEM_AUTOTUNE     = 12,
    }

    /// <summary>
    /// One is 0 and Two is 1, unlike System.IO.Ports.StopBits, where One is 1 and Two is 2, so a
    /// plain cast between the two enums yields the wrong setting.
    /// </summary>
    public enum StopBits
    {
        One = 0,
        Two = 1
    }

    /// <summary>
    /// The codes match the sub-function numbers of the standard Modbus diagnostics function (0x08).
    /// </summary>
    public enum SupportedSubFunctions
    {
        QUEURY_DATA            = 0,
        DIAGNOSTIC_REGISTER    = 0x02,
        INPUT_DELIMITER        = 0x03,
        LISTEN_ONLY            = 0x04,
        CLEAR_MSG_COUNT        = 0x0a,
        BUS_MSG_COUNT          = 0x0b,
        BUS_COMM_COUNT         = 0x0c,
        BUS_EXCEPT_COUNT       = 0x0d,
        SERVER_MSG_COUNT       = 0x0e,
        SERVER_NO_RESP_COUNT   = 0x0f,
        SERVER_NAK_COUNT       = 0x10,
        SERVER_BUSY_COUNT      = 0x11,
        BUS_CHAR_OVERRUN_COUNT = 0x12,
        CLEAR_OVERRUN_COUNTS   = 0x14
    }

    /// <summary>
    /// Only Disabled is explicit, so Enabled and Remote take 1 and 2 from their position, and
    /// inserting a member would shift them.
    /// </summary>
    public enum TAREOption
    {
        Disabled = 0,
        Enabled,
        Remote
    }

    public enum ThermalCoupleType
    {
        J = 0,
        K = 1,
        T = 2,
        E = 3,
        N = 4,
        L = 5,
        R = 6,
        S = 7,
        B = 8,
        C = 9
    }

    public enum ThermistorType
    {
        THERMISTOR_2_25_K = 0,
        THERMISTOR_5_K    = 1,
        THERMISTOR_10_K   = 2
    }

    public enum TimeFormat
    {
        MMSS = 0,
        HHMM,
        SMMM,
    }

    public enum TrackingModes
    {
        RAMP = 0,
        SOAK = 1,
        CYCLE = 2
    }

    public enum UnitType
    {
        NONE = 0,
        CELCIUS,
        FARENHEIT,
    }

    /// <summary>
    /// Numbered like UnitType (NONE 0, Celsius 1, Fahrenheit 2), so a value can be cast between the
    /// two without remapping.
    /// </summary>
    public enum Units
    {
        NONE = 0,
        CELCIUS,
        FARENENHEIT,
    }
}
