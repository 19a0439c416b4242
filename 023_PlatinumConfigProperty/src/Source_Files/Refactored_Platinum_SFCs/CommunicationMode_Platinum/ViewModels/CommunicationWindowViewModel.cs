/*
 * Builds the view model behind the communication window. It reads PROTECTED_REGISTERS and the
 * proxy's connection type to decide which of the USB, Ethernet and Serial sections stay enabled.
 * It then creates one settings object per channel at offsets 0, 1 and 2. The enable flags start
 * true and the constructor only clears them, so the lock bits and the connection type add up.
 * Close forwards to the callback given at construction.
 */
using System;
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    public class CommunicationWindowViewModel : ConfigurableViewModel
    {
        private Action CloseIt;

        private bool _isUsbComm = true;
        private bool _isEthernetComm = true;
        private bool _isSerialComm = true;

        #region Constructor

        public CommunicationWindowViewModel(DeviceViewModel dvm, Action closeCallback)
            : base(dvm)
        {
            this.CloseIt = closeCallback;
            uint isProtected;
            dvm.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.PROTECTED_REGISTERS, out isProtected);
            // A clear bit means locked: if bit 0x00200000 is 0, Ethernet is disabled, and if bit
            // 0x00400000 is 0, Serial is disabled. Example: a register value of 0x00200000 keeps
            // Ethernet but disables Serial.
            bool swLock = (isProtected & 0x00200000) == 0x0;
            bool hwLock = (isProtected & 0x00400000) == 0x0;

            if (swLock)
                ISEthernetComm = false;

            if (hwLock)
                ISSerialComm = false;

            // A USB connection also disables Ethernet, RS232 and TCP disable Serial, and any other
            // connection type changes nothing.
            switch (dvm.Proxy.CommType)
            {
                case Sensor.ConnectionType.USB:
                    ISEthernetComm = false;
                    break;
                case Sensor.ConnectionType.RS232:
                case Sensor.ConnectionType.TCP:
                    ISSerialComm = false;
                    break;
            }

            // Offsets 0, 1 and 2 give register blocks starting at 0x600, 0x620 and 0x640.
            USBComm = new CommunicationSettings(dvm, 0, "USB Comm");
            EthernetComm = new CommunicationSettings(dvm, 1, "Ethernet Comm");
            SerialComm = new SerialCommunicationSetting(dvm, 2, "Serial Comm");
        }

        #endregion

        /// <summary>
        /// Throws NullReferenceException if the constructor was given a null callback.
        /// </summary>
        public void Close()
        {
            CloseIt();
        }

        private CommunicationSettings _usbComm;
        public CommunicationSettings USBComm
        {
            get { return _usbComm; }
            set
            {
                SetProperty(ref _usbComm, value);
            }

        }

        private CommunicationSettings _ethernetComm;
        public CommunicationSettings EthernetComm
        {
            get { return _ethernetComm; }
            set
            {
                SetProperty(ref _ethernetComm, value);
            }
        }

        private SerialCommunicationSetting _serialComm;
        public SerialCommunicationSetting SerialComm
        {
            get { return _serialComm; }
            set
            {
                SetProperty(ref _serialComm, value);
            }
        }


        public bool ISUSBComm
        {
            get { return _isUsbComm; }
            set
            {
                SetProperty(ref _isUsbComm, value);
            }
        }

        public bool ISEthernetComm
        {
            get { return _isEthernetComm; }
            set
            {
                SetProperty(ref _isEthernetComm, value);
            }
        }

        public bool ISSerialComm
        {
            get { return _isSerialComm; }
            set
            {
                SetProperty(ref _isSerialComm, value);
            }
        }

    }
}
