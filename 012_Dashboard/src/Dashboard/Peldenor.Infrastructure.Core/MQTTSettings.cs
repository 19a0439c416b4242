using System;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// The MQTT broker the gateway publishes to and takes runtime messages from (devices/&lt;ClientID&gt;/#).
    /// </summary>
    public class MQTTSettings
    {
        public string Broker { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 1883;

        public string ClientID { get; set; } = Environment.MachineName;

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
