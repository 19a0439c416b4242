/*
 * Control command addresses, consecutive from 576 (RUN_MODE) to 580.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumControlFunctions
    {
        RUN_MODE = 576,
        FACTORY_RESET = 577,
        LATCH_RESET = 578,
        PID_AUTOTUNE_START = 579,
        PID_AUTOTUNE_DONE = 580
    }
}
