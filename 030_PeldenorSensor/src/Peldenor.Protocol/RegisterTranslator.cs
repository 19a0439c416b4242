/*
 * Keeps a table of register translation entries keyed by Address and moves it to and from an XML
 * file, where it is stored as an array of entries. LoadFromFile replaces the whole table with the
 * entries it reads. SaveToFile writes copies of the table's values and overwrites the file.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
namespace Peldenor.Sensor
{
    [DataContract]
    public class RegisterTranslationEntry
    {
        public int Address
        {
            get;
            set;
        }
        public int Cmd
        {
            get;
            set;
        }
        public int ValueIndex
        {
            get;
            set;
        }
    }

    [DataContract]
    public class RegisterTranslator
    {
        public Dictionary<int, RegisterTranslationEntry> TranslationTable
        {
            get;
            set;
        }

        public RegisterTranslator()
        {
            TranslationTable = new Dictionary<int, RegisterTranslationEntry>();
        }

        public static RegisterTranslator LoadFromFile(string path)
        {
            RegisterTranslator t = new RegisterTranslator();

            XmlSerializer xmlser = new XmlSerializer(typeof(RegisterTranslationEntry[]));
            using (StreamReader str = new StreamReader(path))
            {
                // ToDictionary throws if two entries share an Address. Each key is always the
                // entry's own Address.
                t.TranslationTable = (xmlser.Deserialize(str) as RegisterTranslationEntry[])
                                .ToDictionary(kv => kv.Address);
            }
            return t;
        }

        public void SaveToFile(string path)
        {
            XmlSerializer xmlser = new XmlSerializer(typeof(RegisterTranslationEntry[]));
            // false means the file is overwritten, not appended to.
            using (StreamWriter str = new StreamWriter(path, false))
            {
                // Only the values are written. The dictionary keys are not stored, and on load
                // they come back from each entry's Address.
                xmlser.Serialize(str,
                    TranslationTable.Select(kv =>
                        new RegisterTranslationEntry
                        {
                            Address = kv.Value.Address,
                            ValueIndex = kv.Value.ValueIndex,
                            Cmd = kv.Value.Cmd
                        }).ToArray()
                );
            }
        }
    }

    [DataContract]
    public abstract class RegisterOPTranslationEntry
    {
        /// <summary>
        /// Serialized as XML attributes instead of child elements.
        /// </summary>
        [XmlAttribute("ReadOnly")]
        public bool ReadOnly
        {
            get;
            set;
        }

        [XmlAttribute("HasParameters")]
        public bool HasParameters
        {
            get;
            set;
        }
    }
}
