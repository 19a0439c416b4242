/*
 * TCP server channel that listens on the loopback address, with CommParams.EndPointAddress as the
 * port. A background thread accepts clients and hands each one to a thread-pool work item. That
 * work item reads chunks of up to 2048 bytes and raises each one, unframed, through
 * OnDataReceivedEvent with the TcpClient as sender. Close sets _isClosing and stops the listener;
 * the read loops check the flag between reads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.Sensor.CommLib
{
    public class CommServerTcp : CommunicationChannel
    {
        private TcpListener _tcpListener;
        private bool _isClosing;
        
        public override void Open()
        {
            _tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), this.CommParams.EndPointAddress);
            _tcpListener.Start();

            new Thread(() =>
            {
                // Stopping the listener makes AcceptTcpClient throw. The filter below absorbs that
                // exception only after Close has set _isClosing.
                try
                {
                    while (!_isClosing)
                    {
                        TcpClient client = _tcpListener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(ClientRead, client);
                    }
                }
                catch (Exception) when (_isClosing)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void ClientRead(object obj)
        {
            TcpClient client = obj as TcpClient;
            
            NetworkStream stream = client.GetStream();

            int bufferSize = 2048;

            byte[] tempBuffer = new byte[bufferSize];

            while (!_isClosing)
            {
                try
                {
                    if (stream.CanRead)
                    {
                        int readSize = stream.Read(tempBuffer, 0, bufferSize);

                        // A 0-byte read means the client closed. That, or any read exception, ends
                        // this client's loop and closes its stream.
                        if (readSize > 0)
                        {
                            byte[] retVal = new byte[readSize];
                            Array.Copy(tempBuffer, retVal, readSize);
                            TriggerDataReceivedEvent(client, retVal);
                        }
                        else
                            break;
                    }

                }
                catch
                {
                    break;
                }
            }
            stream.Close();
        }

        public override void SetCommParams(ICommParams commParams)
        {
            // Any ICommParams that is not a CommParams leaves CommParams null, and Open then
            // fails.
            this.CommParams = (commParams as CommParams);
        }

        public override bool Close()
        {
            _isClosing = true;
            _tcpListener?.Stop();
            return true;
        }

        /// <summary>
        /// Writes only when target is a NetworkStream that can write; any other target returns
        /// false without sending.
        /// </summary>
        public override bool Send(byte[] data, object target)
        {
            NetworkStream stream = target as NetworkStream;
            if (stream == null)
                return false;

            if (!stream.CanWrite)
                return false;

            stream.Write(data, 0, data.Length);

            return true;
        }

        /// <summary>
        /// Defers to the base, which returns 0.
        /// </summary>
        public override int Transact(byte[] snddata, int sndSize, ref byte[] rspData, int rspSize)
        {

            return base.Transact(snddata, sndSize, ref rspData, rspSize);
        }
    }
}
