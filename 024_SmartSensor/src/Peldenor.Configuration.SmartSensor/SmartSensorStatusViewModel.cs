// The status panel of a Smart Sensor: name, model, and lock state of the device.
using Peldenor.UISupport;
using System.ComponentModel;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// DisplayName gives the panel's title in the property view.
    /// </summary>
    [DisplayName("Status")]
    public class SmartSensorStatusViewModel : StatusViewModel
    {
        public SmartSensorStatusViewModel(DeviceViewModel dvm) : base(dvm)
        {
        }

        /// <summary>
        /// Every property below is read-only and mirrors the device view model, falling back to
        /// null, 0 or false while DeviceVM is null.
        /// </summary>
        [ReadOnly(true)]
        public string Device
        {
            get { return DeviceVM?.ModelName; }
        }

        [ReadOnly(true)]
        public string Model
        {
            get { return DeviceVM?.Model; }
        }

        [ReadOnly(true)]
        public int Inputs
        {
            get { return DeviceVM?.NumSensors ?? 0; }
        }

        [ReadOnly(true)]
        public int Outputs
        {
            get { return DeviceVM?.NumOutputs ?? 0; }
        }

        [ReadOnly(true)]
        public bool Locked
        {
            get { return DeviceVM?.IsDeviceLocked ?? false; }
        }
    }
}
