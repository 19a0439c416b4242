using Peldenor.Daq.Daq2401;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.OMDaq2401
{
    public class OmDaq2401Proxy : CommunicationProxy
    {
        public Daq2401 Daq2401 { get; set; }

        public OmDaq2401Proxy(CommParams comParams)
        {
            _comParams = ObjectUtil.Clone(comParams);

            Daq2401 = new Daq2401(_comParams.DeviceAddress);
            Daq2401.Connect();

        }

        private CommParams _comParams; 
        

        public override bool IsConnected
        {
            get {
                if (Daq2401 != null)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
