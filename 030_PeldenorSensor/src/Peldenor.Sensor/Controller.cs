/*
 * Declares a data-contract Device subtype with no behaviour of its own: both constructors simply
 * hand their arguments, or none, to Device.
 */
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    [DataContract]
    public class Controller : Device
    {
        public Controller()
        {

        }

        public Controller(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
        }
    }
}
