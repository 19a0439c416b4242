/*
 * A WCF data contract carrying a success flag and a Reason text for a service call.
 */
using System.Runtime.Serialization;

namespace Peldenor.Infrastructure.Core
{
    [DataContract]
    public class PeldenorServiceResult
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Reason { get; set; }
    }
}
