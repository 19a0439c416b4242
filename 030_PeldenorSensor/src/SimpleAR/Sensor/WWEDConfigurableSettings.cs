/*
 * Holds connection settings as plain properties: SSID, security type and key, DHCP or a static
 * address, netmask, gateway, server, protocol, ports and WPS.
 */
namespace Peldenor.Sensor
{
    public class WWEDConfigurableSettings
    {
        public string SSID { get; set; }
        public int SecurityType { get; set; }
        public string SecurityKey { get; set; }
        public bool DHCP { get; set; }
        public string IPAddress { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public string Server { get; set; }
        public string Protocol { get; set; }
        public string Port { get; set; }
        public string FirmwarePort { get; set; }
        public bool WPS { get; set; }

        /// <summary>
        /// The internal setters let only code in this assembly assign these two units; callers
        /// elsewhere can only read them.
        /// </summary>
        public string TempUnit { get; internal set; }
        public string PresUnit { get; internal set; }
    }
}
