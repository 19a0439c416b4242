namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// One channel (device, source, channel) in a report.
    /// </summary>
    public class ReportDevice
    {
        public string DeviceID { get; set; }
        public string Source { get; set; }
        public string Channel { get; set; }
        public string DeviceAlias { get; set; }
        public string MeasurementType { get; set; }
        public string LastReadingDateTime { get; set; }
        public int TotalDataPoints { get; set; }

        public static ReportDevice Clone(ReportDevice device)
        {
            return (ReportDevice)device.MemberwiseClone();
        }

        /// <summary>
        /// Device_Source_Channel: the name of the channel's measurements collection without "_Measurements".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(DeviceID))
                return string.Empty;
            return string.Format("{0}_{1}_{2}", DeviceID, Source, Channel);
        }
    }
}
