/*
 * Edits the serial and addressing settings of the device's interface. The constructor works out
 * the interface type and, only for IF_002, shows the port settings and loads them from the
 * SERIAL_CONFIG, MODBUS_ADDRESS and MODBUS_ADDR_RANGE registers. Save packs the selected indexes
 * back into SERIAL_CONFIG, writes the address, and closes only if no write failed. Factory reset
 * sets one bit in SYSTEM_CONTROL after a confirmation prompt. ErrorMessage carries failures
 * between these steps and is cleared at the start of each action.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Linq;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    public class ConnectionWindowViewModel : ConfigurableViewModel
    {
        private Action CloseIt;
        private SmartSensorDeviceViewModel _ssvm;
        private Interface_Device_Type _interfaceType;
        private string _errorMessage = string.Empty;

        // BaudRates
        public ObservableObjects BaudRateCollection { get { return SmartSensorUIHelper.CreateSmartInterfaceBaudRates(); } }
        /// <summary>
        /// These collection getters call their helper on every read rather than caching a result.
        /// </summary>
        public ObservableObjects ParityCollection { get { return SmartSensorUIHelper.CreateSmartInterfaceParity(); } }
        public ObservableObjects DataBitCollection { get { return SmartSensorUIHelper.CreateSmartInterfaceDataBits(); } }
        public ObservableObjects StopBiteCollection { get { return SmartSensorUIHelper.CreateSmartInterfaceStopBits(); } }

        /// <summary>
        /// ToList builds a new list on each read.
        /// </summary>
        public System.Collections.Generic.IList<string> EndAddressCollection { get { return Predefinitions.DefaultEndPoints.ToList(); } }

        public System.Collections.Generic.IList<string> AddressRange { get { return Predefinitions.AddressRange.ToList(); } }


        private int _selectedBaudRateIndex;
        public int SelectedBaudRateIndex
        {
            get
            {
                return _selectedBaudRateIndex;
            }

            set
            {
                SetProperty(ref _selectedBaudRateIndex, value);
            }
        }

        private int _selectedParityIndex;
        public int SelectedParityIndex
        {
            get
            {
                return _selectedParityIndex;
            }

            set
            {
                SetProperty(ref _selectedParityIndex, value);
            }
        }

        private int _selectedDataBitIndex;
        public int SelectedDataBitIndex
        {
            get
            {
                return _selectedDataBitIndex;
            }

            set
            {
                SetProperty(ref _selectedDataBitIndex, value);
            }
        }

        private int _selectedStopBitIndex;
        public int SelectedStopBitIndex
        {
            get
            {
                return _selectedStopBitIndex;
            }

            set
            {
                SetProperty(ref _selectedStopBitIndex, value);
            }
        }

        private string _selectedEndAddress;
        public string SelectedEndAddress
        {
            get
            {
                return _selectedEndAddress;
            }

            set
            {
                SetProperty(ref _selectedEndAddress, value);
            }
        }

        private string _selectedAddressRange;
        public string SelectedAddressRange
        {
            get
            {
                return _selectedAddressRange;
            }

            set
            {
                SetProperty(ref _selectedAddressRange, value);
            }
        }

        #region Comport Visbility

        /// <summary>
        /// Decides whether the port settings are read at construction and written on Save.
        /// </summary>
        private bool _comportVisible;
        public bool ComportVisible
        {
            get { return _comportVisible; }
            set { SetProperty(ref _comportVisible, value); }
        }

        private bool _enableRequiredAuthentication;
        public bool EnableRequiredAuthentication
        {
            get { return _enableRequiredAuthentication; }
            set { SetProperty(ref _enableRequiredAuthentication, value); }
        }

        private bool _enableRequiredPassword;
        public bool EnableRequiredPassword
        {
            get { return _enableRequiredPassword; }
            set { SetProperty(ref _enableRequiredPassword, value); }
        }

        private bool _enableAutoResetPassword;
        public bool EnableAutoResetPassword
        {
            get { return _enableAutoResetPassword; }
            set { SetProperty(ref _enableAutoResetPassword, value); }
        }
        #endregion

        /// <summary>
        /// Displays error/success messages
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public ConnectionWindowViewModel(DeviceViewModel vm, Action closeCallback) : base(vm)
        {
            CloseIt = closeCallback;
            _ssvm = vm as SmartSensorDeviceViewModel;
            // The interface type comes from the device view model's IFType; _ssvm is null if the
            // device is not a SmartSensorDeviceViewModel, and this line would then throw.
            _interfaceType = SmartSensorUIHelper.SupportedInterfaceDevices(_ssvm.IFType);
            if (_interfaceType == Interface_Device_Type.IF_002)
                ComportVisible = true;
            if (ComportVisible)
                ReadInterfaceDeviceComport();
        }

        public void ConnectionFactoryReset()
        {
            ClearError();
            // No is the default button, so the reset only happens on an explicit Yes.
            var answer = MessageBox.Show("Device interface will be reset to factory defaults.  All user settings will be lost.  \r\nDo you wish to continue?",
                                         "Stop", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            if (answer == MessageBoxResult.Yes)
            {
                ushort temp;
                // Read-modify-write: the current SYSTEM_CONTROL value is read and only the
                // FACTORY_RESET bit is ORed in, so other bits are kept.
                DeviceVM.Proxy.Read(SS_Interface_Registers.SYSTEM_CONTROL, out temp);
                temp |= (ushort)SS_Interface_System_Control.FACTORY_RESET;
                // Write returns non-zero on failure, which leaves the window open with a message;
                // on success it closes.
                if (DeviceVM.Proxy.Write(SS_Interface_Registers.SYSTEM_CONTROL, temp) != 0)
                    ErrorMessage = "Device interface reset failed";
                else
                    CloseIt();
            }
        }

        public void Save()
        {
            // Clearing first keeps a message from an earlier attempt from blocking this Save.
            ClearError();
            if (ComportVisible)
                WriteInterfaceDeviceComport();
            // The window stays open whenever a write set ErrorMessage.
            if (string.IsNullOrEmpty(ErrorMessage))
                CloseIt();
        }

        public void Close()
        {
            CloseIt();
        }

        private void ReadInterfaceDeviceComport()
        {
            ushort temp;
            // Read Com Port 1 Configuration
            DeviceVM.Proxy.Read(SS_Interface_Registers.SERIAL_CONFIG, out temp);

            // for simplicity just read int the values.
            var baudValue = temp & 0x03;
            // Bits 0-1 give the baud index, 2-3 parity and bit 4 stop bits. For 0x25, baud is 1,
            // parity 1 and stop 0. The backing fields are set directly, so no change notification
            // is raised for these indexes.
            _selectedBaudRateIndex = baudValue;

            baudValue = (temp >> 2) & 0x03;
            _selectedParityIndex = baudValue;

            baudValue = (temp >> 4) & 0x01;
            _selectedStopBitIndex = baudValue;

            baudValue = (temp >> 5) & 0x01;
            // The data-bit index is set to 0 whatever bit 5 holds, matching the write side, which
            // always sets bit 5.
            _selectedDataBitIndex = 0;

            temp = 0;
            DeviceVM.Proxy.Read(SS_Interface_Registers.MODBUS_ADDRESS, out temp);
            // Only the low 8 bits are kept as the address, and only the low 3 bits as the range,
            // both shown as decimal strings.
            temp &= (0xFF);
            SelectedEndAddress = temp.ToString();

            DeviceVM.Proxy.Read(SS_Interface_Registers.MODBUS_ADDR_RANGE, out temp);
            temp &= 0x07;
            SelectedAddressRange = temp.ToString();

        }

        private void WriteInterfaceDeviceComport()
        {
            ushort temp;
            // Write Com Port 1
            var value = SelectedBaudRateIndex;
            // Packs the indexes into the same layout the read uses. Baud 2, parity 1 and stop 1
            // give 2 | 4 | 16 | 32 = 54. Indexes wider than their 2- or 1-bit fields would spill
            // into neighbouring bits.
            value |= (SelectedParityIndex << 2);
            value |= (SelectedStopBitIndex << 4);
            value |= (1 << 5); // 8 data bits always

            temp = ushort.Parse(value.ToString());
            // Both writes are attempted even if the first fails; either failure sets the same
            // message, which stops Save from closing.
            if (DeviceVM.Proxy.Write(SS_Interface_Registers.SERIAL_CONFIG, temp) != 0)
                ErrorMessage = "Device interface settings could not be saved";
            // SelectedEndAddress must be a decimal string, since ushort.Parse throws on null or
            // non-numeric text. The address range is read but never written back here.
            temp = ushort.Parse(SelectedEndAddress);
            if (DeviceVM.Proxy.Write(SS_Interface_Registers.MODBUS_ADDRESS, temp) != 0)
                ErrorMessage = "Device interface settings could not be saved";
        }

        private void ClearError()
        {
            ErrorMessage = string.Empty;
        }
    }
}
