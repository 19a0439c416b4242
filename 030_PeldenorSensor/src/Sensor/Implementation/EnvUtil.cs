/*
 * Reports facts about the running process and machine: the executable's folder, which JsonUtil and
 * XmlUtil use to resolve file names, the runtime version, and an identifier built from a network
 * adapter's hardware address.
 */
using Peldenor.Sensor;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Peldenor.Sensor.Utils
{
    public class EnvUtil
    {
        public static string GetCurrentExePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        public static string GetFrameworkVersion()
        {
            return Environment.Version.ToString();
        }
        public static string GetUniqueID()
        {
            // A fixed prefix plus the MAC text, so the ID changes if a different adapter is
            // chosen.
            return "ZALVATIA" + GetMACAddress();
        }

        public static string GetMACAddress()
        {
            string MAC = "localhost";
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes the first adapter in enumeration order that is up, Ethernet or Wi-Fi, and
                // whose description lacks "Virtual" (case-sensitive); with none it falls back to
                // "localhost".
                if (!ni.Description.Contains("Virtual") && ni.OperationalStatus == OperationalStatus.Up)
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        PhysicalAddress mac_addr = ni.GetPhysicalAddress();
                        return string.Join("",
                                           from z in mac_addr.GetAddressBytes()
                                           select z.ToString("X2"));

                    }
                }
            }
            return MAC;
        }

    }
}
