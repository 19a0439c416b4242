/*
 * Editable serial settings for a property grid, extending the USB settings with baud rate, parity,
 * data bits and stop bits. BaudRate and EndPointAddress are strings offered from Predefinitions
 * lists through StringHelperConverter, and they fall back to the first list entry when blank.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace Peldenor.UISupport
{
    [DefaultPropertyAttribute("BaudRate")]
    public class SerialPortConfiguration : USBConfiguration
    {
        private string _baudRate;

        [TypeConverter(typeof (StringHelperConverter))]
        [DescriptionAttribute("The baud rate: 115200, 4800, 9600, 19200, 38400, 57600")]
        public string BaudRate
        {
            // A null or empty stored rate reads as the first entry of Predefinitions.BaudRate, or
            // as empty text when that list is empty; the stored field itself stays blank.
            get
            {
                var port = string.Empty;
                if (!string.IsNullOrEmpty(_baudRate))
                    port = _baudRate;
                else if (Predefinitions.BaudRate.ToArray().Length != 0)
                    port = Predefinitions.BaudRate.ToArray()[0];
                return port;
            }
            set { _baudRate = value; }
        }

        private Parity _parity;

        [TypeConverter(typeof (ParityConverter))]
        [DescriptionAttribute("One of the enumeration values that represents the parity-checking protocol.  The default is Even.")]
        public Parity Parity
        {
            // Parity.None has the value 0, so an unset field reads as None.
            get
            {
                var ret = Parity.None;
                if (_parity != 0)
                    ret = _parity;
                else
                    ret = Parity.None;
                return ret;
            }
            set { _parity = value; }
        }

        [DescriptionAttribute("The data bits length.  The default is 8.")]
        public int DataBits { get; set; }

        [DescriptionAttribute("The standard number of stopbits per byte.  The default is One.")]
        public StopBits StopBits { get; set; }

        private string _endPointAddress = string.Empty;

        /// <summary>
        /// Overrides the base property to attach the drop-down converter and the fallback to the
        /// first predefined end point; the base version returns the stored text as it is.
        /// </summary>
        [DisplayName("Device Address")]
        [TypeConverter(typeof (StringHelperConverter))]
        [DescriptionAttribute("When device is attached to a bus network (such as Modbus or RS485), the device address is the id it is assigned to.")]
        public override string EndPointAddress
        {
            get
            {
                var address = string.Empty;
                if (!string.IsNullOrEmpty(_endPointAddress)) address = _endPointAddress;
                else if (Predefinitions.DefaultEndPoints.ToArray().Length != 0)
                    address = Predefinitions.DefaultEndPoints.ToArray()[0];
                return address;
            }
            set { _endPointAddress = value; }
        }
    }
}
