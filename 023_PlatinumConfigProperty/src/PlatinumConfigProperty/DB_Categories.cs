/*
 * Category groupings numbered 0 to 4, starting with CONFIGURATION at zero.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum DB_Categories
    {       
        CONFIGURATION,
        TUNING,
        SIMULATOR,
        PROFILE,
        SEGMENT
    }
}
