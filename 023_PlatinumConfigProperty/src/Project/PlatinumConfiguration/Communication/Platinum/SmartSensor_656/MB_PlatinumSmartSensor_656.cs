/*
 * SmartSensor offsets; READING_0 has no value and becomes 2, then the readings step by two to 8.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum MB_SMARTSESNOR_Registers
    {
        PRESENT = 0, SELECT = 1, READING_0, READING_1 = 4, READING_2 = 6, READING_3 = 8
    }
}
