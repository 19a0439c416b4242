/*
 * Two-choice on/off options; REVERSE 0 and DIRECT 1 match OutputActions.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum OnOffOutputActions
    {
        REVERSE,
        DIRECT
    }

    public enum OnOffOption
    {
        Setpoint_1,
        Setpoint_2
    }
}
