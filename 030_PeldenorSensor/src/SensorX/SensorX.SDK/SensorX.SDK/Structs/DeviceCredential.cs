using System;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Represents a credential for a device, e.g. username/password for an authentication
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceCredential
    {
        /// <summary>
        /// Creates a new credential instance
        /// </summary>
        public DeviceCredential()
        {
            
        }
        
        /// <summary>
        /// Username
        /// </summary>
        [DataMember]
        public string User {
            // Both values start as null. DeviceSettings holds a new instance by default, so an
            // unused credential carries null User and Password.
            get; set;
        }
        /// <summary>
        /// Password
        /// </summary>
        [DataMember]
        public string Password {
            get; set;
        }
    }
}
