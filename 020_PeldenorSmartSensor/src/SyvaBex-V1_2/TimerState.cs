/*
 * Holds one mutable integer counter as a public field.
 */
using Peldenor.SmartSensor;

namespace Peldenor.SmartSensor
{
    public class TimerState
    {
        /// <summary>
        /// Starts at zero; callers read and change it directly.
        /// </summary>
        public int Counter;
    }
}
