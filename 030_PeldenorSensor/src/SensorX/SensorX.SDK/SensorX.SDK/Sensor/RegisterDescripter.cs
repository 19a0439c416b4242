using System;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    /// <summary>
    ///     Register information for a typical Modbus device
    /// </summary>
    /// <remarks>
    ///     Holds all Modbus register information for each measured parameter
    /// </remarks>
    [Serializable]
    [DataContract]
    public class RegisterDescripter
    {
        /// <summary>
        ///     The name of measured parameter
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        ///     A register map for the measured parameter on Modbus
        /// </summary>
        [DataMember]
        public int Register { get; set; }

        /// <summary>
        ///     Register command string, used for sending to device
        /// </summary>
        /// <remarks>
        ///     See Peldenor Packet format or ASCII packget format
        /// </remarks>
        [DataMember]
        public string CmdString { get; set; }

        /// <summary>
        ///     Offset
        /// </summary>
        [DataMember]
        public int Offset { get; set; }

        /// <summary>
        /// Initial Value
        /// </summary>
        [DataMember]
        public string InitValue { get; set; }

        /// <summary>
        /// For type of readable value: int, float, uint, and etc.
        /// </summary>
        [DataMember]
        public string ValueType {
            get; set;
        }
        /// <summary>
        ///     Indicate if we can change this value's unit based on user selection
        /// </summary>
        [DataMember]
        public bool AllowUnitChange { get; set; }

        /// <summary>
        ///     Indicate if we should allow the user to write back to the register
        /// </summary>
        [DataMember]
        public bool AllowWrite { get; set; }


        /// <summary>
        ///     Register Type: 0, 1, 2
        /// </summary>
        [DataMember]
        public int RegisterType { get; set; }

        /// <summary>
        ///     When empty, we don't know the physical unit for this register, so value conversion is not allowed
        /// </summary>
        [DataMember]
        public string Type { get; set; } = "Unknown";

        /// <summary>
        ///     When empty, the SDK dynamically identifies the type of the register
        /// </summary>
        [DataMember]
        public string Unit { get; set; } = "Unknown";

        /// <summary>
        ///  Indicate if this register is enabled. Disabled register is not displayed or available for reading a device
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; } 

        /// <summary>
        /// This field is not a data member, so an assigned meta is never serialized. After loading
        /// or cloning, MMeta falls back to Type and Unit.
        /// </summary>
        private MeasurementMeta _mMeta;

        /// <summary>
        ///     Measurement meta of the value; unless set, the register's Type and Unit
        /// </summary>
        public MeasurementMeta MMeta
        {
            // While unset, every get builds a new object from the current Type and Unit. Changes
            // made to the returned object are lost unless it is assigned back through the setter.
            get { return _mMeta ?? new MeasurementMeta { Type = Type, Units = Unit }; }
            set { _mMeta = value; }
        }

        /// <summary>
        /// Clone a register description
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static RegisterDescripter Clone(RegisterDescripter obj)
        {
            // A null source is rejected rather than producing an empty register.
            if (obj == null)
                throw new System.ArgumentNullException("obj");
            // This copies only the data members, and strings are shared. An MMeta set on the
            // source is not carried over, so the clone derives its meta from Type and Unit.
            return new RegisterDescripter() {
                Name = obj.Name,
                Register = obj.Register,
                CmdString = obj.CmdString,
                Offset = obj.Offset,
                Type = obj.Type,
                AllowUnitChange = obj.AllowUnitChange,
                AllowWrite = obj.AllowWrite,
                RegisterType = obj.RegisterType,
                Enabled = obj.Enabled,
                ValueType =obj.ValueType,
                Unit = obj.Unit,
                InitValue =obj.InitValue
            };
        }
    }
}
