/*
 * Exposes a Daq2401 device through the CommunicationProxy interface; the device is created from
 * the cloned parameters' DeviceAddress and connected during construction, and IsConnected reports
 * the device's own state.
 */
using Peldenor.Sensor.CommLib;
using Peldenor.Daq.Daq2401;
using Peldenor.Daq;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class OmDaq2401Proxy : CommunicationProxy
    {
        private CommParams _comParams = null;


        public Daq2401 Daq2401 { set; get; }

        public OmDaq2401Proxy(CommParams comParams) : base()
        {
            _comParams = ObjectUtil.Clone<CommParams>(comParams);
            Daq2401 = new Daq2401(_comParams.DeviceAddress);
            Daq2401.Connect();
        }

        public override bool IsConnected
        {
            get
            {
                // Daq2401 has a public setter and can be null after construction; that case
                // reports not connected.
                if (Daq2401 != null)
                    return Daq2401.IsConnected;
                return false;
            }

        }
    }
}
