/*
 * Defines the data-transfer types of the sensor layer, plus a dictionary that XmlSerializer can
 * handle. SerializableDictionary writes each entry as an item element holding key and value
 * elements, and ReadXml reads that same layout back, so the two methods must change together. The
 * other classes carry DataContract and Serializable markings. MeasurePoint builds text keys from
 * its fields, MeasurePointExt adds state with set defaults, and SensorDeviceDirectMetaData
 * composes a display label from its parts.
 */
using System;
using System.Collections.Generic;

namespace Peldenor.Sensor
{
    using Peldenor.Sensor.CommLib;

    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;

    /// <summary>
    /// XmlRoot names the root element dictionary only when this type is serialized at top level; as
    /// a member of another type, the member's own element name is used instead.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// IXmlSerializable expects null here; XmlSerializer drives the work through ReadXml and
        /// WriteXml only.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Adds entries to this dictionary without clearing it first. Example:
        /// &lt;dictionary&gt;&lt;item&gt;&lt;key&gt;&lt;string&gt;a&lt;/string&gt;&lt;/key&gt;&lt;value&gt;&lt;int&gt;1&lt;/int&gt;&lt;/value&gt;&lt;/item&gt;&lt;/dictionary&gt;
        /// with string keys and int values adds "a" mapped to 1.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // This must be checked before moving on. A self-closing <dictionary/> has no end tag,
            // so Read steps past the whole element and the method must return without calling
            // ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // The loop stops at the dictionary's closing tag, so each pass must consume exactly
            // one item element.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                // Deserialize reads the type's own root element inside key, such as <string> for
                // string keys.
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws ArgumentException on a key already present, so a duplicate key in the
                // XML stops the read part-way.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace and comments so the loop test sees the next item or the closing
                // tag. Without it, whitespace between items would pass the EndElement test, and
                // ReadStartElement would then throw on the closing tag.
                reader.MoveToContent();
            }
            // Consumes </dictionary> so the caller's reader stands after this element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the item elements, because the caller writes the enclosing element, which is
        /// the layout ReadXml expects. Entries come out in the dictionary's enumeration order.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                // Serialize emits the type's root element inside key, mirroring what ReadXml
                // deserializes.
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

    }

    /// <summary>
    /// Each reading travels as strings except Timestamp and the two flags; Channel is the only
    /// member with a set default.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class SensingData
    {
        #region Properties
        [System.Runtime.Serialization.DataMemberAttribute]
        public string DeviceID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Source { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Value { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Type { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Unit { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long Timestamp { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool Alarmed { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsValid { get; set; }

        /// <summary>
        /// Default to 0. 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Channel { get; set; } = "0";

        #endregion

    }

    /// <summary>
    /// Configured measureing rate of connected channel/device, measuring period unit : sec. 2018/3/5
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class MeasureRate
    {
        #region proptery
        [System.Runtime.Serialization.DataMemberAttribute]
        public string DeviceID { get; set; }

        /// <summary>
        /// Rate of sensing, unit is mills second. 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public float Rate { get; set; }
        #endregion
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class MeasurePoint
    {
        #region Properties
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Device { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Source { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Channel { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Alias name for cahnnel
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Alias { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Unit { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Formats the fields into a quoted list and wraps it in braces to give JSON-style text;
        /// Alias is left out, and null fields print as empty strings.
        /// </summary>
        public override string ToString()
        {
            return "{" + String.Format("\"Device\":\"{0}\", \"Source\":\"{1}\",\"Channel\":\"{2}\",\"Type\":\"{3}\", \"Unit\":\"{4}\"",
                                       Device, Source, Channel, Type, Unit) + "}";
        }

        /// <summary>
        /// Joins five fields with dots. For example, Device D1, Source S, Channel 2, Type Temp and
        /// Unit C give D1.S.2.Temp.C; a null field becomes an empty segment.
        /// </summary>
        public string ToKeyString()
        {
            return String.Format("{0}.{1}.{2}.{3}.{4}", Device, Source, Channel, Type, Unit);
        }

        /// <summary>
        /// Uses only Device, Source and Channel joined by plus signs, so Type and Unit don't change
        /// it: D1, S and 2 give D1+S+2.
        /// </summary>
        public string ToSensorAlarmKeyString()
        {
            return Device + "+" + Source + "+" + Channel;
        }
        #endregion
    }


    /// <summary>
    /// Uses public fields rather than properties; DataMember applies to both, so all four are
    /// carried.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class RetrieveDataRequest
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string StartTime;

        [System.Runtime.Serialization.DataMemberAttribute]
        public string EndTime;

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<MeasurePoint> MPs;

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool Downsample;
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class MeasurePointExt : MeasurePoint
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public bool Enabled { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool Alarmed { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool AllowTypeUpdate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool AllowSelect { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public float Value { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public AlarmStatus AlarmStatus { get; set; }

        /// <summary>
        /// Type and Unit start as Unknown, and the point starts enabled and selectable. Value
        /// starts as NaN, which equals nothing, itself included, so test it with float.IsNaN.
        /// DataContractSerializer does not run constructors when deserializing, so these defaults
        /// hold only for objects built in code.
        /// </summary>
        public MeasurePointExt(): base()
        {
            Type = "Unknown";
            Unit = "Unknown";
            Enabled = true;
            Alarmed = false;
            AllowTypeUpdate = false;
            AllowSelect = true;
            Value = Single.NaN;
            AlarmStatus = new AlarmStatus();
        }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class AlarmStatus
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public AlarmType AlarmType { get; set; }

        /// <summary>
        /// Starts as Disalarm unless set, while AlarmType keeps its type's default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public AlarmCategory AlarmCategory { get; set; } = AlarmCategory.Disalarm;

    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class SetAlarmDef
    {

        [System.Runtime.Serialization.DataMemberAttribute]
        public string DeviceID { get; set; }

        /// <summary>
        /// As channel ID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Source { get; set; }

        /// <summary>
        /// As Measurement Type ID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Channel { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public AlarmDef AlarmDef { get; set; }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class DeviceEvent
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Event { get; set; }
    }

    /// <summary>
    /// For used for Legacy agnostic device collector. 
    /// The sensor device meta-data for Direct Mode (no configuration for proxy like SNMP or Modbus.)
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class SensorDeviceDirectMetaData
    {
        /// <summary>
        /// Device Name, defined in Legacy agnostic device collector. 
        /// </summary>
        public string SensorDeviceName { get; set; } = System.String.Empty;

        /// <summary>
        /// Mandatory supported measuremnet
        /// </summary>
        public Boolean MeasurementSupported { get; set; }

        /// <summary>
        /// Defined in Legacy agnostic device collector. 
        /// </summary>
        public String DeviceProbeName { get; set; }

        // For individual sensor measuremnet. 
        public MeasurementMetaExt MeasurementMetaExt { get; set; }

        /// <summary>
        /// Composed measurment name and probe name for UI display. 
        /// </summary>
        public String ChannelProbeAlias { get { return MeasurementMetaExt?.Name + " (" + DeviceProbeName + ")"; } }


        /// <summary>
        /// Creates MeasurementMetaExt up front so ChannelProbeAlias has a name to use: Temperature
        /// and probe P1 give Temperature (P1). If it is later set to null, the alias begins with a
        /// bare " (".
        /// </summary>
        public SensorDeviceDirectMetaData()
        {
            MeasurementMetaExt = new MeasurementMetaExt();
        }
    }
}
