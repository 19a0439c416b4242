/*
 * Reads and writes the low/high scaling pair for one zone whose sensor measures current or
 * voltage. The constructor takes the device view model, a zone index and a close callback. It
 * takes the sensor type from the device's selected CN6xxZonesViewModel, chooses a
 * CurrentScalingFactors or VoltageScalingFactors object, and fills it from the zone's scale
 * registers. SetScalingFactors writes the edited pair back to the matching registers and then
 * invokes the callback. Each register address is the zone's base from CN6xxDef.ZoneBases plus the
 * offset of the low or high register.
 */
using System;
using System.ComponentModel;
using Peldenor.UISupport;
using Peldenor.Util;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.CN6xx
{
    public class CN6xxScalingControlViewModel : ViewModel
    {
        #region Private Members
        private DeviceViewModel _dvm;
        private int _zoneID;
        /// <summary>
        /// Taken from the device's selected configuration. IsCurrent and IsVoltage dereference this
        /// object and its SelectedSensorType, so that configuration must be a CN6xxZonesViewModel
        /// with a sensor type selected.
        /// </summary>
        CN6xxZonesViewModel currentZoneVM;
        /// <summary>
        /// Supplied by the creator. Both Close and the public SetScalingFactors invoke it.
        /// </summary>
        private Action CloseIt;
        private IScalingFactors _scalingFactors;
        #endregion

        #region View Properties
        public IScalingFactors ScalingFactors
        {
            get { return _scalingFactors; }
            set { SetProperty(ref _scalingFactors, value); }
        }
        #endregion

        #region UI Properties
        bool _currentVoltageScaling = false;
        /// <summary>
        /// True when the zone's sensor is Current or Voltage. The constructor sets it once, through
        /// CurrentVoltageSensorType.
        /// </summary>
        public bool CurrentVoltageScaling
        {
            set
            {
                SetProperty(ref _currentVoltageScaling, value);
            }
            get
            {
                return _currentVoltageScaling;
            }
        }
        #endregion

        #region CTOR

        public CN6xxScalingControlViewModel(DeviceViewModel dvm, int id, Action callback)
        {
            _dvm = dvm;
            _zoneID = id;
            CloseIt = callback;
            currentZoneVM = _dvm.SelectedConfigurationViewModel as CN6xxZonesViewModel;
            CurrentVoltageSensorType();

            InitializeScalingFactors();
        }

        #endregion

        #region Command Actions
        /// <summary>
        /// If the sensor is neither current nor voltage, nothing is written, but the callback still
        /// runs and closes the view.
        /// </summary>
        public void SetScalingFactors()
        {
            if (IsCurrent())
            {
                SetScalingFactors(true);
            }
            else if (IsVoltage())
            {
                SetScalingFactors(false);
            }

            CloseIt();
        }
        #endregion

        public void Close()
        {
            CloseIt();
        }

        private void InitializeScalingFactors()
        {
            // Every type other than Current gets voltage factors, including thermocouple and RTD.
            // The read that follows then uses the voltage registers for those types.
            if (IsCurrent())
                _scalingFactors = new CurrentScalingFactors();
            else
                _scalingFactors = new VoltageScalingFactors();

            GetCurrentVoltageScalingFactors();
        }

        private void GetCurrentVoltageScalingFactors()
        {
            if (IsCurrent())
                GetCurrentVoltageScalingFactors(true);
            else
                GetCurrentVoltageScalingFactors(false);
        }

        /// <summary>
        /// Both out values start at 0.0f. The address is the zone base plus the register offset, so
        /// for zone 2 with a current sensor the low value comes from ZoneBases[2] +
        /// CURRENT_SCALE_LOW.
        /// </summary>
        private void GetCurrentVoltageScalingFactors(bool currentScale)
        {
            var ScaleLow = 0.0f;
            var ScaleHigh = 0.0f;

            var LowRegister = currentScale? ZoneRegisters.CURRENT_SCALE_LOW : ZoneRegisters.VOLTAGE_SCALE_LOW;
            var HighRegister = currentScale? ZoneRegisters.CURRENT_SCALE_HIGH : ZoneRegisters.VOLTAGE_SCALE_HIGH;

            _dvm.Proxy.Read(CN6xxDef.ZoneBases[_zoneID] + (int)LowRegister, out ScaleLow);
            _dvm.Proxy.Read(CN6xxDef.ZoneBases[_zoneID] + (int)HighRegister, out ScaleHigh); 

            _scalingFactors.ScaleLow = ScaleLow;
            _scalingFactors.ScaleHigh = ScaleHigh;
        }

        /// <summary>
        /// The cast matches because both the flag and the concrete factor type come from IsCurrent.
        /// They stay consistent only while the zone's sensor type is the same as it was at
        /// construction.
        /// </summary>
        private void SetScalingFactors(bool current)
        {
            var LowRegister = current? ZoneRegisters.CURRENT_SCALE_LOW : ZoneRegisters.VOLTAGE_SCALE_LOW;
            var HighRegister = current? ZoneRegisters.CURRENT_SCALE_HIGH : ZoneRegisters.VOLTAGE_SCALE_HIGH;
            var ScaleLow = 0.0f;
            var ScaleHigh = 0.0f;

            if (current)
            {
                ScaleLow = ((CurrentScalingFactors)_scalingFactors).ScaleLow;
                ScaleHigh = ((CurrentScalingFactors)_scalingFactors).ScaleHigh;
            }
            else
            {
                ScaleLow = ((VoltageScalingFactors)_scalingFactors).ScaleLow;
                ScaleHigh = ((VoltageScalingFactors)_scalingFactors).ScaleHigh;
            }
  

            // The low value is written before the high value, each at ZoneBases[_zoneID] plus its
            // register offset.
            _dvm.Proxy.Write(CN6xxDef.ZoneBases[_zoneID] + (int)LowRegister, ScaleLow);
            _dvm.Proxy.Write(CN6xxDef.ZoneBases[_zoneID] + (int)HighRegister, ScaleHigh);
        }

        bool CurrentVoltageSensorType()
        {
            // Assigns the property, which goes through SetProperty, and returns the same value.
            return CurrentVoltageScaling = IsCurrent() || IsVoltage();
        }

        bool IsCurrent()
        {
            return currentZoneVM.SelectedSensorType.Code == CN6xxSensorTypes.Current;
        }

        bool IsVoltage()
        {
            return currentZoneVM.SelectedSensorType.Code == CN6xxSensorTypes.Voltage;
        }
    }

    /// <summary>
    /// Property grid metadata for the 4–20 mA range: Low is the value displayed at 4 mA and High
    /// the value displayed at 20 mA.
    /// </summary>
    [DisplayName("Current Scaling Factors(mA)")]
    [DefaultProperty("ScaleLow")]
    public class CurrentScalingFactors : IScalingFactors
    {
        [PropertyOrder(1)]
        [DisplayName("Low")]
        [Description("Low value is displayed when input is 4 mA")]
        public float ScaleLow { get; set; }
        [PropertyOrder(2)]
        [DisplayName("High")]
        [Description("High value is displayed when input is 20 mA")]
        public float ScaleHigh { get; set; }
    }

    /// <summary>
    /// Property grid metadata for the 0–1000 mV range: Low is the value displayed at 0 mV and High
    /// the value displayed at 1000 mV.
    /// </summary>
    [DisplayName("Voltage Scaling Factors(mV)")]
    [DefaultProperty("ScaleLow")]
    public class VoltageScalingFactors : IScalingFactors
    {
        [PropertyOrder(1)]
        [DisplayName("Low")]
        [Description("Low value is displayed when input is 0 mV")]
        public float ScaleLow { get; set; }
        [PropertyOrder(2)]
        [DisplayName("High")]
        [Description("High value is displayed when input is 1000 mV")]
        public float ScaleHigh { get; set; }

    }
}
