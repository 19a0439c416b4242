/*
 * Contracts for the channel layer: ICommParams for parameter objects; ICommunication for a
 * transport that is configured, opened, used to send and receive, and closed; and IFrameAssembler
 * for cutting received bytes into frames. DataReceived is the handler signature of
 * OnDataReceivedEvent.
 */
using System.Collections.Generic;
using System.Net;

namespace Peldenor.Sensor.CommLib
{
    public interface ICommParams
    {
        string ToString();
        ICommParams FromString(string commStr);
    }

    public interface ICommunication
    {
        void Open();
        void SetCommParams(ICommParams commParams);
        bool Close();
        bool Send(byte[] data);
        bool Send(byte[] data,object target);
        byte[] Receive();
        string GetChannelID();
    }

    public interface IFrameAssembler
    {
        List<byte[]> AssembleFrames(byte[] data, int dataLen);
        void Init(int size);
        int LastCommandIndex
        {
            get; set;
        }
    }

    public delegate void DataReceived(object sender, byte[] data);
    public delegate byte[] AssembleFrameDelegate(byte[] data);
    public struct ReceivedData
    {
        public IPEndPoint Sender;
        public string Data;
    }
}
