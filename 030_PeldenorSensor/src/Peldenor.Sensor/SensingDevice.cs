/*
 * Declares a data-contract Device subtype whose constructors pass settings, proxy and descriptor
 * straight to Device and whose SetRuntimeParams override only forwards to the base.
 */
using Peldenor.Sensor.CommLib;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    [DataContract]
    public class SensingDevice : Device
    {
        public SensingDevice()
        {

        }
        public SensingDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
        }
        public override bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            return base.SetRuntimeParams(param);
        }
    }
}
