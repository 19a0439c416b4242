/*
 * A configurable view model titled "Parameters Configuration" that passes its DeviceViewModel to
 * the base class and exposes one settable Boolean, Congiure.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.ComponentModel;

namespace Peldenor.Configuration.SmartSensor
{
    [DisplayName("Parameters Configuration")]
    public class ParametersConfigureViewModel : ConfigurableViewModel
    {
        public Boolean Congiure { get; set; }



      
        public ParametersConfigureViewModel(DeviceViewModel vm)
            : base(vm)
        {
        }
           
    }
}
