/*
 * Annunciator 1 state and mode addresses at 1504 and 1505.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumAnnunciator_Annunciator_1
    {
        DB_ANNUNCIATOR_STATE=1504,
        DB_ANNUNCIATOR_1_MODE=1505,
    }
  
}
