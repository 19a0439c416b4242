using Peldenor.Daq.Daq2401;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.OMDaq2401
{
    public class OmDaq2401Proxy : CommunicationProxy
    {
        public Daq2401Base Daq2401 { get; set; }

        public OmDaq2401Proxy(CommParams comParams)
        {
            _comParams = ObjectUtil.Clone(comParams);

            Peldenor.Daq.Device unit = null;
#if FTDI // the real unit search needs the FTDI command layer
            Peldenor.Daq.Device.CreateDevice(_comParams.DeviceAddress, out unit);
#endif
            Daq2401 = unit as Daq2401Base ?? new Daq2401Demo(_comParams.DeviceAddress);
            Daq2401.Connect();

        }

        private CommParams _comParams; 
        

        public override bool IsConnected
        {
            get {
                if (Daq2401 != null)
                {
                    return Daq2401.IsConnected;
                }
                return false;
            }
        }
    }
}
