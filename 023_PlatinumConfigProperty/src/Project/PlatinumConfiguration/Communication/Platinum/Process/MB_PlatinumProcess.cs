/*
 * Process and auxiliary scaling offsets stepping by two; Process_4_20 768 + LIVE_IN2 16 is 784,
 * inside its 32-wide block, and auxiliary offsets up to 6 fit 8-wide blocks.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_Process_Registers
    {
        MANUAL_LIVE = 0, MANUAL_RD1 = 2, MANUAL_IN1 = 4, MANUAL_RD2 = 6, MANUAL_IN2 = 8,
        LIVE_RD1 = 10, LIVE_IN1 = 12, LIVE_RD2 = 14, LIVE_IN2 = 16
    };

    public enum MB_Auxiliary_Registers
    {
        READING_1 = 0, INPUT_1 = 2, READING_2 = 4, INPUT_2 = 6
    };
}
