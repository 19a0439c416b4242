using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Control Loop sub-view
    /// </summary>
    public class ControlConfigureViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// PID1
        /// </summary>
        public PIDControlViewModel PIDControlOne { get; set; }

        /// <summary>
        /// PID2
        /// </summary>
        public PIDControlViewModel PIDControlTwo { get; set; }
        /// <summary>
        /// Control ctor
        /// </summary>
        public ControlConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            // Two separate PID blocks use base registers 672 and 2048. PIDTuning treats base 672
            // as "PID 1" and autotune select 0, so keep that value here.
            PIDControlOne = new PIDControlViewModel(dvm, 672, precision, "Control 1");
            PIDControlTwo = new PIDControlViewModel(dvm, 2048, precision, "Control 2");
        }

    }
}
