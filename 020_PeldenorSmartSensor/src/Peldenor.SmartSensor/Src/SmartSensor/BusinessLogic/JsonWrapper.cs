/*
 * Plain property classes that nest into one configuration document. A JsonWrapper holds a single
 * ConfigurationFile, which carries a type string, a FileHeader of device and version details, and
 * lists of entries for names, registers, block parameters and function blocks. Scalar entries
 * carry a name, a type string and an untyped value, parameter entries carry a typed value, and
 * function block entries hold a word list. The only logic is the header's timestamp and the word
 * list's starting value.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.SmartSensor
{
    public class JsonWrapper
    {
        public ConfigurationFile ConfigurationFile { get; set; }
    }

    public class ConfigurationFile
    {
        public string ConfigurationType { get; set; }       // file type
        public FileHeader HEADER { get; set; }              // header information

        // files contents
        public IList<ScalarConfigurable> SENSORS_NAMES { get; set; }    // sensor names for sensor set
        public IList<ScalarConfigurable> OUTPUTS_NAMES { get; set; }    // outputs name for sensor set
        public IList<ScalarConfigurable> DEVICE_CONFIGURABLES { get; set; } // device configurable registers
        public IList<ScalarConfigurable> SCALING_REGISTERS { get; set; }    // device scaling registers
        public IList<ScalarConfigurable> BLOCK_PARAMETERS { get; set; }   // device block parameters
        
        public IList<NameValueConfigurable<float>> PARAMETERS { get; set; }    // function blocks parameters
        public IList<ItemCollectionConfigurable<uint>> FUNCTION_BLOCKS { get; set; }   // function blocks
    }

    public class FileHeader
    {
        public string FullPath { get; set; }
        /// <summary>
        /// Has no setter and no backing field, so every read returns the current local time. It is
        /// never null despite the nullable type, and two reads give different times.
        /// </summary>
        public DateTime? Datetime { get { return DateTime.Now; } }
        public string Author { get; set; }
        public string DeviceName { get; set; }
        public string Revision { get; set; }
        public string FirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string CoreVersion { get; set; }
        public string HardwareType { get; set; }
        public string ConfiguratorVersion { get; set; }
    }
    
    public class ScalarConfigurable
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// Typed as object so one entry class can hold any register value; DataType is a separate
        /// string and nothing here checks that the two agree.
        /// </summary>
        public object Data { get; set; }
    }

    public class NameValueConfigurable<T>
    {
        public string Name { get; set; }
        public string ParameterName { get; set; }
        public T Data { get; set; }
    }

    public class ItemCollectionConfigurable<T>
    {
        public IList<T> FunctionWordList { get; set; }

        /// <summary>
        /// Starts the list empty so words can be appended to a newly built block without a null
        /// check.
        /// </summary>
        public ItemCollectionConfigurable()
        {
            FunctionWordList = new List<T>();
        }
    }
}
