// Helpers of the Smart Sensor plug-in's screens: device and
// interface types, units of a sensor, calibration and control choices, the interface's serial settings.
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System;
using System.Collections.ObjectModel;

namespace Peldenor.Configuration.SmartSensor
{
    public static class SmartSensorUIHelper
    {
        /// <summary>
        /// Casts the raw register value to Interface_Device_Type only when the enum defines it, so
        /// an unlisted code becomes Unknown rather than an undefined enum value.
        /// </summary>
        public static Interface_Device_Type SupportedInterfaceDevices(ushort type)
        {
            return Enum.IsDefined(typeof(Interface_Device_Type), type) ? (Interface_Device_Type)type : Interface_Device_Type.Unknown;
        }

        /// <summary>
        /// Interface devices (IF-00x) whose own connection settings can be edited.
        /// </summary>
        public static bool SupportedInterfaceConnectionDevices(ushort type)
        {
            var device = SupportedInterfaceDevices(type);
            // Unknown and ZW_REC are refused first; any other defined code qualifies only when its
            // numeric value is at or above IF_001A.
            return device != Interface_Device_Type.Unknown && device != Interface_Device_Type.ZW_REC && (ushort)device >= (ushort)Interface_Device_Type.IF_001A;
        }

        public static bool IsSupportedPasswordDeviceModule(ushort hardwareType)
        {
            // A hardware type counts as password-capable only if SS_Base_Module_Types defines it.
            return Enum.IsDefined(typeof(SS_Base_Module_Types), hardwareType);
        }

        public static string GetStandardMeasurementType(SmartSensor_Measurement_Types type)
        {
            return MeasurementUtil.Instance.GetStandardMeasurementType(type.ToString());
        }

        public static string GetStandardOutputType(SmartSensor_Output_Types type)
        {
            // Only the mA output maps to the standard CURRENT type; any other output type keeps
            // its enum name.
            return type == SmartSensor_Output_Types.MA_OUTPUT ? MeasurementUtil.Instance.GetStandardMeasurementType("CURRENT") : type.ToString();
        }

        private static string MeasurementType(SensorViewModel svm)
        {
            // Finds the measurement type that owns the sensor's unit, starting from the standard
            // name of its measurement type; the result is the key into
            // GlobalSettings.UnitSelections.
            return MeasurementUtil.Instance.FindMeasurementTypeByUnit(svm.Units, GetStandardMeasurementType(svm.MeasurementType));
        }

        private static bool UsesGlobalUnit(SensorViewModel svm, string type)
        {
            // The global unit applies only when the sensor has one, the user chose to apply it,
            // the type is known and the settings hold a selection for it.
            return svm.FoundGlobalSensorUnit && svm.ApplyGlobalUnit && !string.IsNullOrEmpty(type) && GlobalSettings.Instance.UnitSelections.ContainsKey(type);
        }

        /// <summary>
        /// A value in the sensor's unit to the unit chosen in the global settings (rounded to the sensor's precision).
        /// </summary>
        public static float ConvertToDisplayUnit(SensorViewModel svm, float value, bool isAbsolute = true)
        {
            // NaN, and any value given with no sensor, passes through untouched.
            if (svm == null || float.IsNaN(value))
                return value;
            var type = MeasurementType(svm);
            // Without a global unit the value is only rounded to the sensor's precision, e.g.
            // 21.456 at precision 1 gives 21.5.
            if (!UsesGlobalUnit(svm, type))
                return (float)Math.Round(value, svm.ipsoPrecision);
            // Two steps through the standard unit: from the sensor's unit to standard, then to the
            // chosen global unit at the sensor's precision, with isAbsolute passed to both.
            value = MeasurementUtil.Instance.ConvertToStandard(value, type, svm.Units, isAbsolute);
            return MeasurementUtil.Instance.ConvertToSpecified(value, svm.ipsoPrecision, type, GlobalSettings.Instance.UnitSelections[type], isAbsolute);
        }

        /// <summary>
        /// A value in the unit chosen in the global settings back to the sensor's unit.
        /// </summary>
        public static float ConvertToStandardUnit(SensorViewModel svm, float value, bool isAbsolute = true)
        {
            if (svm == null || float.IsNaN(value))
                return value;
            var type = MeasurementType(svm);
            // When no global unit is in use, the value already is in the sensor's unit and returns
            // unrounded.
            if (!UsesGlobalUnit(svm, type))
                return value;
            value = MeasurementUtil.Instance.ConvertToStandard(value, type, GlobalSettings.Instance.UnitSelections[type], isAbsolute);
            // The reverse of ConvertToDisplayUnit, but it keeps six decimals rather than the
            // sensor's display precision.
            return MeasurementUtil.Instance.ConvertToSpecified(value, 6, type, svm.Units, isAbsolute);
        }

        public static string GetDisplayUnit(SensorViewModel svm, string type)
        {
            // Same test as the conversions, but with the caller's type, so the caller must pass
            // the type the conversions would find for the shown unit to match.
            return UsesGlobalUnit(svm, type) ? GlobalSettings.Instance.UnitSelections[type] : svm.Units;
        }

        public static float GetUserParameterStep(int precision)
        {
            return precision.ToGenericIncrement();
        }

        public static float GetRoundedValue(SensorViewModel svm, float value)
        {
            return svm == null ? value : value.ToFloat(svm.ipsoPrecision);
        }

        /// <summary>
        /// The calibrations the sensor offers: ice point for thermocouples, then target temperature (parameter
        /// calibration), dual point (more than two calibration values) or single point.
        /// </summary>
        public static ObservableCollection<SmartSensorCalibration> CreateUserCalibrations(SensorViewModel svm)
        {
            var list = new ObservableCollection<SmartSensorCalibration>();
            // Ice point is added first and only for thermocouples.
            if (svm.MeasurementType == SmartSensor_Measurement_Types.TC)
                list.Add(new SmartSensorCalibration { Code = CalibrationType.ICEPoint, Name = "Ice point" });
            // Exactly one of target temperature, dual point or single point follows, so the list
            // has one or two entries and list[0] always exists; e.g. a non-thermocouple sensor
            // without parameter calibration and with three calibration values gets just Dual
            // point.
            if (svm.IsParameterCalibration())
                list.Add(new SmartSensorCalibration { Code = CalibrationType.TargetTemperature, Name = "Target temperature" });
            else if (svm._calibrations.Count > 2)
                list.Add(new SmartSensorCalibration { Code = CalibrationType.DualPoint, Name = "Dual point" });
            else
                list.Add(new SmartSensorCalibration { Code = CalibrationType.SinglePoint, Name = "Single point" });
            // The first entry starts selected, giving the radio buttons a default.
            list[0].Selected = true;
            return list;
        }

        public static ObservableCollection<ObjectCodeName<DeviceControlAction>> CreateControlActions()
        {
            // The None action is the one shown as ON above the set point, and On as ON below it.
            return new ObservableCollection<ObjectCodeName<DeviceControlAction>>
            {
                new ObjectCodeName<DeviceControlAction> { Code = DeviceControlAction.None, Name = "Output ON above the set point" },
                new ObjectCodeName<DeviceControlAction> { Code = DeviceControlAction.On, Name = "Output ON below the set point" }
            };
        }

        public static ObservableObjects CreateSmartInterfaceBaudRates()
        {
            // TrimStart removes every leading 'B', so a member named like B9600 is shown as its
            // digits.
            return CreateObjects<SmartInterfaceBaudRates>(ss => ss.ToString().TrimStart('B'));
        }

        public static ObservableObjects CreateSmartInterfaceParity()
        {
            // Parity codes 0, 1 and 2 are listed by hand rather than taken from an enum.
            return new ObservableObjects
            {
                new ObjectCodeName { Code = "0", Name = "None" },
                new ObjectCodeName { Code = "1", Name = "Odd" },
                new ObjectCodeName { Code = "2", Name = "Even" }
            };
        }

        public static ObservableObjects CreateSmartInterfaceDataBits()
        {
            // TrimStart drops any leading run of the letters B, i and t, so a name starting with
            // Bit keeps only what follows.
            return CreateObjects<SmartInterfaceDataBits>(ss => ss.ToString().TrimStart('B', 'i', 't'));
        }

        public static ObservableObjects CreateSmartInterfaceStopBits()
        {
            // Every member other than One is shown as 2.
            return CreateObjects<SmartInterfaceStopBits>(ss => ss == SmartInterfaceStopBits.One ? "1" : "2");
        }

        // One item per enum value, in value order (the index is the register field value).
        private static ObservableObjects CreateObjects<T>(Func<T, string> name)
        {
            var list = new ObservableObjects();
            // Each item's Code is the member's numeric value as text, by Convert.ToInt32, and its
            // Name is the caller's label for that member.
            foreach (T value in Enum.GetValues(typeof(T)))
                list.Add(new ObjectCodeName { Code = Convert.ToInt32(value).ToString(), Name = name(value) });
            return list;
        }
    }
}
