/*
 * Configures an iServer device by model name. The encoder is given the model so it can find that
 * model's command list in the static Transtable, which is loaded from a JSON file keyed by model
 * when the class is first used. GetAvailablePullTable returns that same list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;


namespace Peldenor.Sensor
{ 
    /// <summary>
    /// A translation entry serialised with Address, Cmd and ValueIndex as XML attributes.
    /// </summary>
    [DataContract]
    public class iServerRegisterTransEntry : RegisterOPTranslationEntry
    {
        [XmlAttribute("Address")]
        public iServerRegisters Address { get; set; }

        [XmlAttribute("Cmd")]
        public string Cmd { get; set; }

        [XmlAttribute("ValueIndex")]
        public int ValueIndex { get; set; }
    }
 
    public class iServerDevice : SensingDevice
    {
        public iServerDevice() 
            : base()
        {
            Meta = new DeviceDescripter();
            Meta.DescriptiveAttr.Add("Family", "iServer");
            Meta.DescriptiveAttr.Add("Model", "iBTHX");
            Meta.DescriptiveAttr.Add("Firmware", "N/A");
            Meta.DescriptiveAttr.Add("Hardware", "N/A");
        }

        public iServerDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)  
            : base(settings, proxy, meta)
        {
            // Requires the base constructor to have set a proxy with an encoder; the model reaches
            // the encoder before any command is encoded.
            this.Proxy.Encoder.SetModel(settings.Model);
            Meta.UpdateDescAttr("Family", "iServer");
            Meta.UpdateDescAttr("Model", settings.Model);
            Meta.UpdateDescAttr("Firmware", "N/A");
            Meta.UpdateDescAttr("Hardware", "N/A");
        }

        public override void SetCommandEncoder()
        {
            _commProxy.SetEncoder(new iServerCommandEncoder());
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        public override void ReadDeviceMeta()
        {
            _deviceStates.Firmware = "N/A";

            base.ReadDeviceMeta(); 
        }

        /// <summary>
        /// The path is relative, so it is resolved against the process's current directory.
        /// </summary>
        public static Dictionary<string, List<RegisterDescripter>> Transtable = JsonUtil.LoadFromJsonFile<Dictionary<string, List<RegisterDescripter>>>("devicedescripters/iserver.json");

        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            // Throws KeyNotFoundException for a model absent from the JSON file, and returns the
            // shared list itself rather than a copy.
            return iServerDevice.Transtable[Settings.Model];
        } 
    }
}
