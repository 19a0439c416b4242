/*
 * Serial line settings that CommClientSerial passes straight to the SerialPort constructor, on top
 * of the common CommParams fields. The default command timeout is raised to 2000 ms.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;

namespace Peldenor.Sensor.CommLib
{
    [Serializable]
    [DataContract]
    public class SerialCommParams : CommParams
    {
        [DataMember]
        public int BaudRate { get; set; }

        [DataMember]
        public Parity Parity { get; set; }

        [DataMember]
        public int DataBits { get; set; }

        [DataMember]
        public StopBits StopBits { get; set; }

        public SerialCommParams()
            : base()
        {
            CommandTimeout = 2000;
        }
    }
}
