/*
 * Holds a channel number together with a ChannelConfiguration value, and exposes that
 * configuration's mode and input range as the channel's own properties.
 */
namespace Peldenor.Daq
{
    public class Channel
    {
        private int _number;
        /// <summary>
        /// ChannelConfiguration is a struct held by value, so the Mode and InputRange setters
        /// change this field in place, while GetConfiguration hands out a copy whose changes reach
        /// the channel only through SetConfiguration.
        /// </summary>
        private ChannelConfiguration _configuration;

        public Channel(int channelNumber)
        {
            _number = channelNumber;
            // A default struct, so mode and range start at their enums' zero values.
            _configuration = new ChannelConfiguration();
        }

        public Channel(int channelNumber, ChannelConfiguration configuration)
        {
            _number = channelNumber;
            _configuration = configuration;
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public ChannelMode Mode
        {
            get { return _configuration.ChannelMode; }
            set { _configuration.ChannelMode = value; }
        }

        public InputRange InputRange
        {
            get { return _configuration.InputRange; }
            set { _configuration.InputRange = value; }
        }

        public ChannelConfiguration GetConfiguration()
        {
            return _configuration;
        }

        public void SetConfiguration(ChannelConfiguration configuration)
        {
            _configuration = configuration;
        }
    }
}
