using Peldenor.Sensor;
using System;
using System.Runtime.Serialization;

namespace Peldenor.Pressue
{
    /// <summary>
    /// Exchanged as JSON through Set/GetAdditionalDeviceConfig. Each property maps to one device
    /// command: IIRFilter to IFILTER, MVGFilter to MFILTER, TransducerUpdateRate to RATE, AVGPoints
    /// to AVG, EnableAnalog to ANAEN, EnableTerminator to TERM, and DeviceID to UADR. Booleans are
    /// sent as 1 or 0 and read back as true only when the device reports 1.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PressureSensorConfiguration
    {
        /// <summary>
        /// Gets or sets the transducer update rate.
        /// </summary>
        /// <value>
        /// The transducer update rate.
        /// </value>
        [DataMember]
        public int TransducerUpdateRate { get; set; }

        /// <summary>
        /// Gets or sets the average points.
        /// </summary>
        /// <value>
        /// The average points.
        /// </value>
        [DataMember]
        public int AVGPoints { get; set; }

        /// <summary>
        /// Gets or sets the IIR filter.
        /// </summary>
        /// <value>
        /// The IIR filter.
        /// </value>
        [DataMember]
        public int IIRFilter { get; set; }

        /// <summary>
        /// Gets or sets the MVG filter.
        /// </summary>
        /// <value>
        /// The MVG filter.
        /// </value>
        [DataMember]
        public int MVGFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable analog].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable analog]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool EnableAnalog { get; set; }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        [DataMember]
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable terminator].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable terminator]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool EnableTerminator { get; set; }
    }
}
