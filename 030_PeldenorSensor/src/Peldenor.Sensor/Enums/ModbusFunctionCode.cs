/*
 * Names Modbus function codes by the data they act on, single-bit coils and inputs or 16-bit
 * registers, each set to its protocol number.
 */
namespace Peldenor.Sensor
{
    public enum ModbusFunctionCode
    {
        // 1 bit
        READ_COILS = 1,
        READ_DISCRETE_INPUT = 2,
        WRITE_SINGLE_COIL = 5,
        WRITE_MULTIPLE_COILS = 15,
        // 16 bit
        READ_INPUT_REGISTERS = 4,
        READ_MULTIPLE_HOLDING_REGISTERS = 3,
        WRITE_SINGLE_HOLDING_REGISTER = 6,
        WRITE_MULTIPLE_HOLDING_REGISTERS = 16
    }
}
