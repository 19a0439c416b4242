/*
 * Plugs a generic text-protocol device into the sensor framework: it clears the coordinator flag,
 * sets the manufacturer to Generic, and gives the communication proxy an ASCII command encoder and
 * a frame assembler, both tied to Settings.Model. Its register table comes from the generic
 * metadata provider.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.GenericDevice
{
    public class ASCIIDevice : Device
    {
        public ASCIIDevice() : base() { }

        public ASCIIDevice(DeviceSettings settings,
                           CommunicationProxy proxy = null,
                           DeviceDescripter meta = null) : base(settings, proxy, meta)
        {

        }

        public override void InitMeta()
        {
            base.InitMeta();

            // The coordinator flag is cleared both in the descriptor and in the runtime parameters
            // so the two copies agree.
            Meta.IsCoordinator = false;
            Settings.RuntimeParams.IsCoordinator = false;
            Meta.UpdateDescAttr("Manufacturer", "Generic");
        }

        public override void SetCommandEncoder()
        {
            // With no proxy there is nothing to configure, so the call does nothing.
            if(_commProxy == null)
            {
                return;
            }

            _commProxy.SetEncoder(new ASCIICommandEncoder());
            // Must follow SetEncoder, since it configures the encoder just installed.
            _commProxy.Encoder.SetModel(Settings.Model);
        }
        
        public override void SetFrameAssembler()
        {
            if(_commProxy == null)
            {
                return;
            }
            _commProxy.SetAssembler(new Peldenor.Sensor.CommLib.FrameAssembler { Model = Settings.Model });
        }

        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            return GenericDeviceMetaProvider.Instance.GetRegisterDescripters(Settings.Model);
        }
    }
}
