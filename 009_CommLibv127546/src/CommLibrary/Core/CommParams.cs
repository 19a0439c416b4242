/*
 * Connection settings shared by all channel types, serialisable by data contract. The KnownType
 * attributes let the TCP, USB and serial subclasses round-trip when declared as CommParams.
 * DeviceAddress is the host for TCP and the port name for serial and USB. EndPointAddress is the
 * bus address, and the TCP and UDP servers also use it as their listening port.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Peldenor.Sensor.CommLib
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(TCPCommParams))]
    [KnownType(typeof(UsbParams))]
    [KnownType(typeof(SerialCommParams))]
    public class CommParams : ICommParams
    {
        [DataMember]
        [DisplayName("Device IP or Port")]
        [Description("Device IP address (TCP connection) or Port number (USB, RS232, RS485)")]
        public string DeviceAddress { get; set; }

        [DataMember]
        [DisplayName("Device Address")]
        [Description("When device is attached to a bus network (such as Modbus or RS485), the device address is the id it is assigned to")]
        public int EndPointAddress { get; set; }

        [DataMember]
        [DisplayName("Command Timeout")]
        [Description("The maximum time in millisecond for waiting response")]
        public int CommandTimeout { get; set; }

        [DataMember]
        [Browsable(false)]
        public int TransactionTimeout { get; set; }
        [DataMember]
        [Browsable(false)]
        public bool AsyncRead { get; set; }

        /// <summary>
        /// Not a DataMember, so data-contract serialisation does not carry it.
        /// </summary>
        [Browsable(false)]
        public bool UserDefined { get; set; }

        public static CommParams Clone(CommParams commParams)
        {
            return ObjectUtil.Clone(commParams);
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public ICommParams FromString(string commStr)
        {
	        return new CommParams();
        }

        /// <summary>
        /// Base defaults are a 400 ms command timeout, async reads on and bus address 1. Subclasses
        /// then replace the command timeout: serial 2000, TCP 1000, USB 500.
        /// </summary>
        public CommParams()
        {
            TransactionTimeout = 100;
            CommandTimeout = 400;
            AsyncRead = true;
            EndPointAddress = 1;
        }
    }
}
