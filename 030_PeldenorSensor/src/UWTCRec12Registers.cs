/*
 * Lists configuration, alarm and RF commands with implicit values in declaration order, so
 * ENABLE_CONFIG is 0 and ENABLE_RF is 17.
 */
namespace Peldenor.Sensor
{
    public enum UWTCRec12Registers
    {
        ENABLE_CONFIG,
        DISABLE_CONFIG,
        FIRMWARE,
        ADDR,
        CTO,
        AMOD,
        ASP,
        ADB,
        AMRC,
        SL,
        SH,
        SS,
        TCOS,
        UP,
        ACTIVE_ALARM,
        DEACTIVE_ALARM,
        DISABLE_RF,
        ENABLE_RF,
    }
}
