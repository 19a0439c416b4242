/*
 * Backs a calibration window that reads the device's current calibration type with its offset and
 * gain, and lets the user change the type or apply a calibration. ReadCalibrations is the shared
 * refresh step: it runs at construction and after each successful write, so the shown type,
 * offset, gain and button visibility come from what the device reports, not from what was just
 * set. Choosing an option writes the type register and clears the entered points, so the Init
 * methods must create fresh Parameters before Apply, SetDualLow or SetDualHigh can write them.
 * Close only invokes the callback passed to the constructor.
 */
using Peldenor.UISupport;
using System;
using System.Windows;

namespace Peldenor.Configuration.Platinum
{
    public class CalibrationWindowViewMode : ConfigurableViewModel
    {
        /// <summary>
        /// Raw TCAL_TYPE register value, also used directly as the index into Calibrations.
        /// </summary>
        internal int CalType;

        private Action CloseIt;

        private ObservableObjects _calibrations;
        public ObservableObjects Calibrations
        {
            get { return _calibrations; }
            set { SetProperty(ref _calibrations, value); }
        }

        private CalibrationOption _selectedCalibration;
        public CalibrationOption SelectedCalibration
        {
            get { return _selectedCalibration; }
            set
            {
                SetProperty(ref _selectedCalibration, value);

                CalibrationType i = CalibrationType.None;
                // If Code names no CalibrationType member, TryParse sets i to the enum's zero
                // value, and that number is what gets written.
                Enum.TryParse<CalibrationType>(value.CalibrationCodeName.Code, out i);
                DeviceVM.Proxy.Write<EnumUserCal, ushort>(EnumUserCal.TCAL_TYPE, (ushort)i);
                Message = string.Empty;
                // Entered points are cleared on every type change, so the matching Init method
                // must run again before the new type's values can be applied.
                SinglePointTemperature = null;
                DualLow = null;
                DualHigh = null;
                // Re-reads the type from the device, which re-selects the option from the register
                // value rather than from value.
                ReadCalibrations();
                SetCalibrationButtonVisible();
            }
        }

        private CalibrationType _selectedCalibrationType;
        public CalibrationType SelectedCalibrationType
        {
            get { return _selectedCalibrationType; }
            set { SetProperty(ref _selectedCalibrationType, value); }
        }

        private Parameter _singlePointTemperature;
        public Parameter SinglePointTemperature
        {
            get { return _singlePointTemperature; }
            set { SetProperty(ref _singlePointTemperature, value); }
        }

        private Parameter _dualLow;
        public Parameter DualLow
        {
            get
            {
                // Every read of DualLow, including the one in SetDualLow, calls SetParameterDirty
                // on the current parameter before returning it.
                _dualLow?.SetParameterDirty();
                return _dualLow;
            }
            set { SetProperty(ref _dualLow, value); }
        }

        private Parameter _dualHigh;
        public Parameter DualHigh
        {
            get {
                _dualHigh?.SetParameterDirty();
                return _dualHigh;
            }
            set { SetProperty(ref _dualHigh, value); }
        }

        private string _offset;
        public string Offset
        {
            get { return _offset; }
            set { SetProperty(ref _offset, value); }
        }

        private string _gain;
        public string Gain
        {
            get { return _gain; }
            set { SetProperty(ref _gain, value); }
        }

        private string _message = string.Empty;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        private Visibility _nonDualCalibrationVisible;

        public Visibility NonDualCalibrationVisible
        {
            get { return _nonDualCalibrationVisible; }
            set { SetProperty(ref _nonDualCalibrationVisible, value); }
        }


        public CalibrationWindowViewMode(DeviceViewModel dvm, Action closeCallback) : base(dvm)
        {
            Calibrations = PlatinumUIHelper.CreateCalibrationOptions();
            ReadCalibrations();
            CloseIt = closeCallback;
        }

        public void SetDualLow()
        {
            if (DualLow != null)
            {
                DeviceVM.Proxy.Write<EnumUserCal, float>(EnumUserCal.SET_TCAL_2_POINT_LOW, DualLow.FormattedValue);
            }
            // Refreshes offset and gain even when DualLow is null and nothing was written.
            ReadCalibrations();
        }

        public void SetDualHigh()
        {
            if (DualHigh != null)
            {
                DeviceVM.Proxy.Write<EnumUserCal, float>(EnumUserCal.SET_TCAL_2_POINT_HIGH, DualHigh.FormattedValue);
            }
            ReadCalibrations();
        }

        public void Apply()
        {
            try
            {
                // Only single-point and ice-point are applied here. The dual-point type goes
                // through SetDualLow and SetDualHigh, and any other type writes nothing but still
                // refreshes and reports success.
                switch (SelectedCalibrationType)
                {
                    case CalibrationType.SinglePoint:
                        // If InitSinglePoint has not run since the last type change,
                        // SinglePointTemperature is null; the resulting exception is caught below
                        // and shown as a failure.
                        DeviceVM.Proxy.Write<EnumUserCal, float>(EnumUserCal.SET_TCAL_1_POINT, SinglePointTemperature.FormattedValue);
                        break;
                    case CalibrationType.ICEPoint:
                        DeviceVM.Proxy.Write<EnumUserCal, ushort>(EnumUserCal.SET_ICE_POINT, 1);
                        break;
                    default:
                        break;
                }
                ReadCalibrations();
                Message = "Calibration is applied";
            }
            catch
            {
                // Any exception from the writes or from ReadCalibrations ends here, and Message is
                // left unchanged.
                MessageBox.Show("Calibration failed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void Close()
        {
            CloseIt();
        }

        private void ReadCalibrations()
        {
            ushort rawData;
            DeviceVM.Proxy.Read<EnumUserCal, ushort>(EnumUserCal.TCAL_TYPE, out rawData, 2);
            CalType = rawData;

            float readout;
            // Register values 1, 2 and 3 choose which offset and gain registers are read; any
            // other value leaves Offset and Gain as they were. For example, 2 reads both the
            // two-point offset and gain, 1 fixes Gain at "1", and 3 shows "NA".
            switch (CalType)
            {
                case 1:
                    DeviceVM.Proxy.Read<EnumUserCal, float>(EnumUserCal.TCAL_1_POINT_OFFSET, out readout);
                    Offset = readout.ToString();
                    Gain = "1";
                    break;
                case 2:
                    DeviceVM.Proxy.Read<EnumUserCal, float>(EnumUserCal.TCAL_2_POINT_OFFSET, out readout);
                    Offset = readout.ToString();
                    DeviceVM.Proxy.Read<EnumUserCal, float>(EnumUserCal.TCAL_2_POINT_GAIN, out readout);
                    Gain = readout.ToString();
                    break;
                case 3:
                    DeviceVM.Proxy.Read<EnumUserCal, float>(EnumUserCal.TCAL_ICE_POINT_OFFSET, out readout);
                    Offset = readout.ToString();
                    Gain = "NA";
                    break;
            }

            // Assigns the field, not the property, so the SelectedCalibration setter does not
            // write the type back and call ReadCalibrations again. The option list must hold a
            // CalibrationOption at index CalType; otherwise the as cast yields null and the next
            // line throws.
            _selectedCalibration = Calibrations[CalType] as CalibrationOption;
            _selectedCalibration.IsSelected = true;
            CalibrationType i = CalibrationType.None;
            Enum.TryParse<CalibrationType>(_selectedCalibration.CalibrationCodeName.Code, out i);
            SelectedCalibrationType = i;
            SetCalibrationButtonVisible();
        }

        internal void InitSinglePoint()
        {
            // Each Init creates a fresh parameter limited to -9999 through 0xffff (65535) in steps
            // of 1, replacing any value entered earlier.
            SinglePointTemperature = new Parameter
            {
                Name = CalibrationType.SinglePoint.ToString(),
                Min = -9999,
                Max = 0xffff,
                Step = 1
            };
        }

        internal void InitDualLowPoint()
        {
            DualLow = new Parameter
            {
                Name = CalibrationType.DualPoint.ToString() + "_Low",
                Min = -9999,
                Max = 0xffff,
                Step = 1
            };
        }

        internal void InitDualHighPoint()
        {
            DualHigh = new Parameter
            {
                Name = CalibrationType.DualPoint.ToString() + "_High",
                Min = -9999,
                Max = 0xffff,
                Step = 1
            };
        }

        private void SetCalibrationButtonVisible()
        {
            // Only the dual-point type collapses the non-dual controls; every other type, None
            // included, shows them.
            if (SelectedCalibrationType == CalibrationType.DualPoint)
            {
                NonDualCalibrationVisible = Visibility.Collapsed;
            }
            else
            {
                NonDualCalibrationVisible = Visibility.Visible;
            }
        }
    }
}
