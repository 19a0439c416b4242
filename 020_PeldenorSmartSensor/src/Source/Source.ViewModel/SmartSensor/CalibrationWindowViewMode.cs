/*
 * Runs the user calibration of one sensor channel by writing command words to a per-sensor trigger
 * register and moving values through calibration registers derived from each parameter's escape
 * code. The constructor picks the sensor and its register base, and it reads the dual-point values
 * when the sensor has more than two calibration parameters. Apply dispatches on
 * SelectedCalibrationType. Each apply path writes 0x800 to the trigger, writes the dirty
 * parameters, writes the start command, then polls until bit 0x1000 clears. Apply and ApplyReset
 * re-initialise the device and then always close the window through the callback.
 */
namespace Peldenor.SmartSensor
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Peldenor.Sensor;
    using Peldenor.Sensor.SmartSensor;
    using Peldenor.Sensor.Utils;
    using Peldenor.UISupport;

    using System.Collections.ObjectModel;

    public class CalibrationWindowViewMode : ConfigurableViewModel
    {
        private SensorConfigureViewModel _scvm;
        private SensorViewModel _sensor;
        /// <summary>
        /// Zero-based sensor position; each sensor's registers sit 128 apart.
        /// </summary>
        private int _sensorIndex = 0;
        /// <summary>
        /// Trigger register address: 62550 + 128 × sensor index, for example 62678 for index 1.
        /// </summary>
        private ushort _calibrationTrigger;
        /// <summary>
        /// Last command word written to the trigger register, or the status word read back while
        /// polling.
        /// </summary>
        private ushort _calibrationStatus;

        /// <summary>
        /// Supplied by the caller and invoked by Close, so closing is whatever the caller chose.
        /// </summary>
        private Action CloseIt;

        private ObservableCollection<SmartSensorCalibration> _calibrations;
        private SmartSensorCalibration _selectedCalibration;
        private CalibrationType _selectedCalibrationType;
        private Parameter _targetTemperature;
        private Parameter _singlePointTemperature;
        private Parameter _dualLowReading;
        private Parameter _dualHighReading;
        private Parameter _dualLowActual;
        private Parameter _dualHighActual;

        #region properites

        public ObservableCollection<SmartSensorCalibration> Calibrations
        {
            get { return _calibrations; }
            set { SetProperty(ref _calibrations, value); }
        }

        public SmartSensorCalibration SelectedCalibration
        {
            get { return _selectedCalibration; }
            set
            {
                // The setter reads value.Code without a null check, so callers pass a list item.
                SetProperty(ref _selectedCalibration, value);
                SelectedCalibrationType = value.Code;
                Message = string.Empty;        
                
                // cleare the single point input value for single point calibration if the input had changed
                SinglePointTemperature = null;
                TargetTemperature = null;
            }
        }

        public CalibrationType SelectedCalibrationType
        {
            get { return _selectedCalibrationType; }
            set { SetProperty(ref _selectedCalibrationType, value); }
        }

        public Parameter TargetTemperature
        {
            get { return _targetTemperature; }
            set { SetProperty(ref _targetTemperature, value); }
        }

        public Parameter SinglePointTemperature
        {
            get { return _singlePointTemperature; }
            set { SetProperty(ref _singlePointTemperature, value); }
        }

        /// <summary>
        /// Every read marks the parameter dirty through SetParameterDirty, so a value shown by a
        /// binding is treated as changed when ApplyDualPoint writes it.
        /// </summary>
        public Parameter DualLowReading
        {
            get
            {
                _dualLowReading?.SetParameterDirty();
                return _dualLowReading;
            }
            set { SetProperty(ref _dualLowReading, value); }
        }

        public Parameter DualHighReading
        {
            get {
                _dualHighReading?.SetParameterDirty();
                return _dualHighReading;
            }
            set { SetProperty(ref _dualHighReading, value); }
        }

        public Parameter DualLowActual
        {
            get {
                _dualLowActual?.SetParameterDirty();
                return _dualLowActual;
            }
            set { SetProperty(ref _dualLowActual, value); }
        }

        public Parameter DualHighActual
        {
            get {
                _dualHighActual?.SetParameterDirty();
                return _dualHighActual;
            }
            set { SetProperty(ref _dualHighActual, value); }
        }

        public string Title { get; set; }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public Visibility CalibrationListVisible { get; set; }

        public Visibility IRMessageVisible { get; set; }

        #endregion

        /// <summary>
        /// Expects the device's selected configuration to be a SensorConfigureViewModel whose
        /// selected item is a SensorViewModel.
        /// </summary>
        public CalibrationWindowViewMode(DeviceViewModel dvm, Action closeCallback) : base(dvm)
        {
            _scvm = base.DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
            _sensorIndex = _scvm.GetSensorIndex();
            _calibrationTrigger = (ushort)(62550 + _sensorIndex * 128);
            _sensor = _scvm.SelectedConfigurableViewModel as SensorViewModel;
            Calibrations = SmartSensorUIHelper.CreateUserCalibrations(_sensor);
            // Selecting the first calibration sets the initial type and leaves TargetTemperature
            // and SinglePointTemperature null.
            SelectedCalibration = Calibrations[0];
            // Reading the dual-point values writes 0x800 to the device as soon as the window's
            // view model is created.
            if (_sensor._calibrations.Count > 2)
            {
                InitDualPoints();
            }

            // The IR message appears only for the DS measurement type, and the calibration list is
            // hidden when the sensor uses parameter calibration.
            IRMessageVisible = (_sensor.MeasurementType == SmartSensor_Measurement_Types.DS) ? Visibility.Visible : Visibility.Collapsed;
            CalibrationListVisible = _sensor.IsParameterCalibration() ? Visibility.Collapsed : Visibility.Visible;
            // Falls back to the sensor name plus " User Calibration" when no header is set, for
            // example "Probe1 User Calibration".
            Title = string.IsNullOrEmpty(_sensor._calibrationHeader) ? _sensor.Name + " User Calibration" : _sensor._calibrationHeader;
            CloseIt = closeCallback;
        }

        private string _message = string.Empty;

        /// <summary>
        /// Any exception from the device calls shows one error box. The finally block closes the
        /// window whether the apply succeeded, failed or hit an unlisted calibration type.
        /// </summary>
        public async void Apply()
        {
            Message = "Applying calibration.  Please wait...";
            try
            {
                switch (SelectedCalibrationType)
                {
                    case CalibrationType.ICEPoint:
                        await ApplyIcePoint();
                        break;
                    case CalibrationType.TargetTemperature:
                    case CalibrationType.SinglePoint:
                        await ApplySinglePoint(SelectedCalibrationType);
                        break;
                    case CalibrationType.DualPoint:
                        await ApplyDualPoint();
                        break;

                }

                // The success message is set only when the device re-initialises and Init returns
                // true.
                if (_sensor.DeviceVM.Init())
                {
                    Message = "Calibration succeeded";
                }
            }
            catch 
            {
                MessageBox.Show("Calibration failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);                
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Writes command 0x400 and waits one second before reading back. The freshly read
        /// parameter then replaces DualHighReading and is flagged dirty so a later dual-point apply
        /// writes it.
        /// </summary>
        public async Task CaptureHighReading()
        {
            _calibrationStatus = 0x400;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);
            await Task.Delay(1000);
            string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            DualHighReading = this.ReadCalibrationValue(DualHighReading, type);
            DualHighReading.IsDirty = true;
        }

        /// <summary>
        /// Same sequence as CaptureHighReading but with command 0x200, and it fills DualLowReading.
        /// </summary>
        public async Task CaptureLowReading()
        {
            _calibrationStatus = 0x200;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);
            await Task.Delay(1000);
            string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            DualLowReading = this.ReadCalibrationValue(DualLowReading, type);
            DualLowReading.IsDirty = true;
        }


        /// <summary>
        /// Writes command 0x2000 without waiting or polling, then re-initialises the device and
        /// closes the window in every outcome.
        /// </summary>
        public void ApplyReset()
        {
            Message = "Applying calibration.  Please wait...";
            try
            {
                _calibrationStatus = 0x2000;
                base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);
                if (_sensor.DeviceVM.Init())
                {
                    Message = "Calibration succeeded";
                }
            }
            catch
            {
                MessageBox.Show("Calibration failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Close();
            }

        }

        public void Close()
        {
            this.CloseIt();
        }

        #region Single Point

        /// <summary>
        /// Leaves SinglePointTemperature null unless the sensor uses user calibration. It otherwise
        /// takes the first parameter with escape code Temp_AT, or null if there is none.
        /// </summary>
        internal void InitSinglePoint()
        {
            if (_sensor.IsUserCalibration())
            {
                this.SinglePointTemperature = _sensor._calibrations.Where(qq => qq.EscapeCode.Equals(String_Escape_Codes.Temp_AT.ToString())).FirstOrDefault();
            }
        }

        #endregion

        #region Target Temperature

        /// <summary>
        /// Picks the first parameter in list order whose escape code is any of CNST_AV, Temp_AT,
        /// CNST_AU or TRAN_AW. Sensors without parameter calibration keep null.
        /// </summary>
        internal void InitTargetTemperature()
        {
            if (_sensor.IsParameterCalibration())
            {
                this.TargetTemperature = _sensor._calibrations.FirstOrDefault(o =>
                    {
                        if (o.EscapeCode.Equals(String_Escape_Codes.CNST_AV.ToString()) 
                        || (o.EscapeCode.Equals(String_Escape_Codes.Temp_AT.ToString()))
                        || (o.EscapeCode.Equals(String_Escape_Codes.CNST_AU.ToString()))
                        || (o.EscapeCode.Equals(String_Escape_Codes.TRAN_AW.ToString())))
                        {
                            return true;
                        }

                        return false;

                    });
            }
        }

        #endregion

        #region Dual point

        /// <summary>
        /// Maps low reading, low actual, high reading and high actual to Temp_AT, CNST_AU, CNST_AV
        /// and TRAN_AW. If any lookup finds nothing, ReadCalibrationValue throws
        /// ArgumentNullException.
        /// </summary>
        internal void InitDualPoints()
        {
            this.DualLowReading = _sensor._calibrations.FirstOrDefault(o => o.EscapeCode.Equals(String_Escape_Codes.Temp_AT.ToString()));
            this.DualLowActual = _sensor._calibrations.FirstOrDefault(o => o.EscapeCode.Equals(String_Escape_Codes.CNST_AU.ToString()));
            this.DualHighReading = _sensor._calibrations.FirstOrDefault(o => o.EscapeCode.Equals(String_Escape_Codes.CNST_AV.ToString()));
            this.DualHighActual = _sensor._calibrations.FirstOrDefault(o => o.EscapeCode.Equals(String_Escape_Codes.TRAN_AW.ToString()));

            // Command 0x800 is written before the four values are read back.
            _calibrationStatus = 0x800;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            // ReadCalibrationValue returns a new Parameter object, so each property is reassigned
            // with the result.
            this.DualLowActual = this.ReadCalibrationValue(this.DualLowActual, type);
            this.DualLowReading = this.ReadCalibrationValue(this.DualLowReading, type);
            this.DualHighActual = this.ReadCalibrationValue(this.DualHighActual, type);
            this.DualHighReading = this.ReadCalibrationValue(this.DualHighReading, type);
        }

        #endregion

        #region Private

        /// <summary>
        /// Writes no values, only 0x800 followed by the start command 0x100, and then polls.
        /// </summary>
        private async Task ApplyIcePoint()
        {
            _calibrationStatus = 0x800;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            _calibrationStatus = 0x100;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            // Polls at most 10 times, 250 ms apart, so it gives up after about 2.5 s. It returns
            // silently even if bit 0x1000 is still set.
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(250);
                base.DeviceVM.Proxy.Read(_calibrationTrigger, out _calibrationStatus);
                if ((_calibrationStatus & 0x1000) == 0)
                    break;
            }
        }

        /// <summary>
        /// Same command sequence as ApplyIcePoint, with one parameter value written between 0x800
        /// and 0x100.
        /// </summary>
        private async Task ApplySinglePoint(CalibrationType calType)
        {
            _calibrationStatus = 0x800;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            switch (calType) 
            {
                case CalibrationType.TargetTemperature:
                    // Target temperature always converts with the measurement type "Temperature".
                    // Single point uses the type found from the sensor's units.
                    WriteCalibrationValue(TargetTemperature, "Temperature"); 
                    break;
                case CalibrationType.SinglePoint:
                    string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
                    WriteCalibrationValue(SinglePointTemperature, type);
                    break;
            }

            _calibrationStatus = 0x100;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(250);
                base.DeviceVM.Proxy.Read(_calibrationTrigger, out _calibrationStatus);
                if ((_calibrationStatus & 0x1000) == 0)
                    break;
            }
        }

        private async Task ApplyDualPoint()
        {
            _calibrationStatus = 0x800;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            WriteCalibrationValue(DualLowReading, type);
            WriteCalibrationValue(DualLowActual, type);
            WriteCalibrationValue(DualHighReading, type);
            WriteCalibrationValue(DualHighActual, type);

            // 0x900 is the two bits 0x800 and 0x100 written together as the start command for dual
            // point.
            _calibrationStatus = 0x900;
            base.DeviceVM.Proxy.Write(_calibrationTrigger, _calibrationStatus);

            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(250);
                base.DeviceVM.Proxy.Read(_calibrationTrigger, out _calibrationStatus);
                if ((_calibrationStatus & 0x1000) == 0)
                    break;
            }
        }

        /// <summary>
        /// Throws on a null parameter. Writes nothing when the parameter is not dirty or when its
        /// escape code does not parse as String_Escape_Codes.
        /// </summary>
        private void WriteCalibrationValue(Parameter parameter, string type)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (!parameter.IsDirty)
                return;

            String_Escape_Codes escapeCode;
            ushort register;
            float writeValue = -1;

            if (Enum.TryParse(parameter.EscapeCode, out escapeCode))
            {
                // Low three bits of the escape code × 8, plus 62560, plus 128 × sensor index. For
                // example, low bits 3 at index 0 give 24 + 62560 = 62584.
                register = (ushort)((((ushort)escapeCode & 0x7) * 8) + 62560 + _sensorIndex * 128);
                // With a global unit found, the displayed value is converted from the user's
                // selected unit for this type to the standard unit; otherwise it is written as
                // shown.
                writeValue = _sensor.FoundGlobalSensorUnit?
                    MeasurementUtil.Instance.ConvertToStandard(parameter.FormattedValue, type, PeldenorSFGlobalSettings.Instance.UnitSelections[type])
                    : parameter.FormattedValue;
                base.DeviceVM.Proxy.Write(register, writeValue);
            }
        }

        /// <summary>
        /// Reads the parameter's value, min, max and step from the device, converts them to display
        /// units and returns a new Parameter. If the escape code does not parse, the same object
        /// comes back unchanged.
        /// </summary>
        private Parameter ReadCalibrationValue(Parameter parameter, string type)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            String_Escape_Codes escapeCode;
            ushort register;
            float readValue = -1;
            if (Enum.TryParse(parameter.EscapeCode, out escapeCode))
            {
                // Same address rule as WriteCalibrationValue: the value is at the base, and min,
                // max and step are at +2, +4 and +6.
                register = (ushort)((((ushort)escapeCode & 0x7) * 8) + 62560 + _sensorIndex * 128);

                // min value
                base.DeviceVM.Proxy.Read((register + 2), out readValue);
                parameter.Min = readValue;

                // max value
                base.DeviceVM.Proxy.Read((register + 4), out readValue);
                parameter.Max = readValue;

                // step
                base.DeviceVM.Proxy.Read((register + 6), out readValue);
                parameter.Step = readValue;

                // The value is read last, after the limits have been stored on the original
                // parameter.
                base.DeviceVM.Proxy.Read(register, out readValue);

                // NaN in min, max or value becomes 0; step is passed on as read.
                if (float.IsNaN(parameter.Max))
                {
                    parameter.Max = 0;
                }

                if (float.IsNaN(parameter.Min))
                {
                    parameter.Min = 0;
                }

                if (float.IsNaN(readValue))
                {
                    readValue = 0;
                }

                Parameter param = ParameterFactory.Create(
                        parameter.NonBrowsableName,
                        parameter.Name,
                        readValue,
                        parameter.Min,
                        parameter.Max,
                        parameter.Step,
                        parameter.EscapeCode);

                // Without a global unit, values are only rounded to ipsoPrecision digits, for
                // example 12.3456 with precision 2 gives 12.35.
                param.Min = _sensor.FoundGlobalSensorUnit?
                    MeasurementUtil.Instance.ConvertToSpecified(param.Min, _sensor.ipsoPrecision, type, PeldenorSFGlobalSettings.Instance.UnitSelections[type]) 
                    :(float)Math.Round(param.Min, _sensor.ipsoPrecision);
                param.Max = _sensor.FoundGlobalSensorUnit ?
                    MeasurementUtil.Instance.ConvertToSpecified(param.Max, _sensor.ipsoPrecision, type, PeldenorSFGlobalSettings.Instance.UnitSelections[type])
                    : (float)Math.Round(param.Max, _sensor.ipsoPrecision);
                param.FormattedValue = _sensor.FoundGlobalSensorUnit ?
                    MeasurementUtil.Instance.ConvertToSpecified(param.Value, _sensor.ipsoPrecision, type, PeldenorSFGlobalSettings.Instance.UnitSelections[type])
                    : (float)Math.Round(param.Value, _sensor.ipsoPrecision);
                // Value is set to the converted display value, so later writes convert back from
                // it.
                param.Value = param.FormattedValue;
                param.ParameterValueLimitChecked();
                // Logs the value read through the error log for every read.
                DeviceVM.UILogger.LogError("ReadCalibrationValue", string.Format("{0} at {1} value read: {2}", param.Name, register, param.Value));
                return param;
            }

            return parameter;
        }
        #endregion
    }
}
