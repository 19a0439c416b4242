using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Data Measurement Unit representing both the device's measurement unit and an internal approximated measurement unit internal enumeration
    /// </summary>
    public class DataMeasurementType : ObjectBase, IEquatable<DataMeasurementType>
    {
        /// <summary>
        /// Measurement Type
        /// </summary>
        public MeasurementTypes MeasurementType { get; set; }

        /// <summary>
        /// Device's Measurement Unit
        /// </summary>
        public SmartSensor_Measurement_Types SmartSensorMeasurementType { get; set; }

        /// <summary>
        /// Set the Data Measurement Unit object by providing the device's measurement unit
        /// </summary>
        /// <param name="unit"></param>
        public void DeviceMeasurementTypeFromUnit(string unit)
        {
            // The unit string is reduced by MeasurementUtil.GetUnit before its type is looked up.
            // Any type name that does not parse as MeasurementTypes becomes Unknown.
            string unitType = MeasurementUtil.GetUnit(unit);
            MeasurementType = Enum.TryParse(MeasurementUtil.GetType(unitType), out MeasurementTypes type) ? type : MeasurementTypes.Unknown;
            SmartSensor_Measurement_Types mType = new SmartSensor_Measurement_Types();
            // If the unit is not a SmartSensor_Measurement_Types name, SmartSensorMeasurementType
            // keeps whatever value it had before.
            if (Enum.TryParse(unit, out mType))
            {
                SmartSensorMeasurementType = mType;
            }
        }

        /// <summary>
        /// Check whether the current object is valid (MeasurementType is known and SmartSensorMeasurementType is set)
        /// </summary>
        public bool Valid
        {
            // Both parts must be set. A known MeasurementType with NULL_TYPE as the device type is
            // still invalid.
            get { return (!MeasurementType.Equals(MeasurementTypes.Unknown) 
                && !SmartSensorMeasurementType.Equals(Sensor.SmartSensor.SmartSensor_Measurement_Types.NULL_TYPE)); }
        }

        /// <summary>
        /// Compare both measurement types with another object
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DataMeasurementType other)
        {
            if (other == (DataMeasurementType)null)
            {
                return false;
            }

            // Equality compares only the two enum properties.
            return (this.MeasurementType == other.MeasurementType &&
                this.SmartSensorMeasurementType == other.SmartSensorMeasurementType);
        }
    }
}
