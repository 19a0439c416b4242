/*
 * Holds the two alarm view models of the Platinum alarms tab. Each is built on its own register
 * block and shares the device and display precision passed in.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Tab "Alarms": alarm 1 (block 1280) and alarm 2 (block 1312).
    /// </summary>
    public class AlarmConfigureViewModel : ConfigurableViewModel
    {
        public AlarmViewModel AlarmOne { get; set; }

        public AlarmViewModel AlarmTwo { get; set; }

        public AlarmConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            AlarmOne = new AlarmViewModel(dvm, (int)PlatinumRegisters.ALARM_1_BASE, precision, "Alarm 1");
            AlarmTwo = new AlarmViewModel(dvm, (int)PlatinumRegisters.ALARM_2_BASE, precision, "Alarm 2");
        }
    }
}
