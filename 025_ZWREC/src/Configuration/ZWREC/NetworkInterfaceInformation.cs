using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Peldenor.Configuration.ZWREC
{
    /// <summary>
    /// A network adapter of this computer with its first IPv4 address, that address's mask and the adapter's IPv4 gateway
    /// (the networks offered in the ZW-REC settings to put the receiver on).
    /// </summary>
    public class NetworkInterfaceInformation
    {
        public NetworkInterface NetworkInterface { get; set; }

        public string IPv4Address
        {
            get { return UnicastIPv4()?.Address.ToString() ?? string.Empty; }
        }

        public string SubnetMask
        {
            get { return UnicastIPv4()?.IPv4Mask?.ToString() ?? string.Empty; }
        }

        public string Gateway
        {
            get
            {
                return NetworkInterface?.GetIPProperties().GatewayAddresses
                    .Select(ss => ss.Address)
                    .FirstOrDefault(qq => qq.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
            }
        }

        private UnicastIPAddressInformation UnicastIPv4()
        {
            return NetworkInterface?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(qq => qq.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", NetworkInterface?.Name, IPv4Address);
        }
    }
}
