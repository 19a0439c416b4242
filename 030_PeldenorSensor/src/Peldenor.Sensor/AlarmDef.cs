/*
 * Serializable data-contract records for alarms. AlarmDef holds an alarm type, a low and high
 * value and a deadband. Alarm carries a measured value, an AlarmDef stored under AlarmThreshold, a
 * message, a time string and a category, and can render itself as JSON or as plain text.
 */
using Peldenor.Sensor.Utils;
using System;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    [Serializable]
    [DataContract]
    public class AlarmDef
    {
        [DataMember]
        public AlarmType AlarmType { get; set; }       

        [DataMember]
        public float ValueLow { get; set; }

        [DataMember]
        public float ValueHigh { get; set; }

        [DataMember]
        public float Deadband { get; set; }

    }


    [Serializable]
    [DataContract]
    public class Alarm
    {
        [DataMember]
        public float Value { get; set; }

        [DataMember]
        public AlarmDef AlarmThreshold { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Time is kept as text, so its format is whatever the code that builds the Alarm writes
        /// into it.
        /// </summary>
        [DataMember]
        public string Time { get; set; }

        [DataMember]
        public AlarmCategory Category { get; set; }

        public string ToJsonString()
        {
            return JsonUtil.ToJsonString<Alarm>(this);
        }

        /// <summary>
        /// The human-readable form is just Message, so it is null or empty exactly when Message is.
        /// </summary>
        public string ToHumanString()
        {
            return Message;
        }
    }

}
