/*
 * Event arguments carrying a single untyped Value for notification handlers.
 */
using System;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    [DataContract]
    public class Notification : EventArgs
    {
        public object Value { get; set; }
    }
}
