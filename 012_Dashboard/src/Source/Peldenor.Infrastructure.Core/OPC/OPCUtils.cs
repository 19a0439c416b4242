using System.Collections.Concurrent;
using Peldenor.Sensor;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// Names of a device in the OPC address spaces. OPC DA item ids are
    /// "&lt;device node id with '.' as '_'&gt;.&lt;source&gt;[.&lt;channel&gt;]".
    /// </summary>
    public static class OPCUtils
    {
        // item id prefix -> device node id, for the devices named so far
        private static readonly ConcurrentDictionary<string, string> _itemPrefixes = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The device's id in the device service, which names its OPC UA node.
        /// </summary>
        public static string GetDeviceNodeID(IDevice device)
        {
            string id = device.ID;
            _itemPrefixes[id.Replace('.', '_')] = id;
            return id;
        }

        /// <summary>
        /// The id of the device an OPC DA item belongs to, with the item's source (deviceName) and channel (paramType).
        /// </summary>
        public static string GetDeviceIDFromItemID(string itemId, out string deviceName, out string paramType)
        {
            string[] parts = itemId.Split('.');
            deviceName = parts.Length > 1 ? parts[1] : string.Empty;
            paramType = parts.Length > 2 ? parts[2] : string.Empty;
            string id;
            return _itemPrefixes.TryGetValue(parts[0], out id) ? id : parts[0];
        }
    }
}
