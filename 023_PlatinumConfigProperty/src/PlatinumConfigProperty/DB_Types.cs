/*
 * Data type tags numbered 0 to 7 for integer, float and bool types.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum DB_Types
    {
        uint8_t,
        int8_t,
        uint16_t,
        int16_t,
        uint32_t,
        int32_t,
        float_t,
        bool_t
    }
}
