/*
 * Editable connection settings shown in a property grid, implementing ICommParams with
 * string-valued addresses. DeviceAddress is checked against the serial ports present at read time,
 * and TransactionTimeout and AsyncRead are hidden from the grid.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using Peldenor.Sensor.CommLib;
using System;

namespace Peldenor.UISupport
{
    [DefaultPropertyAttribute("CommandTimeout")]
    public class USBConfiguration : ICommParams
    {
        [DisplayName("Command Timeout")]
        [DescriptionAttribute("The maximum time in millisecond for waiting response.")]
        public virtual int CommandTimeout { get; set; }

        private string _deviceAddress;

        [DisplayName("Device IP or Port")]
        [TypeConverter(typeof (StringHelperConverter))]
        [DescriptionAttribute("Device IP address (TCP connection) or Port number (USB, RS232, RS485).")]
        public virtual string DeviceAddress
        {
            // Returns the stored value only while it names a port that exists now, and the first
            // present port otherwise. For example, stored "COM7" with ports COM3 and COM5 reads as
            // "COM3", and with no ports the result is empty. Each read queries the port list
            // again.
            get
            {
                var port = string.Empty;
                if (SerialPort.GetPortNames().Length != 0)
                {
                    if (!string.IsNullOrEmpty(_deviceAddress) && SerialPort.GetPortNames().Contains(_deviceAddress))
                        port = _deviceAddress;
                    else
                        port = SerialPort.GetPortNames()[0];
                }
                return port;
            }
            set { _deviceAddress = value; }
        }

        private string _endPointAddress = string.Empty;

        [DisplayName("Device Address")]
        [DescriptionAttribute("When device is attached to a bus network (such as Modbus or RS485), the device address is the id it is assigned to.")]
        public virtual string EndPointAddress
        {
            get
            {
                return _endPointAddress;
            }
            set { _endPointAddress = value; }
        }

        [Browsable(false)]
        public int TransactionTimeout { get; set; }

        [Browsable(false)]
        public bool AsyncRead { get; set; }

        /// <summary>
        /// Joins the checked port and the end point, e.g. "COM3_1".
        /// </summary>
        public override string ToString()
        {
            return DeviceAddress + "_" + EndPointAddress;
        }

        /// <summary>
        /// Parsing from text is not supported and always throws.
        /// </summary>
        public ICommParams FromString(string commStr)
        {
            throw new NotSupportedException();
        }
    }
}
