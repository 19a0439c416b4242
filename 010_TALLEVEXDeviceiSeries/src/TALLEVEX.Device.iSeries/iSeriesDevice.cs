using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.iSeries
{
    /// <summary>
    /// Device driver for the iSeries family; commands are encoded and decoded by
    /// iSeriesDeviceProtocolEncoder for the configured Settings.Model.
    /// </summary>
    public class iSeriesDevice : SensingDevice
    {
        public iSeriesDevice() : base()
        {
        }

        /// <summary>
        /// Constructor: Sets up basic device settings. The default values will be overwritten when when the device is connected and get the updated meta data
        /// from the device.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="proxy"></param>
        /// <param name="meta"></param>
        public iSeriesDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            // Only seeds a default when no registers are configured, so a saved request list is
            // never overwritten.
            if (Settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter()
                {
                    Register = (int)iSeriesRegisters.READ_INPUT,
                    Unit = "",
                    Name = "ProcessValue",
                    Type = "System.Single",
                    AllowUnitChange = true,
                    ValueType = "float",
                    Enabled = true
                });
            }

            // Applies to every command sent through this channel, including the firmware read in
            // ReadDeviceMeta.
            Proxy.CommChannel.CommandTimeout = 2000;
        }

 

        public override void ReadDeviceMeta()
        {
            string fw = "";
            Read((int)iSeriesRegisters.FW_VERSION, out fw);
            // An empty or failed firmware read leaves any existing "Firmware" attribute as it is.
            if (!string.IsNullOrEmpty(fw))
            {
                Meta.UpdateDescAttr("Firmware", fw);
            }

            base.ReadDeviceMeta();

        }


        /// <summary>
        /// The specific device must provide its available register descriptors.
        /// </summary>
        /// <returns></returns>
        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            return iSeriesDeviceMetaProvider.Instance.GetRegisterDescripters(Settings.Model);
        }

        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
                return;
            // SetModel is called on the encoder just installed, so this order is required.
            _commProxy.SetEncoder(new iSeriesDeviceProtocolEncoder());
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetAssembler(new FrameAssembler() { Model = Settings.Model });

        }

    }
}
