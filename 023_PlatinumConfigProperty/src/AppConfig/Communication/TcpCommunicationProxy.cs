using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using System;
using System.Linq;
using System.Text;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// tcpcommunicationproxy
    /// </summary>
    public class TCPCommunicationProxy : CommunicationProxy
    {
        /// <summary>
        /// configuration viewmodel name for retrieving specified viewmodel
        /// </summary>
        public string ConfigurationViewModelName { get; set; }

        /// <summary>
        /// the actual tcpproxy
        /// </summary>
        public CommunicationProxy TCPProxy { get; set; }

        /// <summary>
        /// device communications is actual or not
        /// </summary>
        public bool Available { get; set; } = true;

        /// <summary>
        /// transactionid for tcp communication
        /// </summary>
        public string TransactionId { get; set; } = "0";

        /// <summary>
        /// proxy from platnumDV
        /// </summary>
        private CommunicationProxy _deviceVMProxy;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="configViewModelName">name of tcp configuration viewmodel</param>
        /// <param name="proxy">serial communication proxy</param>
        public TCPCommunicationProxy(string configViewModelName, CommunicationProxy proxy)
        {
            // The device proxy is kept so a dropped TCP link can be rebuilt later from its channel
            // parameters, encoder and frame assembler.
            _deviceVMProxy = proxy;
            ConfigurationViewModelName = configViewModelName;

            TryModbusTCPCommunication(proxy);
        }

        /// <summary>
        /// build tcpcommunicaton
        /// </summary>
        /// <param name="proxy">configuration proxy</param>
        private void TryModbusTCPCommunication(CommunicationProxy proxy)
        {
            // Only a proxy whose channel holds TCPCommParams is accepted. Any other channel type
            // makes the constructor throw ArgumentException.
            TCPCommParams commProps = proxy.CommChannel.CommParams as TCPCommParams;

            if (commProps == null)
            {
                throw new ArgumentException("TCPCommunicationProxy");
            }

            //create tcp communication.
            TCPProxy = new CommunicationProxy(commProps);
            // The new proxy reuses the device proxy's encoder and frame assembler, so frames are
            // built and split the same way on both.
            TCPProxy.SetEncoder(proxy.Encoder);
            TCPProxy.SetAssembler(proxy.CommChannel.FrameAssembler);
        }

        /// <summary>
        /// read
        /// </summary>
        public override int Read<S, T>(S addr, out T value, int length = 0, int offset = 0)
        {
            // The link is checked before every read and write. A single rebuild is tried per call,
            // with no retry loop.
            TCPVerifyAndReconnection();

            return TCPProxy.Read(addr, out value, length, offset);
        }

        /// <summary>
        /// write
        /// </summary>
        public override int Write<S, T>(S addr, T value, int offset = 0)
        {
            TCPVerifyAndReconnection();

            return TCPProxy.Write(addr, value, offset);
        }

        /// <summary>
        /// verify tcp communication connection
        /// </summary>
        private void TCPVerifyAndReconnection()
        {
            if (!TCPProxy.IsConnected)
            {
                // The old proxy is disposed before TCPProxy is replaced, so its resources are
                // released rather than left behind.
                TCPProxy.Dispose();
                TryModbusTCPCommunication(_deviceVMProxy);
            }
        }
    }
}
