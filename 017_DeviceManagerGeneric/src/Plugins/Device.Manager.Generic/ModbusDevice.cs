/*
 * Plugs a generic Modbus device into the sensor framework, clearing the coordinator flag, setting
 * the manufacturer to Generic and reading its register table from the generic metadata provider.
 * The proxy's encoder and frame assembler are chosen by channel type: a CommClientTcp channel gets
 * the Modbus TCP classes, and any other channel gets Modbus RTU.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.GenericDevice
{
    public class ModbusDevice : Device
    {
        public ModbusDevice() : base() { }

        public ModbusDevice(DeviceSettings settings,
                            CommunicationProxy proxy = null,
                            DeviceDescripter meta = null) : base(settings, proxy, meta)
        {

        }

        public override void InitMeta()
        {
            base.InitMeta();

            // The coordinator flag is cleared in both the descriptor and the runtime parameters so
            // they agree.
            Meta.IsCoordinator = false;
            Settings.RuntimeParams.IsCoordinator = false;
            Meta.UpdateDescAttr("Manufacturer", "Generic");
        }

        public override void SetCommandEncoder()
        {
            if(_commProxy == null)
            {
                return;
            }
            // SetFrameAssembler uses the same test; changing one without the other would pair a
            // TCP encoder with an RTU assembler.
            if (_commProxy.CommChannel is CommClientTcp)
            {
                _commProxy.SetEncoder(new Peldenor.Sensor.ModbusTCPIPEncoder());
            }
            else
            {
                _commProxy.SetEncoder(new Peldenor.Sensor.ModbusRTUEncoder());
            }
            // Must follow SetEncoder, since it configures whichever encoder was just installed.
            _commProxy.Encoder.SetModel(Settings.Model);
        }
        
        public override void SetFrameAssembler()
        {
            if(_commProxy == null)
            {
                return;
            }
            if (_commProxy.CommChannel is CommClientTcp)
            {
                _commProxy.SetAssembler(new ModbusTCPFrameAssembler { Model = Settings.Model });
            }
            else
            {
                _commProxy.SetAssembler(new ModbusRTUFrameAssembler { Model = Settings.Model });
            }
            
        }

        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            return GenericDeviceMetaProvider.Instance.GetRegisterDescripters(Settings.Model);
        }
    }
}
