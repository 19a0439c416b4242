/*
 * Sets up an iTH sensing device that uses the same ASCII protocol as the iSeries device, with the
 * same encoder, frame assembler and per-model register lookup. When constructed with an empty pull
 * list it seeds humidity, temperature and dewpoint reads. InitMeta runs the base initialisation
 * before it records model and family. Reading device meta first asks for the firmware version,
 * then defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using Peldenor.iSeries;

namespace Peldenor.iSeries
{
    public class iTHDevice : SensingDevice
    {
        public iTHDevice() : base()
        {
        }

        /// <summary>
        /// Constructor: Sets up basic device settings. The default values will be overwritten when when the device is connected and get the updated meta data
        /// from the device.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="proxy"></param>
        /// <param name="meta"></param>
        public iTHDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            // Defaults are added only when the settings bring no requests, so a pull list that is
            // already present is kept as it is.
            if (Settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                // Register numbers 0, 5 and 6 are READ_INPUT, READ_PEAK_VALUE and
                // READ_VALLEY_VALUE in iSeriesRegisters, all decoded as floats, so a reply that
                // does not parse comes back as NaN.
                Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter()
                {
                    Register = 0,
                    Unit = "RelativeHumidity",
                    Name = "Humidity",
                    Type = "System.Single",
                    AllowUnitChange = true,
                    ValueType = "float",
                    Enabled = true
                });
                Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter()
                {
                    Register = 5,
                    Unit = "Fahrenheit",
                    Name = "Temperature",
                    Type = "System.Single",
                    AllowUnitChange = true,
                    ValueType = "float",
                    Enabled = true
                });
                Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter()
                {
                    Register = 6,
                    Unit = "Fahrenheit",
                    Name = "Dewpoint",
                    Type = "System.Single",
                    AllowUnitChange = true,
                    ValueType = "float",
                    Enabled = true
                });
            }
        }

        public override void InitMeta()
        {

            base.InitMeta();
            // After the base initialisation, a null request list is replaced with an empty one so
            // that later Count and Add calls have a list to work on.
            if (Settings.DevicePullDefs.RegisterRequestList == null)
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();

            Meta.UpdateDescAttr("Model", Settings.Model);
            Meta.UpdateDescAttr("Family", Settings.Family);
                
        }

        public override void ReadDeviceMeta()
        {

            string fw = "";
            Read((int)iSeriesRegisters.FW_VERSION, out fw);
            // An empty firmware reply leaves any existing Firmware attribute untouched.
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
            // The model must have descriptors in the iSeries provider, or the encoder finds no
            // command for its registers and sends empty requests.
            return iSeriesDeviceMetaProvider.Instance.GetRegisterDescripters(Settings.Model);
        }

        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
                return;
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
