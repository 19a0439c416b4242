namespace Peldenor.UISupport
{
    /// <summary>
    /// Holds a port name and its AutoScan flag; it has no logic of its own.
    /// </summary>
    public class COMPort
    {
        /// <summary>
        /// Port name
        /// </summary>
        public string Port { get; set; }

        public bool AutoScan { get; set; }
    }
}
