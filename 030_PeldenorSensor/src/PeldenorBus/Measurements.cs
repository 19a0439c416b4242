using System;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Globalization;
namespace Peldenor.Sensor
{
        [Serializable]
        [DataContract]
        public class MeasuredValue
        {
            /// <summary>
            /// value before multiple and offset
            /// </summary>
            [DataMember]
            public float OrigValue
            {
                get; set;
            }

            /// <summary>
            /// This stands for a snapshot of a sensor readout, which is basically a tuple of <value,time> plus some context information.
            /// This value is uniformed value that show to user by the apps.
            //  For fixed register uniformed value calculation is:
            //  value = ((original_value+offset) * factor)
            //  for dynamic register uniformed value calculation is:
            //  value = ((original_value +dynamic_offset)* dynamic_factor+static_offset) * factor
            //  where for dynamic register, the offset and factor passed in the parameter is static offset and static factor defined in the register definition
            /// </summary>
            [DataMember]
            public float Value
            {
                get; set;
            }

            /// <summary>
            /// VirtualDevice fills this with DateTime.UtcNow.Ticks, in 100-nanosecond units.
            /// </summary>
            [DataMember]
            public Int64 Timestamp
            {
                get; set;
            }

            /// <summary>
            /// Is this value valid, or received when occurred as communication error. Note that, HRT and connection issue are two major error sources.
            /// </summary>
            [DataMember]
            public bool IsValid
            {
                get; set;
            }

            /// <summary>
            /// Gives the value type and unit
            /// </summary>
            [DataMember]
            public MeasurementMeta Meta
            {
                get; set;
            }

            //平台需要为这个setter进行手动设置，因为在存储测量值的时候，Device这个层面并不会为每一个Measuredvalue自动赋值
            [DataMember]
            public int SequenceNumber
            {
                get; set;
            }

            /// <summary>
            /// A new value starts valid, with Type and Units "Unknown".
            /// </summary>
            public MeasuredValue()
            {
                Meta = new MeasurementMeta();
                IsValid = true;
            }

            /// <summary>
            /// Invariant culture keeps '.' as the decimal separator in every locale. With Meta
            /// present the result is "value units".
            /// </summary>
            public override string ToString()
            {
                if (Meta == null)
                    return Value.ToString(CultureInfo.InvariantCulture);
                else if (Meta != null)
                {
                    return string.Format("{0} {1}", Value.ToString(CultureInfo.InvariantCulture), Meta.Units);
                }
                return Value.ToString(CultureInfo.InvariantCulture);
            }

            public static MeasuredValue FormString(string measurementStr)
            {

                MeasuredValue value = new MeasuredValue();
                return value;
            }

            /// <summary>
            /// Export to JSON format.
            /// </summary>
            /// <returns></returns>
            public string ToJSONString()
            {
                // Serializes the public properties, Meta included.
                JavaScriptSerializer ser = new JavaScriptSerializer();
                return ser.Serialize(this);
            }
        }       

}
