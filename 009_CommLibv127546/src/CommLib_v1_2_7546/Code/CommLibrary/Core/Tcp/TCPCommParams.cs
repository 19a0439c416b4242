/*
 * TCP connection settings. DeviceAddress carries the host and Port the remote port that
 * CommClientTcp connects to, and the default command timeout becomes 1000 ms.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Peldenor.Sensor.CommLib
{
    [Serializable]
    [DataContract]
    public class TCPCommParams : CommParams
    {
        [DataMember]
        [DisplayName("Communication Port")]
        [Description("The port number used for open connection.")]
        public int Port { get; set; }

        public TCPCommParams() : base()
        {
            CommandTimeout = 1000;
        }
    }
}
