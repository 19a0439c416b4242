// Stand-in for M2Mqtt's uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs: a PUBLISH received from the broker.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message, byte qosLevel, bool retain)
        {
            Topic = topic;
            Message = message;
            QosLevel = qosLevel;
            Retain = retain;
        }

        public string Topic { get; private set; }

        public byte[] Message { get; private set; }

        public byte QosLevel { get; private set; }

        public bool Retain { get; private set; }
    }
}
