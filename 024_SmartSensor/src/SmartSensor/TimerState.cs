/*
 * Wraps one integer in a class so every holder shares the same mutable value.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public class TimerState
    {
        /// <summary>
        /// Starts at zero; nothing here limits its range.
        /// </summary>
        public int Counter;
    }
}
