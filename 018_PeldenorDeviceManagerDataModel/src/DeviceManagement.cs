/*
 * Converts connection settings between the communication library's parameter objects
 * (SerialCommParams, UsbParams) and editable configuration objects meant for a property grid, and
 * supplies defaults and drop-down choices for them. GetUICommParams turns library parameters into
 * UI objects whose baud rate and endpoint are strings, and GetCommParams turns them back by
 * parsing those strings. SerialPortConfiguration extends USBConfiguration with serial line
 * settings, and both fall back to the first available port, baud rate or endpoint when a value is
 * unset. StringHelperConverter and ParityConverter feed fixed choice lists to the grid, picked by
 * property name. DeviceManagement also deletes a named port from the registry's serial device map.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;


namespace Peldenor.DeviceManager
{
    /// <summary>
    /// Static helpers with no state; every default property below builds a fresh object on each
    /// read, so callers may modify what they get without affecting later reads.
    /// </summary>
    public class DeviceManagement
    {
        /// <summary>
        /// Deletes every value under HKLM\HARDWARE\DEVICEMAP\SERIALCOMM whose data equals portName,
        /// so several entries mapping to the same port are all removed; access errors reach the
        /// caller as SecurityException or UnauthorizedAccessException.
        /// </summary>
        public static void RemoveDisconnectedPortFromDeviceRegister(string portName)
        {
            RegistryKey Resgistry = Registry.CurrentConfig;      
            using (RegistryKey Key = Registry.LocalMachine)
            {
                try
                {
                    // Opened writable (true) because DeleteValue below needs write access to the
                    // key.
                    RegistryKey subKey = Key?.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM", true);
                    foreach (string valueName in subKey?.GetValueNames())
                    {
                        // string.Equals is ordinal and case-sensitive, so "COM3" does not match
                        // "com3".
                        if (subKey.GetValue(valueName).ToString().Equals(portName))
                        {
                            // Deleting inside the loop works because GetValueNames returned an
                            // array snapshot taken before any deletion.
                            subKey.DeleteValue(valueName);
                        }
                    }
                    subKey.Close();
                    Key.Close();
                }
                catch (System.Security.SecurityException e)
                {
                    throw e;
                }
                catch (UnauthorizedAccessException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Builds the strings "1" through "247" (247 entries) on every read; these are the endpoint
        /// choices in the grid and, through the first entry "1", the fallback endpoint in
        /// SerialPortConfiguration.
        /// </summary>
        public static IList<string> DefaultEndPoints
        {
            get
            {
                IList<string> rtn = new List<string>();
                for (int i = 1; i <= 247; i++)
                {
                    rtn.Add(i.ToString());
                }

                return rtn;
            }
        }

        /// <summary>
        /// Serial defaults: 115200 baud, 8 data bits, no parity, one stop bit, 2000 ms command
        /// timeout, endpoint 1.
        /// </summary>
        public static SerialCommParams SerialDefaultCommParams
        {
            get
            {
                return new SerialCommParams()
                {
                    BaudRate = 115200,
                    DataBits = 8,
                    CommandTimeout = 2000,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    EndPointAddress = 1
                };
            }
        }

        /// <summary>
        /// BaudRate, EndPointAddress and DeviceAddress are left empty so their getters substitute
        /// the first predefined baud rate, "1" and the first system port name; each reference to
        /// SerialDefaultCommParams builds another default object.
        /// </summary>
        public static SerialPortConfiguration SerialPortConfiguration
        {
            get
            {
                return new SerialPortConfiguration()
                {
                    BaudRate = string.Empty,
                    DataBits = SerialDefaultCommParams.DataBits,
                    Parity = SerialDefaultCommParams.Parity,
                    StopBits = SerialDefaultCommParams.StopBits,
                    CommandTimeout = SerialDefaultCommParams.CommandTimeout,
                    EndPointAddress = string.Empty,
                    DeviceAddress = string.Empty
                };
            }
        }

        /// <summary>
        /// USB defaults: endpoint "1", 2000 ms timeout, and an empty device address, so
        /// DeviceAddress falls back to the first serial port name.
        /// </summary>
        public static USBConfiguration USBConfiguration
        {
            get
            {
                return new USBConfiguration()
                {
                    CommandTimeout = SerialDefaultCommParams.CommandTimeout,
                    EndPointAddress = "1",
                    DeviceAddress = string.Empty
                };
            }
        }

        /// <summary>
        /// Returns a new SerialCommParams, copying field by field from SerialCommParams or
        /// converting from SerialPortConfiguration; any other ICommParams type yields null, and
        /// AsyncRead is not carried over in either branch.
        /// </summary>
        public static SerialCommParams CloneSerialCommParams(ICommParams param)
        {
            if (null == param)
            {
                throw new ArgumentNullException("CloneSerialCommParams");
            }


            if (param is SerialCommParams)
            {
                SerialCommParams p = param as SerialCommParams;
                return new SerialCommParams()
                {
                    BaudRate = p.BaudRate,
                    CommandTimeout = p.CommandTimeout,
                    DataBits = p.DataBits,
                    DeviceAddress = p.DeviceAddress,
                    EndPointAddress = p.EndPointAddress,
                    Parity = p.Parity,
                    StopBits = p.StopBits,
                    TransactionTimeout = p.TransactionTimeout
                };
            }
            else if (param is SerialPortConfiguration)
            {
                SerialPortConfiguration p = param as SerialPortConfiguration;
                // int.Parse reads the getters, which apply defaults: BaudRate "9600" gives 9600,
                // and an empty EndPointAddress reads as "1" and gives 1; a non-numeric string
                // throws FormatException.
                return new SerialCommParams()
                {
                    BaudRate = int.Parse(p.BaudRate),
                    CommandTimeout = p.CommandTimeout,
                    DataBits = p.DataBits,
                    DeviceAddress = p.DeviceAddress,
                    EndPointAddress = int.Parse(p.EndPointAddress),
                    Parity = p.Parity,
                    StopBits = p.StopBits,
                    TransactionTimeout = p.TransactionTimeout
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Same pattern for USB; USBConfiguration.EndPointAddress has no fallback, so an empty
        /// endpoint string makes int.Parse throw FormatException.
        /// </summary>
        public static UsbParams CloneUSBParams(ICommParams param)
        {
            if (null == param)
            {
                throw new ArgumentNullException("CloneUSBParams");
            }

            // SerialPortConfiguration derives from USBConfiguration, so passing one here takes the
            // second branch and drops its serial fields.
            if (param is UsbParams)
            {
                UsbParams p = param as UsbParams;
                return new UsbParams()
                {
                    AsyncRead = p.AsyncRead,
                    TransactionTimeout = p.TransactionTimeout,
                    CommandTimeout = p.CommandTimeout,
                    DeviceAddress = p.DeviceAddress,
                    EndPointAddress = p.EndPointAddress
                };
            }
            else if (param is USBConfiguration)
            {
                USBConfiguration p = param as USBConfiguration;
                return new UsbParams()
                {
                    AsyncRead = p.AsyncRead,
                    TransactionTimeout = p.TransactionTimeout,
                    CommandTimeout = p.CommandTimeout,
                    DeviceAddress = p.DeviceAddress,
                    EndPointAddress = int.Parse(p.EndPointAddress)
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Inverse of GetCommParams: IP input is returned unchanged; for USB, a non-UsbParams input
        /// leaves usbParams null and the first member access throws NullReferenceException; unknown
        /// connection types get an empty USBConfiguration instead of an exception.
        /// </summary>
        public static ICommParams GetUICommParams(ConnectionType connType, ICommParams commParams)
        {
            switch (connType)
            {
                case ConnectionType.IP:
                    return commParams;
                case ConnectionType.USB:
                    UsbParams usbParams = commParams as UsbParams;
                    return new USBConfiguration()
                    {
                        AsyncRead = usbParams.AsyncRead,
                        CommandTimeout = usbParams.CommandTimeout,
                        DeviceAddress = usbParams.DeviceAddress,
                        EndPointAddress = usbParams.EndPointAddress.ToString(),
                        TransactionTimeout = usbParams.TransactionTimeout
                    };
                case ConnectionType.RS232:
                case ConnectionType.RS485:
                    // The direct casts throw InvalidCastException if commParams is not a
                    // SerialCommParams; numbers become strings, e.g. BaudRate 115200 becomes
                    // "115200" and EndPointAddress 1 becomes "1".
                    return new SerialPortConfiguration()
                    {
                        AsyncRead = ((SerialCommParams)commParams).AsyncRead,
                        BaudRate = ((SerialCommParams)commParams).BaudRate.ToString(),
                        TransactionTimeout = ((SerialCommParams)commParams).TransactionTimeout,
                        EndPointAddress = ((SerialCommParams)commParams).EndPointAddress.ToString(),
                        CommandTimeout = ((SerialCommParams)commParams).CommandTimeout,
                        DataBits = ((SerialCommParams)commParams).DataBits,
                        DeviceAddress = ((SerialCommParams)commParams).DeviceAddress,
                        Parity = ((SerialCommParams)commParams).Parity,
                        StopBits = ((SerialCommParams)commParams).StopBits,
                    };
                default:
                    return new USBConfiguration();

            }
        }

        /// <summary>
        /// RS232 and RS485 share the serial conversion; IP returns the same instance rather than a
        /// copy, so edits affect the caller's object; null input throws ArgumentNullException for
        /// serial and USB but passes through for IP.
        /// </summary>
        public static ICommParams GetCommParams(ConnectionType connType, ICommParams commParams)
        {
            switch (connType)
            {
                case ConnectionType.RS232:
                case ConnectionType.RS485:
                    return CloneSerialCommParams(commParams);
                case ConnectionType.USB:
                    return CloneUSBParams(commParams);
                case ConnectionType.IP:
                    return commParams;
                default:
                    throw new NotSupportedException();

            }
        }
    }

    /// <summary>
    /// The grid initially selects BaudRate; CommandTimeout, DeviceAddress and the hidden timeouts
    /// are inherited, and EndPointAddress is overridden to add a fallback and a drop-down.
    /// </summary>
    [DefaultProperty("BaudRate")]
    public class SerialPortConfiguration : USBConfiguration
    {
        [TypeConverter(typeof(StringHelperConverter))]
        [Description("The baud rate.")]
        public string BaudRate
        {
            // Returns the stored value if non-empty, else the first Predefinitions.BaudRate entry,
            // else ""; assigning "" or null therefore shows the default, not a blank.
            get
            {
                string rtn = string.Empty;
                if (!string.IsNullOrEmpty(this._baudRate))
                    rtn = this._baudRate;
                else if (Predefinitions.BaudRate.ToArray().Length > 0)
                    rtn = Predefinitions.BaudRate.ToArray()[0];
                return rtn;
            }
            set
            {
                this._baudRate = value;
            }
        }

        private string _baudRate;

        /// <summary>
        /// ParityConverter limits the grid choices to parity values other than Mark and Space.
        /// </summary>
        [TypeConverter(typeof(ParityConverter))]
        [Description("One of the enumeration values that represents the parity-checking protocol.  The default is None.")]
        public Parity Parity
        {
            // Both branches return _parity, so this acts as a plain stored value that starts as
            // None.
            get
            {
                Parity rtn = Parity.None;
                if (this._parity != Parity.None)
                    rtn = this._parity;
                else
                    rtn = Parity.None;
                return rtn;
            }
            set
            {
                this._parity = value;
            }
        }
        private Parity _parity;

        /// <summary>
        /// Plain auto-properties start at 0 and the enum default unless set; the
        /// SerialPortConfiguration default property fills them from SerialDefaultCommParams.
        /// </summary>
        [Description("The data bits length.  The default is 8.")]
        public int DataBits
        {
            get;
            set;
        }

        [Description("The standard number of stopbits per byte.  The default is One.")]
        public StopBits StopBits
        {
            get;
            set;
        }

        /// <summary>
        /// The grid shows 1–247 as a drop-down because StringHelperConverter picks its list by the
        /// name "EndPointAddress"; an empty stored value reads as "1".
        /// </summary>
        [DisplayName("Device Address")]
        [TypeConverter(typeof(StringHelperConverter))]
        [Description("When device is attached to a bus network (such as Modbus or RS485), the device address is the id it is assigned to.")]
        public override string EndPointAddress
        {
            get
            {
                string rtn = string.Empty;
                if (!string.IsNullOrEmpty(this._endPointAddress))
                    rtn = this._endPointAddress;
                else if (DeviceManagement.DefaultEndPoints.ToArray().Length > 0)
                    rtn = DeviceManagement.DefaultEndPoints.ToArray()[0];
                return rtn;
            }
            set
            {
                this._endPointAddress = value;
            }
        }

        /// <summary>
        /// Separate from the base class's private field; with both accessors overridden, the base
        /// field stays unused for this type.
        /// </summary>
        private string _endPointAddress = string.Empty;
    }

    /// <summary>
    /// UI-side ICommParams with a string endpoint; also the base of SerialPortConfiguration, so its
    /// members apply to serial settings too.
    /// </summary>
    [DefaultProperty("CommandTimeout")]
    public class USBConfiguration : ICommParams
    {
        [DisplayName("Command Timeout")]
        [Description("The maximum time in millisecond for waiting response.")]
        public int CommandTimeout { get; set; }

        [DisplayName("Device IP or Port")]
        [TypeConverter(typeof(StringHelperConverter))]
        [Description("Device IP address (TCP connection) or Port number (USB, RS232, RS485).")]
        public string DeviceAddress
        {
            // Stored value, else the first name from SerialPort.GetPortNames(), else "";
            // GetPortNames reads the SERIALCOMM registry map, so ports deleted by
            // RemoveDisconnectedPortFromDeviceRegister disappear from this fallback.
            get
            {
                string rtn = string.Empty;
                if (!string.IsNullOrEmpty(this._deviceAddress))
                    rtn = this._deviceAddress;
                else if (SerialPort.GetPortNames().Length > 0)
                    rtn = SerialPort.GetPortNames()[0];
                return rtn;
            }
            set
            {
                this._deviceAddress = value;
            }
        }
        private string _deviceAddress;

        /// <summary>
        /// Unlike the serial override there is no fallback and no converter, so an empty value
        /// stays empty and is edited as free text.
        /// </summary>
        [DisplayName("Device Address")]
        [Description("When device is attached to a bus network (such as Modbus or RS485), the device address is the id it is assigned to.")]
        public virtual string EndPointAddress
        {
            get
            {
                return this._endPointAddress;
            }
            set
            {
                this._endPointAddress = value;
            }
        }

        private string _endPointAddress = string.Empty;

        /// <summary>
        /// Hidden from the grid but still copied by the clone and conversion helpers.
        /// </summary>
        [Browsable(false)]
        public int TransactionTimeout { get; set; }
        [Browsable(false)]
        public bool AsyncRead { get; set; }

        /// <summary>
        /// Joins the two addresses with an underscore, e.g. "COM3_1"; a blank serial config yields
        /// the first port name followed by "_1".
        /// </summary>
        public override string ToString()
        {
            return DeviceAddress + "_" + EndPointAddress;
        }

        /// <summary>
        /// Always throws; parsing a string back into settings is not provided.
        /// </summary>
        public ICommParams FromString(string commStr)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Exclusive standard values make the grid show a fixed drop-down; the list is chosen by the
    /// property's name, and any name other than the three below gets null.
    /// </summary>
    public class StringHelperConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            switch (context.PropertyDescriptor.Name)
            {
                case "DeviceAddress":
                    // Distinct drops repeated port names so each appears once in the list.
                    return new TypeConverter.StandardValuesCollection(SerialPort.GetPortNames().Distinct().ToList());
                case "EndPointAddress":
                    return new TypeConverter.StandardValuesCollection(DeviceManagement.DefaultEndPoints.ToArray());
                case "BaudRate":
                    return new TypeConverter.StandardValuesCollection(Predefinitions.BaudRate.ToArray());
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Lists every Parity enum value except Mark and Space, so the grid offers None, Odd and Even.
    /// </summary>
    public class ParityConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var values = from System.IO.Ports.Parity v
                         in Enum.GetValues(typeof(System.IO.Ports.Parity)).Cast<System.IO.Ports.Parity>()
                         where !v.Equals(System.IO.Ports.Parity.Mark) && !v.Equals(System.IO.Ports.Parity.Space)
                         select v;
            return new TypeConverter.StandardValuesCollection(values.ToList());
        }
    }
}
