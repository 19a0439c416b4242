/*
 * Plain data classes that describe a smart-sensor configuration: a header, named lists of scalar
 * entries, float name/value parameters and lists of function words. They hold no logic, and each
 * property on the root class starts null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace Peldenor.Configuration.SmartSensor
{
    public class ConfigurationFile
    {
        public string ConfigurationType { get; set; }
        public FileHeader HEADER { get; set; }
        public IList<ScalarConfigurable> SENSORS_NAMES { get; set; }
        public IList<ScalarConfigurable> OUTPUTS_NAMES { get; set; }
        public IList<ScalarConfigurable> DEVICE_CONFIGURABLES { get; set; }
        public IList<ScalarConfigurable> SCALING_REGISTERS { get; set; }
        public IList<ScalarConfigurable> BLOCK_PARAMETERS { get; set; }
        public IList<NameValueConfigurable<float>> PARAMETERS { get; set; }
        public IList<ItemCollectionConfigurable<UInt32>> FUNCTION_BLOCKS { get; set; }
        public IList<ScalarConfigurable> SENSORS_USER_CALIBRATIONS { get; set; }
        public IList<ScalarConfigurable> OUTPUTS_MAPPED_INPUT { get; set; }
    }

    public class FileHeader
    {
        public string FullPath { get; set; } = null;
        /// <summary>
        /// Computed from the local clock on every read and has no setter, so it is never null and
        /// gives the time of reading, not the time the header was made.
        /// </summary>
        public DateTime? Datetime => DateTime.Now;
        public string Author { get; set; } = null;
        public string DeviceName { get; set; } = null;
        public string Revision { get; set; } = null;
        public string FirmwareVersion { get; set; } = null;
        public string HardwareVersion { get; set; } = null;
        public string CoreVersion { get; set; } = null;
        public string HardwareType { get; set; } = null;
        public string ConfiguratorVersion { get; set; } = null;
    }

    public class ScalarConfigurable
    {
        public string Name { get; set; } = null;
        public string DataType { get; set; } = null;
        /// <summary>
        /// Typed as object, so any value fits, and nothing here checks it against DataType.
        /// </summary>
        public object Data { get; set; } = null;
    }

    public class NameValueConfigurable<T>
    {
        public string Name { get; set; } = null;
        public string ParameterName { get; set; } = null;
        /// <summary>
        /// Starts at the default of T, for example 0 for the float parameters on the root class.
        /// </summary>
        public T Data { get; set; } = default;
    }

    public class ItemCollectionConfigurable<T>
    {
        /// <summary>
        /// Starts as an empty list, so it is not null unless null is assigned.
        /// </summary>
        public IList<T> FunctionWordList { get; set; } = new List<T>();
    }
}
