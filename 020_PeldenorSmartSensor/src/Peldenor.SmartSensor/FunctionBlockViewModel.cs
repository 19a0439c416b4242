/*
 * A configurable view model titled "Function Block Configuration" that only passes its
 * DeviceViewModel to the base class.
 */
using Peldenor.UISupport;
using System.ComponentModel;

namespace Peldenor.Configuration.SmartSensor
{
    [DisplayName("Function Block Configuration")]
    public class FunctionBlockViewModel : ConfigurableViewModel
    {
        public FunctionBlockViewModel(DeviceViewModel vm)
            : base(vm)
        {
        }
    }
}
