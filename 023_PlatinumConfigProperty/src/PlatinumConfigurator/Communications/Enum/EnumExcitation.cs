/*
 * Two parallel lists of five excitation levels with ordinals 0 to 4, such as Voltage12 and
 * EXCITATION_12_VOLTS, both 3; an int cast between them pairs like levels only while both keep
 * this order.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum ExcitationVoltage
    {
        OFF,
        Voltage5,
        Voltage10,
        Voltage12,
        Voltage24
    }

    public enum Excitation_Types
    {
        EXCITATION_0_VOLTS,
        EXCITATION_5_VOLTS,
        EXCITATION_10_VOLTS,
        EXCITATION_12_VOLTS,
        EXCITATION_24_VOLTS
    }
}
