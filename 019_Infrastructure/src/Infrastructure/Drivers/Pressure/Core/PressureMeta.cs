/*
 * Carries the serial ID, firmware string and units of a pressure device, marked for data-contract
 * serialization.
 */
using Peldenor.Sensor;
using System;
using System.Runtime.Serialization;


namespace Peldenor.Pressue
{
    [Serializable]
    [DataContract]
    public class PressureMeta
    {
        [DataMember]
        public string SerialID { get; set; }

        [DataMember]
        public string Firmware { get; set; }

        [DataMember]
        public MeasurementUnits Units { get; set; }
    }
 
}
