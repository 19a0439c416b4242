/*
 * Names annunciator register offsets, plus AN_ON_OFF, an absolute address equal to
 * ANNUNCIATOR_BASE (1504); ANNUNCIATOR_SET_SIZE 4 is ANNUNCIATOR_2 (1508) minus ANNUNCIATOR_1.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Annunciator_Registers
    {
        ANNUNCIATOR_STATE = 0, ANNUNCIATOR_MODE = 1, ANNUNCIATOR_SET_SIZE = 4,
        AN_ON_OFF = 1504
    };
}
