/*
 * Shows a device's serial settings (mode, baud rate, parity, data bits, stop bits) as
 * property-grid entries and keeps them in step with device registers. The constructor reads each
 * register once and puts the matching display text straight into the backing fields, so loading
 * writes nothing back to the device. Each setter goes the other way: it looks up the chosen
 * display text in its option collection, turns that entry's Code into an enum value, writes it to
 * the register through DeviceVM.Proxy, and only then stores the text and notifies. The option
 * collections come from the base class and hold ObjectCodeName items that pair a display Name with
 * an enum member name as Code.
 */
using System;
using System.Linq;
using Peldenor.UISupport;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    [DisplayName("")]
    public class SerialCommunicationSetting : CommunicationSettings
    {
        private Serial_Modes _serialMode;
        private string _baudRate;
        private string _parity;
        private string _dataBits;
        private string _stopBits;

        [Category("Serial Parameters")]
        [DisplayName("Serial Modes")]
        [Description("RS232, RS485")]
        [PropertyOrder(1)]
        public Serial_Modes SerialMode
        {
            get
            { return _serialMode; }
            set
            {
                // The register write comes before SetProperty, so if the write throws, the stored
                // mode is left unchanged.
                DeviceVM.Proxy.Write<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.SERIAL_MODE, (ushort)value);
                SetProperty(ref _serialMode, value);
            }
        }

        [Category("Serial Parameters")]
        [DisplayName("Baud Rate")]
        [PropertyOrder(2)]
        [Description("300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string BaudRate
        {
            get
            { return _baudRate; }
            set
            {
                BaudRates enumVal;
                // Maps display text to a register value: the entry whose Name equals value gives
                // its Code, and TryParse turns that Code into a BaudRates member. If no entry
                // matches, First throws before anything is written or stored. If the Code names no
                // BaudRates member, nothing is written but the text is still stored on the next
                // line.
                if (Enum.TryParse<BaudRates>(BaudRateCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out enumVal))
                {
                    DeviceVM.Proxy.Write<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.BAUD_RATE, (ushort)enumVal);
                }
                SetProperty(ref _baudRate, value);
            }
        }

        [Category("Serial Parameters")]
        [PropertyOrder(2)]
        [Description("None, Odd, Even")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string Parity
        {
            get
            { return _parity; }
            set
            {
                Parity_Types enumVal;
                // Same lookup as BaudRate, against ParityCollection and Parity_Types.
                if (Enum.TryParse<Parity_Types>(ParityCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out enumVal))
                {
                    DeviceVM.Proxy.Write<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.PARITY, (ushort)enumVal);
                }
                SetProperty(ref _parity, value);
            }
        }

        [Category("Serial Parameters")]
        [DisplayName("Data Bits")]
        [PropertyOrder(4)]
        [Description("7, 8")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                DataBits enumVal;
                // Same lookup against DataBitCollection; the register receives the DataBits
                // member's numeric value.
                if (Enum.TryParse<DataBits>(DataBitCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out enumVal))
                {
                    DeviceVM.Proxy.Write<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.DATABITS, (ushort)enumVal);
                }
                SetProperty(ref _dataBits, value);
            }
        }

        [Category("Serial Parameters")]
        [DisplayName("Stop Bits")]
        [PropertyOrder(5)]
        [Description("One, Two")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string StopBits
        {
            get
            { return _stopBits; }
            set
            {
                StopBits enumVal;
                // Same lookup against StopBitCollection and the StopBits enum.
                if (Enum.TryParse<StopBits>(StopBitCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(value)).Select(ss => ((ObjectCodeName)ss).Code).First(), out enumVal))
                {
                    DeviceVM.Proxy.Write<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.STOPBITS, (ushort)enumVal);
                }
                SetProperty(ref _stopBits, value);
            }
        }

        /// <summary>
        /// Reads all five registers and fills the backing fields directly rather than through the
        /// setters, which would write each value straight back to the device.
        /// </summary>
        public SerialCommunicationSetting(DeviceViewModel dvm, int offset, string title ) : base( dvm, offset, title)
        {
            Name = title;
            ushort rawValue;
            DeviceVM.Proxy.Read<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.SERIAL_MODE, out rawValue);
            var enumName = Enum.GetName(typeof(Serial_Modes), rawValue);

            // The mode is taken only when the raw value names a Serial_Modes member; otherwise
            // _serialMode keeps its default value.
            if (enumName != null && Enum.IsDefined(typeof(Serial_Modes), enumName))
            {
                _serialMode = (Serial_Modes)rawValue;
            }

            DeviceVM.Proxy.Read<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.BAUD_RATE, out rawValue);
            enumName = Enum.GetName(typeof(BaudRates), rawValue);
            // Reverse lookup: the raw value's BaudRates member name is matched against each
            // entry's Code. A raw value with no member, or a member with no entry, leaves
            // _baudRate null, and the same holds for parity, stop bits and data bits below.
            _baudRate = BaudRateCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(enumName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
            DeviceVM.Proxy.Read<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.PARITY, out rawValue);
            enumName = Enum.GetName(typeof(Parity_Types), rawValue);
            _parity = ParityCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(enumName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
            DeviceVM.Proxy.Read<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.STOPBITS, out rawValue);
            enumName = Enum.GetName(typeof(StopBits), rawValue);
            _stopBits = StopBitCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(enumName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
            DeviceVM.Proxy.Read<MB_Serial_Parameters, ushort>(MB_Serial_Parameters.DATABITS, out rawValue);
            enumName = Enum.GetName(typeof(DataBits), rawValue);
            _dataBits = DataBitCollection.Where(qq => ((ObjectCodeName)qq).Code.Equals(enumName)).Select(ss => ((ObjectCodeName)ss).Name).FirstOrDefault();
        }
    }
}
