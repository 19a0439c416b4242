/*
 * Presents one communication channel's settings in a property grid and keeps each edit in step
 * with a block of device registers. The constructor first works out the block's base register from
 * the channel offset. It then installs a dynamic type descriptor, reads each register straight
 * into its backing field, and sets which properties are read-only. Each public setter writes its
 * register through DeviceVM.Proxy before storing the value with SetProperty. The mode setters also
 * call SetPropertyReadOnly on the shared descriptor, so the Continuous Record group and IsEnabled
 * follow the chosen protocol and Peldenor mode. GetSelectedIndex and CreateObjectCollection serve
 * combo-box editors by matching display names against collections built by the helper.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Peldenor.UISupport;
using System.Linq;

namespace Peldenor.Configuration.Platinum
{
    [DisplayName(""), DefaultProperty("ProtocolMode"), TypeConverter(typeof(ExpandableObjectConverter))]
    public class CommunicationSettings : ConfigurableViewModel, IComboxCollectionViewModel, INumericUpdownViewModel
    {
        /// <summary>
        /// First register of this channel's block; every property adds a fixed offset to it, e.g.
        /// Address lives at _baseRegister + 13 and ModbusMode at _baseRegister + 14.
        /// </summary>
        protected int _baseRegister;
        /// <summary>
        /// Descriptor returned by ProviderInstaller.Install in the constructor; all read-only
        /// switching goes through it, so it has to be assigned before any SetPropertyReadOnly call.
        /// </summary>
        internal DynamicCustomTypeDescriptor _dynamicCustomTypeDescriptor;

        /// <summary>
        /// Each of these collection getters calls its PlatinumUIHelper factory again on every
        /// access rather than keeping a result.
        /// </summary>
        internal ObservableObjects BaudRateCollection { get { return PlatinumUIHelper.CreateBaudRates(); } }
        internal ObservableObjects ParityCollection { get { return PlatinumUIHelper.CreateParity(); } }
        internal ObservableObjects DataBitCollection { get { return PlatinumUIHelper.CreateDataBits(); } }
        internal ObservableObjects StopBitCollection { get { return PlatinumUIHelper.CreateStopBits(); } }

        /// <summary>
        /// Hidden from the grid; the constructor fills it with the channel title.
        /// </summary>
        [Browsable(false)]
        public override string Name { get; set; }

        private Protocol_Modes _protocolMode;
        [Category("Comm Options"), DisplayName("Protocols")]
        [PropertyOrder(1), Description("Peldenor, Modbus")]
        public Protocol_Modes ProtocolMode
        {
            get { return _protocolMode; }
            set
            {
                // The register is written before the field is updated, so the device is written
                // even when the value is unchanged. PELDENOR unlocks PeldenorMode and locks
                // ModbusMode, and opens the Continuous Record group only if the stored Peldenor
                // mode is not COMMAND. Any other protocol swaps the two mode locks and locks the
                // group.
                DeviceVM.Proxy.Write<MB_Comm_Registers,ushort>((MB_Comm_Registers)(_baseRegister + 0), (UInt16) value);
                if (value == Protocol_Modes.PELDENOR)
                {
                    PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "ModbusMode", true);
                    PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "PeldenorMode", false);
                    SetContinousPropertyReadOnly(this._peldenorMode == Peldenor_Modes.COMMAND);
                }
                else
                {
                    PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "ModbusMode", false);
                    PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "PeldenorMode", true);
                    SetContinousPropertyReadOnly(true);
                }
                SetProperty(ref _protocolMode, value);
            }
        }

        internal ObservableObjects ModbusModes { get { return PlatinumUIHelper.CreateModbusModes(); } }
        private string _modbusMode;
        [Category("Comm Options"), DisplayName("Modbus Modes")]
        [PropertyOrder(2), Description("RTU, ASCII")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string ModbusMode
        {
            get { return _modbusMode; }
            set
            {
                Modbus_Modes modbusMode;
                // Maps the display name to its entry's Code and parses that Code as a Modbus_Modes
                // name. First throws InvalidOperationException when no entry has this Name. A Code
                // that fails to parse skips the device write, but the name is still stored below.
                if (Enum.TryParse<Modbus_Modes>((from qq in ModbusModes
                                                where ((ObjectCodeName)qq).Name.Equals(value)
                                                select ((ObjectCodeName)qq).Code).First(), out modbusMode))
                    DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 14), (UInt16)modbusMode);
                SetProperty(ref _modbusMode, value);
            }
        }

        private Peldenor_Modes _peldenorMode;
        [Category("Comm Options"), DisplayName("Peldenor Modes")]
        [PropertyOrder(3), Description("Command: Data is sent after receiving a prompt command\r\nfrom the connected device(factory default).\r\nContinuous: Data is sent as it is collected" )]
        [RefreshProperties(RefreshProperties.All)]
        public Peldenor_Modes PeldenorMode
        {
            get { return _peldenorMode; }
            set
            {
                // Writing COMMAND locks the Continuous Record group and any other mode unlocks it.
                // RefreshProperties.All makes the grid re-read every property so the changed
                // read-only states appear.
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 2), (UInt16)value);
                SetContinousPropertyReadOnly(value == Peldenor_Modes.COMMAND);
                SetProperty(ref _peldenorMode, value);
            }
        }

        private Record_Terminators _terminator;
        [Category("Continuous Record")]
        [PropertyOrder(4), Description("LF: Sends a line feed between each data block \r\nto format the output in a more readable fashion.")]
        public Record_Terminators Terminator
        {
            get { return _terminator; }
            set
            {
                // The enum goes to the device as its numeric value; the constructor only takes a
                // register value back if it names a defined member.
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 12), (UInt16)value);
                SetProperty(ref _terminator, value);
            }
        }

        private Field_Separators _separator;
        [Category("Continuous Record")]
        [PropertyOrder(5), Description("Determines the separation character between each data block:\r\nCR: A carriage return sent between data blocks (factory default).\r\nSPACE: A space character is sent between each data block.")]
        public Field_Separators Separator
        {
            get { return _separator; }
            set
            {
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 11), (UInt16)value);
                SetProperty(ref _separator, value);
            }
        }

        /// <summary>
        /// This starting value holds only until the constructor overwrites _rate with the float
        /// read from register +4.
        /// </summary>
        private float _rate = 0.1f;
        [Category("Continuous Record")]
        [PropertyOrder(6), Description("The seconds between data sends(###.#), default = 001.0")]
        [Editor(typeof(PropertyGridNumericUpdown), typeof(PropertyGridNumericUpdown))]
        public float Rate
        {
            get { return _rate.ToFloat(1); }
            set
            {
                // The getter and setter both pass the value through ToFloat(1), and the same
                // converted value is written to the device and stored, so field and register hold
                // the same number.
                float arg = value.ToFloat(1);
                DeviceVM.Proxy.Write<MB_Comm_Registers, float>((MB_Comm_Registers)(_baseRegister + 4), arg);
                SetProperty(ref _rate, arg);
            }
        }

        private bool _status;
        [Category("Continuous Record")]
        [PropertyOrder(7), Description("Alarm status bytes are sent with the data")]
        public bool Status
        {
            get { return _status; }
            set
            {
                // Booleans are written as 1 or 0; the constructor treats only 1 as true, so any
                // other register value, such as 2, reads back as false. Reading, Peak, Valley and
                // Units follow the same rule at offsets +7 to +10.
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 6), value == true ? (ushort)1 : (ushort)0);
                SetProperty(ref _status, value);
            }
        }

        private bool _reading;
        [Category("Continuous Record")]
        [PropertyOrder(8), Description("Sends the process reading")]
        public bool Reading
        {
            get { return _reading; }
            set
            {
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 7), value == true ? (ushort)1 : (ushort)0);
                SetProperty(ref _reading, value);
            }
        }

        private bool _peak;
        [Category("Continuous Record")]
        [PropertyOrder(9), Description("Sends the highest process reading so far")]
        public bool Peak
        {
            get { return _peak; }
            set
            {
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 8), value == true ? (ushort)1 : (ushort)0);
                SetProperty(ref _peak, value);
            }
        }

        private bool _valley;
        [Category("Continuous Record")]
        [PropertyOrder(10), Description("Sends the lowest process reading so far")]
        public bool Valley
        {
            get { return _valley; }
            set
            {
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 9), value == true ? (ushort)1 : (ushort)0);
                SetProperty(ref _valley, value);
            }
        }

        private bool _units;
        [Category("Continuous Record")]
        [PropertyOrder(11), Description("Sends the unit with the value (F, C, V, mV, mA)")]
        public bool Units
        {
            get { return _units; }
            set
            {
                DeviceVM.Proxy.Write<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 10), value == true ? (ushort)1 : (ushort)0);
                SetProperty(ref _units, value);
            }
        }

        private int _address;
        [Category("Comm Options")]
        [PropertyOrder(12), Description("The Modbus protocol requires an address field \r\nto correctly identify the selected device.\r\nThe Peldenor protocol supports an optional address field \r\nwhich is required for Serial channels configured for RS485.")]
        [Editor(typeof(PropertyGridIntegralUpdown), typeof(PropertyGridIntegralUpdown))]
        public int Address
        {
            get { return _address; }
            set
            {
                // The int is cast to UInt16, so in an unchecked context values outside 0 to 65535
                // wrap, e.g. 65537 is written as 1 while the field keeps 65537.
                DeviceVM.Proxy.Write<MB_Comm_Registers, ushort>((MB_Comm_Registers)(_baseRegister + 13), (UInt16)value);
                SetProperty(ref _address, value);
            }
        }

        /// <summary>
        /// Hidden from the grid; SetContinousPropertyReadOnly sets it to the opposite of the
        /// Continuous Record lock.
        /// </summary>
        [Browsable(false)]
        public override bool IsEnabled
        {
            get;
            set;
        } = true;

        #region Constructor

        public CommunicationSettings(DeviceViewModel dvm, int offset, string title)
            : base(dvm)
        {
            // Example: offset 2 gives 0x600 + 0x40 = 0x640, so the protocol register is 0x640 and
            // the Modbus mode register 0x64E. Registers are read straight into the backing fields,
            // not through the setters, so building the object writes nothing back to the device.
            _baseRegister = 0x600 + (0x20 * offset);
            this.Name = title;
            // The descriptor has to exist before the read-only calls at the end of this
            // constructor.
            _dynamicCustomTypeDescriptor = ProviderInstaller.Install(this);
            UInt16 val;
            dvm.Proxy.Read<MB_Comm_Registers, ushort>((MB_Comm_Registers)(_baseRegister + 13), out val);
            _address = val;
            string stringValue;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 0), out val);
            // GetName returns null for a number that names no member of the enum, so the
            // assignment is skipped and the field keeps its default. The separator and terminator
            // reads below use the same check.
            stringValue = Enum.GetName(typeof(Protocol_Modes), val);
            if (stringValue != null && Enum.IsDefined(typeof(Protocol_Modes), stringValue))
                _protocolMode = (Protocol_Modes)val;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 2), out val);
            stringValue = Enum.GetName(typeof(Peldenor_Modes), val);
            if (stringValue != null && Enum.IsDefined(typeof(Peldenor_Modes), stringValue))
                _peldenorMode = (Peldenor_Modes)val;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 14), out val);
            stringValue = Enum.GetName(typeof(Modbus_Modes), val);
            // This reverses the setter's mapping: the enum member name is matched against each
            // entry's Code, and that entry's Name is kept. No match, or a register value naming no
            // member, leaves _modbusMode null.
            _modbusMode = (from qq in this.ModbusModes
                          where ((ObjectCodeName)qq).Code.Equals(stringValue)
                          select ((ObjectCodeName)qq).Name).FirstOrDefault();

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 6), out val);
            _status = val == 1;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 7), out val);
            _reading = val == 1;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 8), out val);
            _peak = val == 1;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 9), out val);
            _valley = val == 1;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 10), out val);
            _units = val == 1;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 11), out val);
            stringValue = Enum.GetName(typeof(Field_Separators), val);
            if (stringValue != null && Enum.IsDefined(typeof(Field_Separators), stringValue))
                _separator = (Field_Separators)val;

            dvm.Proxy.Read<MB_Comm_Registers, UInt16>((MB_Comm_Registers)(_baseRegister + 12), out val);
            stringValue = Enum.GetName(typeof(Record_Terminators), val);
            if (stringValue != null && Enum.IsDefined(typeof(Record_Terminators), stringValue))
                _terminator = (Record_Terminators)val;

            // Reads the float straight into _rate, so the getter's ToFloat(1) is the only
            // conversion this value gets.
            dvm.Proxy.Read<MB_Comm_Registers, float>((MB_Comm_Registers)(_baseRegister + 4), out _rate);

            // PeldenorMode is editable only when the stored protocol is PELDENOR.
            if (this._protocolMode == Protocol_Modes.PELDENOR)
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "PeldenorMode", false);
            else
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "PeldenorMode", true);

            SetContinousPropertyReadOnly(this._peldenorMode == Peldenor_Modes.COMMAND);
        }

        #endregion

        /// <summary>
        /// Returns the position of the entry whose Name equals propValue, in the collection picked
        /// by propName. A null or empty propValue, or an unrecognised propName, gives -1. propName
        /// itself must not be null, since Equals is called on it.
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            if (string.IsNullOrEmpty(propValue)) return -1;
            if (propName.Equals("ModbusMode"))
            {
                ObjectCodeName objectCode = this.ModbusModes.FirstOrDefault(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                                            as ObjectCodeName;
                // The lookup and FindObject each call the ModbusModes getter, so they use two
                // separate factory calls; the branches below work the same way.
                return ModbusModes.FindObject(objectCode);
            }
            else if (propName.Equals("BaudRate"))
            {
                ObjectCodeName objectCode = this.BaudRateCollection.FirstOrDefault(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                                            as ObjectCodeName;
                return BaudRateCollection.FindObject(objectCode);

            }
            else if (propName.Equals("Parity"))
            {
                ObjectCodeName objectCode = this.ParityCollection.FirstOrDefault(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                                            as ObjectCodeName;
                return ParityCollection.FindObject(objectCode);

            }
            else if (propName.Equals("DataBits"))
            {
                ObjectCodeName objectCode = this.DataBitCollection.FirstOrDefault(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                                            as ObjectCodeName;
                return DataBitCollection.FindObject(objectCode);

            }
            else if (propName.Equals("StopBits"))
            {
                ObjectCodeName objectCode = this.StopBitCollection.FirstOrDefault(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                                            as ObjectCodeName;
                return StopBitCollection.FindObject(objectCode);

            }
            return -1;
        }

        /// <summary>
        /// Returns the whole collection for propName only when propValue matches some entry's Name.
        /// Otherwise, or for an unrecognised propName, it returns null. Unlike GetSelectedIndex, a
        /// null propValue is not rejected up front; it just matches no entry.
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            if (propName.Equals("ModbusMode") && this.ModbusModes.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
            {
                return ModbusModes;
            }
            else if (propName.Equals("BaudRate") && this.BaudRateCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
            {
                return BaudRateCollection;

            }
            else if (propName.Equals("Parity") && this.ParityCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
            {
                return ParityCollection;

            }
            else if (propName.Equals("DataBits") && this.DataBitCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
            {
                return DataBitCollection;

            }
            else if (propName.Equals("StopBits") && this.StopBitCollection.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue)).FirstOrDefault() != null)
            {
                return StopBitCollection;

            }
            return null;
        }

        /// <summary>
        /// A precision of 1 matches the ToFloat(1) that Rate applies.
        /// </summary>
        public int GetPrecision()
        {
            return 1;
        }

        /// <summary>
        /// Locks or unlocks the eight Continuous Record properties together and sets IsEnabled to
        /// the opposite of readOnly. Callers pass true whenever the Peldenor mode is COMMAND, and
        /// the ProtocolMode setter also passes true for any protocol other than PELDENOR.
        /// </summary>
        void SetContinousPropertyReadOnly(bool readOnly)
        {
            if (readOnly)
            {
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Terminator", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Separator", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Rate", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Status", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Reading", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Valley", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Peak", true);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Units", true);
                IsEnabled = false;
            }
            else
            {
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Terminator", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Separator", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Rate", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Status", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Reading", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Valley", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Peak", false);
                PlatinumUIHelper.SetPropertyReadOnly(_dynamicCustomTypeDescriptor, "Units", false);
                IsEnabled = true;
            }

        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
