/*
 * Declares sensor type codes and register identifiers, each enum member with an explicit integer
 * value.
 */
using Peldenor.Sensor.CommLib;

namespace Peldenor.UWTCRec12
{
    /// <summary>
    /// 枚举传感器类型
    /// </summary>
    public enum UWTCSensorType
    {
        /// <summary>
        /// Values run 0 to 8; casting any other int gives an unnamed value rather than an error.
        /// </summary>
        UWPC = 0,
        UWPH = 1,
        UWRH = 2,
        UWIR = 3,//红外
        OMEGASCOPE = 4,
        UWRTD = 5,//铂电阻
        DPG409 = 6,
        HHF1000 = 7,
        UWTC_MWTC = 8,
    }

    /// <summary>
    /// 枚举需要用到的寄存器
    /// </summary>
    public enum UWTCRec12Registers
    {
        /// <summary>
        /// Values run from 0 to 17 in steps of one.
        /// </summary>
        ENABLE_CONFIG = 0,
        DISABLE_CONFIG = 1,
        FIRMWARE = 2,
        ADDR = 3,
        CTO = 4,
        AMOD = 5,
        ASP = 6,
        ADB = 7,
        AMRC = 8,
        SL = 9,
        SH = 10,
        SS = 11,
        TCOS = 12,
        UP = 13,
        ACTIVE_ALARM = 14,
        DEACTIVE_ALARM = 15,
        DISABLE_RF = 16,//关射频
        ENABLE_RF = 17,//开射频
    }
}
