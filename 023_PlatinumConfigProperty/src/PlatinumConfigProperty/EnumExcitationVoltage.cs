/*
 * Single address, 1472, for the excitation voltage setting.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumExcitationVoltage
    {
        EXCITATION_VOLTAGE = 1472
    }
}
