/*
 * Defines serializable metadata for measurements. MeasurementMeta names a value's type and units.
 * Two attributes tag members with a unit display text or a measurement type. MeasurementMetaExt
 * carries device, source, channel, name, type and unit strings.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
namespace Peldenor.Sensor
{
    [Serializable]
    [DataContract]
    public class MeasurementMeta
    {

        private string _type;
        private string _units;
        [DataMember]
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        [DataMember]
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        private bool _isGlobalDefinedMeasurement = true;
        /// <summary>
        /// Different data respresentation for different device model.
        /// Bacause even the same type of device might have different way of data respresentation.
        /// For now, we think a measurement can be defined by Type and Unit.
        /// </summary>
        [DataMember]
        public bool IsGlobalDefinedMeasurement
        {
            get
            {
                return _isGlobalDefinedMeasurement;
            }
            set
            {
                _isGlobalDefinedMeasurement = value;
            }
        }

        public MeasurementMeta()
        {
            // Both default to "Unknown", so a fresh meta's ToString gives "Unknown_Unknown" and
            // GetHashCode works before anything is assigned.
            Type = "Unknown";
            Units = "Unknown";
        }

        public override string ToString()
        {
            return Type + "_" + Units;
        }

        /// <summary>
        /// The sum of the Type and Units string hashes, so metas with the same strings hash alike.
        /// Both must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
            //Implemented for dictionary<> etc.
            return Type.GetHashCode() + Units.GetHashCode();
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    [DataContract]
    public class UnitDisplay : Attribute
    {
        [DataMember]
        public string DisplayText
        {
            get;
            set;
        }

        /// <summary>
        /// The abbreviation given in the attribute usage becomes DisplayText.
        /// </summary>
        public UnitDisplay(string abbreviation)
        {
            DisplayText = abbreviation;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    [DataContract]
    public class MeasureTypeAttr : Attribute
    {
        [DataMember]
        public MeasurementTypes Type
        {
            get;
            set;
        }

        /// <summary>
        /// The measurement type given in the attribute usage is stored as Type.
        /// </summary>
        public MeasureTypeAttr(MeasurementTypes type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// A plain holder: all six string properties are data members with public setters.
    /// </summary>
    [DataContract]
    public class MeasurementMetaExt
    {
        /// <summary>
        /// 设备唯一ID,区分不同的设备，比如设备类型+IP地址+端口号，比如
        /// modbustcp_192.168.1.2_502
        /// </summary>
        [DataMember]
        public string DeviceID
        {
            set;
            get;
        }
        /// <summary>
        /// 量程采集来源，一般是设备ID组成的字符串 ，比如modbustcp_192.168.1.2_502[1]
        /// </summary>
        [DataMember]
        public string Source
        {
            set;
            get;
        }
        /// <summary>
        /// 期数位置，比如第一块卡[1]
        /// </summary>
        [DataMember]
        public string Channel
        {
            set;
            get;
        }

        /// <summary>
        /// 测量名称，比如HeadAdjust
        /// </summary>
        [DataMember]
        public string Name
        {
            set;
            get;
        }

        /// <summary>
        /// 测量类型，比如HeadAdjust
        /// </summary>
        [DataMember]
        public string Type
        {
            set;
            get;
        }
        /// <summary>
        /// 测量值单位，比如HeadAdjust
        /// </summary>
        [DataMember]
        public string Unit
        {
            set;
            get;
        }


    }
}
