/*
 * System information addresses in hex; 0x0200 is 512, DEVICE_ID in the register maps.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumSystemInfo
    {
        DEVICE_ID = 0x0200,
        VERSION_NUMBER = 0x0202,
        SYSTEM_STATUS = 0x0204,
        FEATURE_SET = 0x0206
    }
}
