// Stand-in for M2Mqtt's uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs: a PUBLISH received from the broker.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }

        public byte[] Message { get; private set; }
    }
}
