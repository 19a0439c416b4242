/*
 * String keys for device features: refresh interval, HTTPS support, and supported or enabled
 * channels. Each value matches its name.
 */
namespace Peldenor.Sensor
{
    public static class QualifiedFeatureNames
    {
        public const string MaxRefreshInterval = "MaxRefreshInterval";
        public const string SupportHTTPS = "SupportHTTPS";
        public const string SupportedChannels = "SupportedChannels";
        public const string EnabledChannels = "EnabledChannels";
    }
}
