/*
 * A configurable view model titled "Output Configuration" that hands its DeviceViewModel to the
 * base class and exposes a settable string list named liuts.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Peldenor.Configuration.SmartSensor
{
    [DisplayName("Output Configuration")]
    public class OutputConfigureViewModel : ConfigurableViewModel
    {
        public List<String> liuts { get; set; }

        public OutputConfigureViewModel(DeviceViewModel vm)
            : base(vm)
        {
        }
    }

}
