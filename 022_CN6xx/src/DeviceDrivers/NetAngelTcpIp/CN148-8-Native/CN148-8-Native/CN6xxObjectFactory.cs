/*
 * Builds the fixed option lists that the CN6xx configuration views bind to: sensor types with
 * display names, alarm types with display names, and decimal-digit choices. Each call builds a
 * fresh collection. The sensor and alarm builders start from a full list and, depending on the
 * model or a flag, return a filtered copy instead. The zones view model calls all three while it
 * is being constructed.
 */
using System.Linq;
using Peldenor.Util;
using Peldenor.UISupport;

namespace Peldenor.Configuration.CN6xx
{
    public class CN6xxObjectFactory
    {
        public static PeldenorCollection<CN6xxSensorType> CreateSensorTypeCollection(CN6xxModels model)
        {
            var sensorTypes = new PeldenorCollection<CN6xxSensorType>
                                {
                                    new CN6xxSensorType { Code = CN6xxSensorTypes.ThermoCouple, Name = "Thermocouple" },
                                    new CN6xxSensorType { Code = CN6xxSensorTypes.RTD2Wire, Name = "RTD 2 Wire" },
                                    new CN6xxSensorType { Code = CN6xxSensorTypes.RTD3Wire, Name = "RTD 3 Wire" },
                                    new CN6xxSensorType { Code = CN6xxSensorTypes.Current, Name = "Current" },
                                    new CN6xxSensorType { Code = CN6xxSensorTypes.Voltage, Name = "Voltage" }
                                };

            // For the CN616A model the RTD 3 Wire entry is removed and the other four keep their
            // order. Every other model gets all five entries.
            if (model == CN6xxModels.CN616A)
            {
                return new PeldenorCollection<CN6xxSensorType>(sensorTypes.Where(qq => qq.Code != CN6xxSensorTypes.RTD3Wire).ToList());
            }

            return sensorTypes;
        }

        public static PeldenorCollection<CN6xxAlarmTypeNameCode> CreateAlarmTypeCollection(bool excludeSplitAB)
        {
            var alarmTypes = new PeldenorCollection<CN6xxAlarmTypeNameCode>
                                {
                                    new CN6xxAlarmTypeNameCode { Code = CN6xxAlarmType.ALARM_HIGH, Name = "ALARM_HIGH" },
                                    new CN6xxAlarmTypeNameCode { Code = CN6xxAlarmType.ALARM_HIGH_LOW, Name = "ALARM_HIGH_LOW" },
                                    new CN6xxAlarmTypeNameCode { Code = CN6xxAlarmType.ALARM_LOW, Name = "ALARM_LOW" },
                                    new CN6xxAlarmTypeNameCode { Code = CN6xxAlarmType.ALARM_OFF, Name = "ALARM_OFF" },
                                    new CN6xxAlarmTypeNameCode { Code = CN6xxAlarmType.ALARM_SPLIT_A_B, Name = "User Defined" }
                                };

            // When excludeSplitAB is true, the ALARM_SPLIT_A_B entry (shown as "User Defined") is
            // filtered out, which leaves four alarm types.
            if (excludeSplitAB)
            {
                return new PeldenorCollection<CN6xxAlarmTypeNameCode>(alarmTypes.Where(qq => qq.Code != CN6xxAlarmType.ALARM_SPLIT_A_B).ToList());
            }

            return alarmTypes;
        }

        /// <summary>
        /// Offers the digit choices 0 through 3. The zones view model exposes them as Digits, and
        /// its SelectedDigit setter writes the chosen value to the DECIMAL_POINT register.
        /// </summary>
        public static PeldenorCollection<int> CreateSensorAvailableDigits()
        {
            return new PeldenorCollection<int> { 0, 1, 2, 3 };
        }
    }
}
