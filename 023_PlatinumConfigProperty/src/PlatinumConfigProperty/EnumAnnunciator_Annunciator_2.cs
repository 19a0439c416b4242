/*
 * Same layout as annunciator 1, shifted by four to 1508 and 1509.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumAnnunciator_Annunciator_2
    {
        DB_ANNUNCIATOR_STATE = 1508,
        DB_ANNUNCIATOR_2_MODE = 1509,
    }
}
