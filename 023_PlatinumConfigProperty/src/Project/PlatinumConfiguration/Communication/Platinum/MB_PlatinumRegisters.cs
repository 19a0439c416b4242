/*
 * Device identity enums and Modbus command and data type codes.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_BRAND { PELDENOR, PELREVAN, CUSTOM, NO_BRAND };
    /// <summary>
    /// NO_MODEL and NO_PACKAGE are set to 7, and NO_DISPLAY to 15, apart from the counted values.
    /// </summary>
    public enum MB_Model { CONTROLLER, METER, NO_MODEL = 7 };
    public enum MB_Package { DIN_32, DIN_16, DIN_8, DIN_8_COMPACT, NO_PACKAGE = 7 };
    public enum MB_POWER_SUPPLY { AC_POWER, DC_POWER, AC_DC_POWER, NO_POWER };

    public enum MB_DISPLAY_TYPE
    {
        SMALL_DISPLAY, LARGE_DISPLAY, SIX_DIGIT_DISPLAY, LCD_DISPLAY, NO_DISPLAY = 15
    };
    public enum MB_Commands
    {
        /// <summary>
        /// Values are Modbus function codes, for example 16 (0x10) for writing multiple registers.
        /// </summary>
        READ_REGISTER = 3,
        READ_HOLDING_REGISTER = 4,
        WRITE_REGISTER = 6,
        READ_EXCEPTION_STATUS = 7,
        DIAGNOSTICS = 8,
        GET_COMM_EVENT_COUNTER = 11,
        WRITE_MULTIPLE_REGISTERS = 16
    };
    public enum MB_Datatypes { Integer_type, Long_type, Float_type };
}
