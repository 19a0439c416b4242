namespace Peldenor.UISupport
{
    /// <summary>
    /// Mesh network object
    /// </summary>
    public class ConnectedDevices : ObjectBase
    {
        /// <summary>
        /// Indicating the connected device
        /// </summary>
        public bool Host { get; set; }

        /// <summary>
        /// Device IP address
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Mesh network ID
        /// </summary>
        public int PanId { get; set; }

        /// <summary>
        /// Connected device's device ID
        /// </summary>
        public int DeviceId { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// Copies the address and identity fields but always sets Host to false. A copy of the host
        /// entry is therefore never marked as the connected device.
        /// </summary>
        public static ConnectedDevices Clone(ConnectedDevices connectedDevices)
        {
            return new ConnectedDevices
            {
                Host = false,
                IPAddress = connectedDevices.IPAddress,
                PanId = connectedDevices.PanId,
                DeviceId = connectedDevices.DeviceId,
                DeviceName = connectedDevices.DeviceName,
                UniqueId = connectedDevices.UniqueId
            };
        }
    }
}
