/*
 * Runs a sensor's user-calibration dialog by reading and writing device registers through
 * DeviceVM.Proxy. The constructor finds the selected sensor and works out a per-sensor trigger
 * register. It builds the calibration choices and, for sensors with more than two calibration
 * parameters, loads the four dual-point values. Apply writes Perform to the trigger, then writes
 * the edited values to per-parameter registers. Close(false) then writes a follow-up state, polls
 * the Busy bit, reinitialises the device and closes the window. _calibrationStatus is shared by
 * every step and holds the last state written or read back.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Peldenor.Sensor.Utils;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Used to describe the calibration state machine.
    /// </summary>
    public enum CalibrationState : ushort
    {
        Off                             = 0x0000,
        CalibrationMode                 = 0x0100,
        Perform                         = 0x0800,
        /// <summary>
        /// Values are written whole to the trigger register, and the dual-point ones combine bits.
        /// 0x0900 is Perform 0x0800 plus CalibrationMode 0x0100, and 0x0A00 and 0x0C00 add 0x0200
        /// and 0x0400 to Perform.
        /// </summary>
        DualPointPerform                = 0x0900,
        DualPointCalibrationLowPending  = 0x0A00,
        DualPointCalibrationHighPending = 0x0C00,
        /// <summary>
        /// Only this value is tested as a single bit: ResetCalibrationMode keeps waiting while
        /// 0x1000 is set in the value read back.
        /// </summary>
        Busy                            = 0x1000,
        ResetCalibrationToDefault       = 0x2000,
    }
    /// <summary>
    /// View model for the calibration window. It works on one sensor of the device selected in
    /// DeviceVM and closes the window through the callback given to the constructor.
    /// </summary>
    public class CalibrationWindowViewMode : ConfigurableViewModel
    {
        private SensorConfigureViewModel _scvm;
        private SensorViewModel _sensor;
        private int _sensorIndex;
        private ushort _calibrationTrigger;   // It is the CalibrationStateMachine control register
        /// <summary>
        /// Last state written to, or read back from, the trigger register; each apply, capture and
        /// poll step overwrites it.
        /// </summary>
        private ushort _calibrationStatus;
        private Action CloseIt;
        private ObservableCollection<SmartSensorCalibration> _calibrations;
        private SmartSensorCalibration _selectedCalibration;
        private CalibrationType _selectedCalibrationType;
        private Parameter _targetTemperature;
        private Parameter _singlePointTemperature;
        /// <summary>
        /// The four dual-point parameters are loaded by InitDualPoints from USER_CALIBRATE_0 to _3.
        /// ReadCalibrationValue replaces each of them with a new Parameter object.
        /// </summary>
        private Parameter _dualLowReading;
        private Parameter _dualHighReading;
        private Parameter _dualLowActual;
        private Parameter _dualHighActual;

        public ObservableCollection<SmartSensorCalibration> Calibrations
        {
            get { return _calibrations; }
            set { SetProperty(ref _calibrations, value); }
        }

        public SmartSensorCalibration SelectedCalibration
        {
            get
            {
                return _selectedCalibration;
            }
            set
            {
                // Changing the choice copies its Code into SelectedCalibrationType, which Apply
                // switches on. It also clears any message and sets the single-point and target
                // values to null, so both stay null after a selection until they are loaded again.
                SetProperty(ref _selectedCalibration, value);
                SelectedCalibrationType = value.Code;
                Message = string.Empty;
                // Reset user calibration fields
                SinglePointTemperature = null;
                TargetTemperature = null;
            }
        }

        public CalibrationType SelectedCalibrationType
        {
            get
            {
                return _selectedCalibrationType;
            }
            set
            {
                SetProperty(ref _selectedCalibrationType, value);
            }
        }

        public Parameter TargetTemperature
        {
            get
            {
                // Every read through this getter calls SetParameterDirty on the stored parameter,
                // so a binding that reads it also changes it. WriteCalibrationValue skips
                // parameters whose IsDirty is false. The other five Parameter getters follow the
                // same pattern.
                if (_targetTemperature != null)
                    _targetTemperature.SetParameterDirty();
                return _targetTemperature;
            }
            set
            {
                SetProperty(ref _targetTemperature, value);
            }
        }

        public Parameter SinglePointTemperature
        {
            get
            {
                if (_singlePointTemperature != null)
                    _singlePointTemperature.SetParameterDirty();
                return _singlePointTemperature;
            }
            set
            {
                SetProperty(ref _singlePointTemperature, value);
            }
        }

        public Parameter DualLowReading
        {
            get
            {
                if (_dualLowReading != null)
                    _dualLowReading.SetParameterDirty();
                return _dualLowReading;
            }
            set
            {
                SetProperty(ref _dualLowReading, value);
            }
        }

        public Parameter DualHighReading
        {
            get
            {
                if (_dualHighReading != null)
                    _dualHighReading.SetParameterDirty();
                return _dualHighReading;
            }
            set
            {
                SetProperty(ref _dualHighReading, value);
            }
        }

        public Parameter DualLowActual
        {
            get
            {
                if (_dualLowActual != null)
                    _dualLowActual.SetParameterDirty();
                return _dualLowActual;
            }
            set
            {
                SetProperty(ref _dualLowActual, value);
            }
        }

        public Parameter DualHighActual
        {
            get
            {
                if (_dualHighActual != null)
                    _dualHighActual.SetParameterDirty();
                return _dualHighActual;
            }
            set
            {
                SetProperty(ref _dualHighActual, value);
            }
        }

        private string _message = string.Empty;
        public string Title { get; set; }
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

        public Visibility CalibrationListVisible { get; set; }
        public Visibility IRMessageVisible { get; set; }

        /// <summary>
        /// Read only by ApplyDualPoint in DualPointOptions mode. When true, the high actual point
        /// is written as a copy of the low actual point and the high reading is not written.
        /// </summary>
        private bool _dual_IsSingleCalibration = true;
        public bool Dual_IsSingleCalibration
        {
            get { return _dual_IsSingleCalibration; }
            set { SetProperty(ref _dual_IsSingleCalibration, value); }
        }

        public CalibrationWindowViewMode(DeviceViewModel dvm, Action closeCallback) : base(dvm)
        {
            // The as casts give null when the selected view models are of other types, and the
            // following dereference then throws; both the selected configuration and its selected
            // item must be sensor view models.
            _scvm = DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
            _sensorIndex = _scvm.GetSensorIndex();
            // Trigger registers for successive sensors are 128 addresses apart: index 0 gives
            // 62550, and index 2 gives 62550 + 256 = 62806.
            _calibrationTrigger = (ushort)(62550 + (_sensorIndex << 7));
            _sensor = _scvm.SelectedConfigurableViewModel as SensorViewModel;
            Calibrations = SmartSensorUIHelper.CreateUserCalibrations(_sensor);
            // When MeasurementType is TC and the range type is "b" in any letter case, the
            // ICEPoint choice is unselected and disabled. The second entry is selected instead if
            // there is one; with only one entry nothing is selected here.
            if ((_sensor.MeasurementType == SmartSensor_Measurement_Types.TC) && (_sensor.SensorRangeType.ToLower().Equals("b")))
            {
                SmartSensorCalibration ss = Calibrations.Where(qq => qq.Code.Equals(CalibrationType.ICEPoint)).FirstOrDefault();
                ss.Selected = false;
                ss.Enabled = false;
                if (Calibrations.Count > 1)
                {
                    Calibrations[1].Selected = true;
                    SelectedCalibration = Calibrations[1];
                }
            }
            else
                SelectedCalibration = Calibrations[0];
            // More than two calibration parameters is taken as dual-point calibration.
            // InitDualPoints writes Perform to the device and reads back the four stored values.
            if (_sensor._calibrations.Count > 2)    // Assume dual calibration
                InitDualPoints();
            IRMessageVisible = _sensor.MeasurementType == SmartSensor_Measurement_Types.IR ? Visibility.Visible : Visibility.Collapsed;
            // The choice list is shown only when the sensor does not use parameter calibration and
            // has at most two calibration parameters.
            CalibrationListVisible = (!_sensor.IsParameterCalibration()) && (_sensor._calibrations.Count <= 2) ? Visibility.Visible : Visibility.Collapsed;
            // A non-empty calibration header from the sensor overrides the default "<name> User
            // Calibration" title.
            Title = string.IsNullOrEmpty(_sensor._calibrationHeader) ? _sensor.Name + " User Calibration" : _sensor._calibrationHeader;
            CloseIt = closeCallback;        // Assign close callback

        }

        public async Task Apply()
        {
            Message = "Applying calibration.  Please wait...";
            try
            {
                // Choices not listed fall to the default branch and write nothing, but
                // Close(false) still runs below.
                switch (SelectedCalibrationType)
                {
                    case CalibrationType.TargetTemperature:
                    case CalibrationType.SinglePoint:
                        await ApplySinglePoint(SelectedCalibrationType);
                        break;
                    case CalibrationType.DualPoint:
                    case CalibrationType.DualPointOptions:
                        await ApplyDualPoint();
                        break;
                    case CalibrationType.ICEPoint:
                        await ApplyIcePoint();
                        break;
                    default: break;
                }
            }
            catch (Exception)
            {
                // Any exception from the writes ends up here, so the user sees one generic failure
                // message whatever went wrong.
                MessageBox.Show("Calibration failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {                
                // Reached whether or not a write threw, so the follow-up state write and device
                // reinitialisation happen in both cases.
                Close(false);
            }
        }

        public async Task CaptureHighReading()
        {
            // Asks the device to capture the high point and waits a fixed second before reading it
            // back. DualHighReading must already be set by InitDualPoints, because
            // ReadCalibrationValue throws on null.
            _calibrationStatus = (ushort)CalibrationState.DualPointCalibrationHighPending;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            await Task.Delay(1000);
            var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            DualHighReading = ReadCalibrationValue(DualHighReading, type);
            // Forces ApplyDualPoint to write the captured value even if the UI never touched the
            // field.
            DualHighReading.IsDirty = true;
        }

        public async Task CaptureLowReading()
        {
            // Same sequence as CaptureHighReading, for the low point and its register.
            _calibrationStatus = (ushort)CalibrationState.DualPointCalibrationLowPending;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            await Task.Delay(1000);
            var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            DualLowReading = ReadCalibrationValue(DualLowReading, type);
            DualLowReading.IsDirty = true;
        }

        /// <summary>
        /// Only used in the reset calibration mode.
        /// </summary>
        public void ApplyReset()
        {
            Message = "Applying calibration.  Please wait...";
            try
            {
                // Writes ResetCalibrationToDefault once. Close(true) then skips
                // ResetCalibrationMode, so no further state is written before the device is
                // reinitialised.
                _calibrationStatus = (ushort)CalibrationState.ResetCalibrationToDefault;
                DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            }
            catch (Exception)
            {
                MessageBox.Show("Calibration failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {                
                Close(true);
            }
        }

        public async Task Close(bool resetCalibration = false)
        {
            // Dual choices get DualPointPerform in ResetCalibrationMode; all other choices get
            // CalibrationMode.
            if (resetCalibration == false)
            {
                var dualCal = (SelectedCalibrationType == CalibrationType.DualPoint || SelectedCalibrationType == CalibrationType.DualPointOptions);
                await ResetCalibrationMode(dualCal);
            }
            // Init on the sensor's device view model reloads the device. The success message
            // appears only when Init returns true, but the window closes either way.
            if (_sensor.DeviceVM.Init())
                Message = "Calibration succeeded";

            CloseIt();
        }

        public void Close()
        {
            // Leaves calibration by writing Off to the trigger register and closes without
            // reinitialising the device.
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, (ushort)CalibrationState.Off);
            CloseIt();
        }

        private async Task ResetCalibrationMode(bool dualCal)
        {
            // After the write, the trigger register is polled up to 10 times, 250 ms apart (about
            // 2.5 s at most), stopping once bit 0x1000 is clear. A read-back of 0x1100 keeps
            // polling while 0x0100 ends the loop; if Busy is still set after the tenth read, the
            // method returns anyway.
            _calibrationStatus = dualCal ? (ushort)CalibrationState.DualPointPerform : (ushort)CalibrationState.CalibrationMode;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(250);
                DeviceVM.Proxy.Read(_calibrationTrigger, out _calibrationStatus);
                if ((_calibrationStatus & (ushort)CalibrationState.Busy) == 0)
                    break;
            }
        }

        internal void InitSinglePoint()
        {
            // Only for user-calibration sensors; the value comes from the USER_CALIBRATE_0
            // parameter, or null if there is none.
            if (_sensor.IsUserCalibration())
                SinglePointTemperature = _sensor._calibrations.Where(qq => qq.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0.ToString())).FirstOrDefault();
        }

        internal void InitTargetTemperature()
        {
            if (_sensor.IsParameterCalibration())
            {
                // Takes the first parameter, in _calibrations order, whose escape code is any of
                // USER_CALIBRATE_0 to _3; the order of the conditions sets no priority.
                TargetTemperature = _sensor._calibrations.Where(o => o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_2.ToString()) || o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0.ToString()) ||
                o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_1.ToString()) || o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_3.ToString())).FirstOrDefault();
            }
        }

        internal void InitDualPoints()
        {
            // Mapping: _0 is the low reading, _1 the low actual, _2 the high reading and _3 the
            // high actual. A missing code leaves null, and the read below would then throw.
            DualLowReading = _sensor._calibrations.Where(o => o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_0.ToString())).FirstOrDefault();
            DualLowActual = _sensor._calibrations.Where(o => o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_1.ToString())).FirstOrDefault();
            DualHighReading = _sensor._calibrations.Where(o => o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_2.ToString())).FirstOrDefault();
            DualHighActual = _sensor._calibrations.Where(o => o.EscapeCode.Equals(String_Escape_Codes.USER_CALIBRATE_3.ToString())).FirstOrDefault();
            // The device is switched to Perform before the reads, and each read replaces the
            // property with a new Parameter built from the registers.
            _calibrationStatus = (ushort)CalibrationState.Perform;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            // Read dual point values
            DualLowActual = ReadCalibrationValue(DualLowActual, type);
            DualLowReading = ReadCalibrationValue(DualLowReading, type);
            DualHighActual = ReadCalibrationValue(DualHighActual, type);
            DualHighReading = ReadCalibrationValue(DualHighReading, type);
        }

        private async Task ApplyIcePoint()
        {
            // Ice point needs no value: writing Perform to the trigger is the whole step.
            _calibrationStatus = (ushort)CalibrationState.Perform;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
        }

        private async Task ApplySinglePoint(CalibrationType calType)
        {
            _calibrationStatus = (ushort)CalibrationState.Perform;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            switch (calType)
            {
                case CalibrationType.TargetTemperature:
                    // Target temperature always uses the "Temperature" unit type rather than one
                    // derived from the sensor's units.
                    WriteCalibrationValue(TargetTemperature, "Temperature");
                    break;
                case CalibrationType.SinglePoint:
                    var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
                    WriteCalibrationValue(SinglePointTemperature, type);
                    break;
            }
        }

        private async Task ApplyDualPoint()
        {
            _calibrationStatus = (ushort)CalibrationState.Perform;
            DeviceVM.Proxy.Write<ushort, ushort>(_calibrationTrigger, _calibrationStatus);
            var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(_sensor.Units, SmartSensorUIHelper.GetStandardMeasurementType(_sensor.MeasurementType));
            WriteCalibrationValue(DualLowReading, type);
            WriteCalibrationValue(DualLowActual, type);
            // In DualPointOptions with single calibration on, the high reading is not written at
            // all. The high actual is overwritten with the low actual's value.
            if ((SelectedCalibrationType == CalibrationType.DualPointOptions) && Dual_IsSingleCalibration)
            {
                // IsDirty is set so the copied value is written even if the high actual field was
                // never edited.
                DualHighActual.IsDirty = true;
                DualHighActual.Value = DualLowActual.Value;
                DualHighActual.FormattedValue = DualLowActual.FormattedValue;
                WriteCalibrationValue(DualHighActual, type);
            }
            else
            {
                WriteCalibrationValue(DualHighReading, type);
                WriteCalibrationValue(DualHighActual, type);
            }
        }

        private void WriteCalibrationValue(Parameter parameter, string type)
        {
            // Null throws, while a clean (IsDirty false) parameter is skipped silently, so only
            // edited or forced values reach the device.
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            if (parameter.IsDirty == false)
                return;

            String_Escape_Codes flashTrigger;
            // An escape code that does not parse to String_Escape_Codes writes nothing and raises
            // no error.
            if (Enum.TryParse(parameter.EscapeCode, out flashTrigger))
            {
                // Each escape code gets an 8-address slot in a per-sensor block, 128 wide and
                // starting at 62560. For sensor index 1 and an enum value whose low three bits are
                // 3, the address is 3*8 + 62560 + 128 = 62712. Codes sharing those three bits
                // share a slot.
                var calibrationRegister = (ushort)((((ushort)flashTrigger & 0x07) * 8) + (62560 + (_sensorIndex << 7)));
                float v = -1;
                // With an empty type no global unit is looked up, and gsUnit stays empty.
                var gsUnit = !string.IsNullOrEmpty(type) ? GlobalSettings.Instance.UnitSelections[type] : string.Empty;
                // Converts only when the sensor has a global unit, applies it, and the global unit
                // differs from the sensor's units. The shown value goes from the global unit to
                // the standard unit, then to the sensor's units at its Precision. Otherwise
                // FormattedValue is sent unchanged.
                if (_sensor.FoundGlobalSensorUnit && (!gsUnit.Equals(_sensor.Units)) && _sensor.ApplyGlobalUnit)
                {
                    v = MeasurementUtil.Instance.ConvertToStandard(parameter.FormattedValue, type, gsUnit);
                    v = MeasurementUtil.Instance.ConvertToSpecified(v, _sensor.Precision, type, _sensor.Units);
                }
                else
                    v = parameter.FormattedValue;
                DeviceVM.Proxy.Write<ushort, float>(calibrationRegister, v);
            }

        }

        private Parameter ReadCalibrationValue(Parameter parameter, string type)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            String_Escape_Codes flashTrigger;
            if (Enum.TryParse(parameter.EscapeCode, out flashTrigger))
            {
                var calibrationRegister = (ushort)((((ushort)flashTrigger & 0x07) * 8) + (62560 + (_sensorIndex << 7)));
                float v = -1;
                // Min, max and step sit at slot offsets +2, +4 and +6, and the value at offset 0.
                // For slot 62712 they are read from 62714, 62716, 62718 and 62712.
                DeviceVM.Proxy.Read(calibrationRegister + 2, out v);
                parameter.Min = v;
                DeviceVM.Proxy.Read(calibrationRegister + 4, out v);
                parameter.Max = v;
                DeviceVM.Proxy.Read(calibrationRegister + 6, out v);
                parameter.Step = v;
                DeviceVM.Proxy.Read(calibrationRegister, out v);

                // NaN min, max and value are turned into 0; step is passed on as read.
                if (float.IsNaN(parameter.Max))
                    parameter.Max = 0;

                if (float.IsNaN(parameter.Min))
                    parameter.Min = 0;

                if (float.IsNaN(v))
                    v = 0;

                // Builds a new Parameter, so callers must keep the returned object. When the code
                // parses, the one passed in only gets its Min, Max and Step overwritten.
                var calVar = ParameterFactory.Create(parameter.NonBrowsableName, parameter.Name, v, parameter.Min, parameter.Max, parameter.Step, parameter.EscapeCode);
                // With a global unit applied, min, max, value and step are converted from sensor
                // units to the globally selected unit at ipsoPrecision. Otherwise min, max and
                // value are only rounded (23.456 at precision 1 becomes 23.5) and step is left as
                // read.
                if (_sensor.FoundGlobalSensorUnit && (_sensor.ApplyGlobalUnit))
                {
                    var temp = MeasurementUtil.Instance.ConvertToStandard(calVar.Min, type, _sensor.Units);
                    calVar.Min = MeasurementUtil.Instance.ConvertToSpecified(temp, _sensor.ipsoPrecision, type, GlobalSettings.Instance.UnitSelections[type]);
                    temp = MeasurementUtil.Instance.ConvertToStandard(calVar.Max, type, _sensor.Units);
                    calVar.Max = MeasurementUtil.Instance.ConvertToSpecified(temp, _sensor.ipsoPrecision, type, GlobalSettings.Instance.UnitSelections[type]);
                    temp = MeasurementUtil.Instance.ConvertToStandard(calVar.Value, type, _sensor.Units);
                    calVar.FormattedValue = MeasurementUtil.Instance.ConvertToSpecified(temp, _sensor.ipsoPrecision, type, GlobalSettings.Instance.UnitSelections[type]);
                    temp = MeasurementUtil.Instance.ConvertToStandard(calVar.Step, type, _sensor.Units);
                    calVar.Step = MeasurementUtil.Instance.ConvertToSpecified(temp, _sensor.ipsoPrecision, type, GlobalSettings.Instance.UnitSelections[type]);
                }
                else
                {
                    calVar.Min = (float)Math.Round(calVar.Min, _sensor.ipsoPrecision);
                    calVar.Max = (float)Math.Round(calVar.Max, _sensor.ipsoPrecision);
                    calVar.FormattedValue = (float)Math.Round(calVar.Value, _sensor.ipsoPrecision);
                }

                // Value is set to the displayed figure so both agree before
                // ParameterValueLimitChecked runs.
                calVar.Value = calVar.FormattedValue;
                calVar.ParameterValueLimitChecked();
                // Every read is logged through LogError with the parameter name, register address
                // and value.
                DeviceVM.UILogger.LogError($"ReadCalibrationValue", $"{calVar.Name} at {calibrationRegister} value read: {calVar.Value}");
                return calVar;
            }
            // When the escape code does not parse, the input parameter is returned untouched and
            // no register is read.
            return parameter;
        }
    }
}
