/*
 * Pairs a channel mode with an input range as a mutable value type, which Channel stores and
 * copies whole.
 */
namespace Peldenor.Daq
{
    public struct ChannelConfiguration
    {
        private ChannelMode _channelMode;
        private InputRange _inputRange;

        public ChannelMode ChannelMode
        {
            get { return _channelMode; }
            set { _channelMode = value; }
        }

        public InputRange InputRange
        {
            get { return _inputRange; }
            set { _inputRange = value; }
        }
    }
}
