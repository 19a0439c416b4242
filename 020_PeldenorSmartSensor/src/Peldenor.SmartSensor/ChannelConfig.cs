/*
 * Defines the types selectable on each of two channels and holds one chosen type per channel; only
 * channel 1 offers Probe and Process_Input, only channel 2 Legacy_Probe.
 */
namespace Peldenor.Configuration.SmartSensor
{

    public enum Channel1SupportedTypes
    {
        Probe,
        Digital_Input,
        Process_Input,
        Digital_Output
    }

    public enum Channel2SupportedTypes
    {
        Legacy_Probe,
        Digital_Input,
        Digital_Output
    }

    public class ChannelConfig
    {
        public Channel1SupportedTypes Channel1Type { get; set; }
        public Channel2SupportedTypes Channel2Type { get; set; }
    }


}
