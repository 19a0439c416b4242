/*
 * Reads the smart interface's serial settings from three packed registers into combo-box indexes
 * and writes the user's choices back. The constructor unpacks register 61428 into baud, parity and
 * stop-bit indexes and masks 61429 and 61430 into the end-address and address-range strings. Save
 * repacks the indexes into 61428 and the end address into 61429, then closes.
 * ConnectionFactoryReset sets bit 0x0200 in 61425 after confirmation.
 */
namespace Peldenor.SmartSensor
{
    using System;
    using System.Linq;
    using Peldenor.Sensor;
    using Peldenor.Sensor.SmartSensor;
    using Peldenor.UISupport;

    using System.Collections.Generic;
    using Predefinitions = Peldenor.UISupport.Predefinitions;

    /// <summary>
    /// ViewModel for Connection window. 
    /// 
    /// </summary>
    public class ConnectionWindowViewModel : ConfigurableViewModel
    {
        private Action CloseIt;

        private int _selectedBaudRateIndex;
        private int _selectedParityIndex;
        private int _selectedDataBitIndex;
        private int _selectedStopBitIndex;
        private string _selectedEndAddress;
        private string _selectedAddressRange;

        #region properites
        /// <summary>
        /// Each read builds a new collection through SmartSensorUIHelper rather than caching one.
        /// </summary>
        public ObservableObjects BaudRateCollection
        {
            get { return SmartSensorUIHelper.CreateSmartInterfaceBaudRates(); }
        }

        public ObservableObjects ParityCollection
        {
            get { return SmartSensorUIHelper.CreateSmartInterfaceParity(); }
        }

        public ObservableObjects DataBitCollection
        {
            get { return SmartSensorUIHelper.CreateSmartInterfaceDataBits(); }
        }

        public ObservableObjects StopBiteCollection
        {
            get { return SmartSensorUIHelper.CreateSmartInterfaceStopBits(); }
        }

        public IList<string> EndAddressCollection
        {
            get { return Predefinitions.DefaultEndPoints.ToList(); }
        }

        public IList<string> AddressRange
        {
            get { return Predefinitions.AddressRange.ToList(); }
        }

        public int SelectedBaudRateIndex
        {
            get { return _selectedBaudRateIndex; }
            set { SetProperty(ref _selectedBaudRateIndex, value); }
        }

        public int SelectedParityIndex
        {
            get { return _selectedParityIndex; }
            set { SetProperty(ref _selectedParityIndex, value); }
        }

        public int SelectedDataBitIndex
        {
            get { return _selectedDataBitIndex; }
            set { SetProperty(ref _selectedDataBitIndex, value); }
        }

        public int SelectedStopBitIndex
        {
            get { return _selectedStopBitIndex; }
            set { SetProperty(ref _selectedStopBitIndex, value); }
        }

        public string SelectedEndAddress
        {
            get { return _selectedEndAddress; }
            set { SetProperty(ref _selectedEndAddress, value); }
        }

        public string SelectedAddressRange
        {
            get { return _selectedAddressRange; }
            set { SetProperty(ref _selectedAddressRange, value); }
        } 

        #endregion


        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                SetProperty<string>(ref _errorMessage, value);
            }
        }

        private string _errorMessage = string.Empty;


        /// <summary>
        /// Constructor of ConnectionWindowViewModel
        /// </summary>
        /// <param name="vm">DeviceView Model</param>
        /// <param name="closeCallback">Invoked to close the window</param>
        public ConnectionWindowViewModel( DeviceViewModel vm, Action closeCallback) : base(vm)
        {
            CloseIt = closeCallback;

            ushort register_value;
            // Register 61428 packs baud in bits 0–1, parity in bits 2–3 and stop bits in bit 4.
            // For example, 0x16 gives baud 2, parity 1 and stop bits 1.
            base.DeviceVM.Proxy.Read<SS_Interface_Registers,ushort>((SS_Interface_Registers)61428, out register_value);

            int value_selected = register_value & 0x0003; // 61428
            _selectedBaudRateIndex = value_selected;
            value_selected = (register_value & 0x000C) >> 2;
            _selectedParityIndex = value_selected;
            value_selected = (register_value & 0x0010) >> 4;
            _selectedStopBitIndex = value_selected;
            // The data-bit index is not read from the device and always starts at 0.
            _selectedDataBitIndex = 0;

            base.DeviceVM.Proxy.Read<SS_Interface_Registers, ushort>((SS_Interface_Registers)61429, out register_value); // 61429

            // Only the low byte is kept, for example 0x1234 becomes "52".
            register_value = (ushort)(register_value & 0x00FF);
            SelectedEndAddress = register_value.ToString();

            base.DeviceVM.Proxy.Read<SS_Interface_Registers, ushort>((SS_Interface_Registers)61430, out register_value); // 61430
            // Only the low three bits give the address range, 0 to 7.
            register_value = (ushort)(register_value & 0x0007);
            SelectedAddressRange = register_value.ToString();
        }


        /// <summary>
        /// Reset connection to default when "Factory Reset button" pressed
        /// </summary>
        public void ConnectionFactoryReset()
        {
            ClearError();
            // Nothing is read or written unless the user answers Yes.
            if (System.Windows.MessageBox.Show("Device interface will be reset to factory defaults.  All user settings will be lost.  \r\nDo you wish to continue?", "Stop", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                == System.Windows.MessageBoxResult.Yes)
            {
                ushort register_value;
                base.DeviceVM.Proxy.Read<SS_Interface_Registers, ushort>((SS_Interface_Registers)61425, out register_value);
                // Read-modify-write keeps the register's other bits and sets only 0x0200.
                register_value = (ushort)(register_value | 0x0200);
                // A zero result from Write counts as success and closes the window; any other
                // result keeps it open with an error.
                if (base.DeviceVM.Proxy.Write<SS_Interface_Registers,ushort>((SS_Interface_Registers)61425, register_value) == 0)
                {
                    CloseIt();
                }
                else
                {
                    ErrorMessage = "Device interface reset failed";
                }
            }
        }


        /// <summary>
        /// Write connection values contained in ViewModel to Registers
        /// </summary>
        public void Save()
        {
            ClearError();
            ushort register_value;
            int SelectedBaudRate = this.SelectedBaudRateIndex;
            // Packs the indexes back in the layout the constructor reads: for example, baud 2,
            // parity 1 and stop 1 give 2 | 4 | 16 = 22.
            SelectedBaudRate = SelectedBaudRate | this.SelectedParityIndex <<2;
            SelectedBaudRate = SelectedBaudRate | this.SelectedStopBitIndex <<4;
            // Bit 0x0020 is always set on save, so the example writes 54.
            SelectedBaudRate = SelectedBaudRate | 0x0020;
            // Converts the packed int to ushort by parsing its decimal text.
            register_value = ushort.Parse(SelectedBaudRate.ToString());
            base.DeviceVM.Proxy.Write<SS_Interface_Registers, ushort>((SS_Interface_Registers)61428, register_value);

            // SelectedEndAddress must hold decimal text that fits a ushort. The address range is
            // not written back.
            register_value = ushort.Parse(this.SelectedEndAddress);
            base.DeviceVM.Proxy.Write<SS_Interface_Registers, ushort>((SS_Interface_Registers)61429, register_value);

            // The window closes even though the write results are not checked.
            CloseIt();
        }

        public void Close()
        {
            this.CloseIt();
        }

        private void ClearError()
        {
            ErrorMessage = string.Empty;
        }
    }
}
