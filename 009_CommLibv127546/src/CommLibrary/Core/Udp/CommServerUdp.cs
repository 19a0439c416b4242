/*
 * UDP server channel bound to CommParams.EndPointAddress on all interfaces. Open starts one
 * asynchronous receive. Each completion raises the datagram through OnDataReceivedEvent, with the
 * UdpState as sender whose ep holds the remote endpoint, and then starts the next receive, so only
 * one receive is pending at a time. Replies can go out through Send with an explicit IPEndPoint.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;


namespace Peldenor.Sensor.CommLib
{

    /// <summary>
    /// Carries the client and the endpoint that EndReceive overwrites with each datagram's sender.
    /// The same instance is reused for every receive.
    /// </summary>
    public class UdpState
    {
        public IPEndPoint ep;
        public UdpClient uc;
    }

    public class CommServerUdp : CommunicationChannel
    {
        private UdpClient _udpServer;

        public override void Open()
        {
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, this.CommParams.EndPointAddress);
            _udpServer = new UdpClient(this.CommParams.EndPointAddress);
            // DontFragment sets the IP don't-fragment flag on outgoing datagrams.
            _udpServer.DontFragment = true;
            UdpState state = new UdpState() { ep = ep, uc = _udpServer };
            _udpServer.BeginReceive(DataReceived, state);
        }

        private void DataReceived(IAsyncResult result)
        {
            UdpState state = (UdpState)result.AsyncState;
            // Receive errors are swallowed, so the method still goes on to start the next receive.
            try
            {
                // Get the bytes received from the remote host
                byte[] bytesReceived = _udpServer.EndReceive(result, ref state.ep);
                TriggerDataReceivedEvent(state, bytesReceived);
            }
            catch (Exception)
            {
            }
            

            // Start another receive to listen for more network traffic
            try
            {
                // Client is checked before the next receive starts. If the client is disposed in
                // between, BeginReceive throws ObjectDisposedException, which is caught below.
                if (_udpServer.Client != null)
                    _udpServer.BeginReceive(DataReceived, state);
            }
            catch (ObjectDisposedException)
            {
                // closed while the last datagram was handled
            }

        }


        public override void SetCommParams(ICommParams commParams)
        {
            this.CommParams = (commParams as CommParams);
        }

        public override bool Close()
        {
            // Closes the underlying socket, then the UdpClient.
            if (_udpServer != null)
            {
                _udpServer.Client.Close();
                _udpServer.Close();
            }
            return true;
        }

        /// <summary>
        /// Defers to the base, which returns null; data arrives only through OnDataReceivedEvent.
        /// </summary>
        public override byte[] Receive()
        {
            return base.Receive();
        }
        public override bool Send(byte[] data)
        {
            _udpServer.Send(data, data.Length);
            return true;
        }

        /// <summary>
        /// Sends one datagram to remoteEP, for example the ep of a received UdpState.
        /// </summary>
        public bool Send(byte[] data, IPEndPoint remoteEP)
        {
            _udpServer.Send(data, data.Length, remoteEP);
            return true;
        }
        public override int Transact(byte[] snddata, int sndSize, ref byte[] rspData, int rspSize)
        {
            return base.Transact(snddata, sndSize, ref rspData, rspSize);
        }
    }
}
