using System;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Represents the base class to communicate events across Peldenor logical boundaries
    /// </summary>
    /// <remarks>
    /// An PeldenorEvent represents a notification from peldenor sdk, service or wdk to the application layer (eg client or windows service) 
    /// </remarks>
    public class PeldenorBaseEvent : IPeldenorEvent
    { 
        /// <summary>
        /// Gets or sets the device id that is the source of the event
        /// </summary>
        /// <remarks>This value is always required</remarks>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the element (such as channel or sensor) within the device that is the source
        /// of the event. This can be empty if the source of the event is the device
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets the type of event
        /// </summary>
        /// <remarks>
        /// This is determined by the event instance type
        /// </remarks>
        public string EventType
        {
            // EventType has no setter and comes from the virtual GetEventType. Subclasses change
            // it by overriding that method.
            get
            {
                return this.GetEventType();
            }
        }

        /// <summary>
        /// Message appears in ToString, while ToHumanString overrides use HumanMessage instead.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Human-readable message
        /// </summary>
        public string HumanMessage
        {
            get; set;
        }


        /// <summary>
        /// Gets or sets the timestamp in UTC that the event occured
        /// </summary>
        /// <remarks>
        /// This is stored as ticks with DateTime.Ticks
        /// </remarks>
        public double Timestamp { get; set; }

        /// <summary>
        /// Event string
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public PeldenorBaseEvent()
        {
            // Ticks are stored in a double. Current values are around 6.4e17, above 2^53, so they
            // round to multiples of 128 ticks, about 12.8 microseconds.
            this.Timestamp = System.DateTime.UtcNow.Ticks;

        }

        /// <summary>
        /// Returns a string represenation of the event
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The value is cast back to ticks and marked UTC so ToLocalTime converts to the
            // machine's time zone. A value outside the DateTime range throws
            // ArgumentOutOfRangeException.
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc);
            return String.Format("{0} occurred at {1}: {2}", this.EventType, dateTime.ToLocalTime(), Message);
        }

        /// <summary>
        /// Gets the string representation of the event type
        /// </summary>
        /// <returns></returns>
        public virtual string GetEventType()
        {
            return "EVENT";
        }

        /// <summary>
        /// Get human-readable
        /// </summary>
        /// <returns></returns>
        public virtual string ToHumanString()
        {
            return "Undefined";
        }
    }

    /// <summary>
    /// Represents the base class for device events
    /// </summary>
    public class PeldenorDeviceEvent : PeldenorBaseEvent
    {
        /// <summary>
        /// Creates a string representation of the event
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format is "<type> occurred at <local time>, <DeviceID>.<Source>: <Message>". An
            // empty Source leaves "dev.:".
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc);
            return String.Format("{0} occurred at {1}, {2}.{3}: {4}", this.EventType, dateTime.ToLocalTime(),
                this.DeviceID, this.Source, this.Message);
        }
    }

    /// <summary>
    /// An alarm event. Channel appears only in ToString, while ToHumanString reports Source and
    /// HumanMessage.
    /// </summary>
    public class MeasurementAlarmEvent : PeldenorDeviceEvent
    {
        /// <summary>
        ///  Gets or sets the name of the channel that the alarm occurred on
        /// </summary>
        public string Channel { get; set; }
        /// <summary>
        /// AlarmType is not used by any of the formatting below.
        /// </summary>
        public string AlarmType { get; set; }

        /// <summary>
        /// Returns a string representation of the alarm event
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc);
            return String.Format("{0} occurred at {1}, {2}.{3}.{4}: {5}", this.EventType, 
                dateTime.ToLocalTime(), this.DeviceID, this.Source, this.Channel, this.Message);
        }

        /// <summary>
        /// Gets the event type. Always "ALARM"
        /// </summary>
        /// <returns></returns>
        public override string GetEventType()
        {
            return "ALARM";
        }

        /// <summary>
        /// Get human-readable
        /// </summary>
        /// <returns></returns>
        public override string ToHumanString()
        {
            // ToLongTimeString prints only the local time of day, in the current culture, with no
            // date.
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc).ToLocalTime();
            return "Occurred at: " +dateTime.ToLongTimeString() + ". Source ID: " + this.Source + ". Alarm: " + this.HumanMessage;
        }
    }

    /// <summary>
    /// Represents a device exception (not an alarm)
    /// </summary>
    public class PeldenorDeviceExceptionEvent : PeldenorDeviceEvent
    {
        /// <summary>
        /// Gets the event type. Always "EXCEPTION"
        /// </summary>
        /// <returns></returns>
        public override string GetEventType()
        {
            // This class does not override ToHumanString, so it returns "Undefined".
            return "EXCEPTION";
        }
    }

    /// <summary>
    /// Represents the base class for device events
    /// </summary>
    public class DeviceStatusUpdateEvent : PeldenorDeviceEvent
    {
        /// <summary>
        /// Gets the event type. Always "STATUS"
        /// </summary>
        /// <returns></returns>
        public override string GetEventType()
        {
            return "STATUS";
        }

        /// <summary>
        /// Get human-readable
        /// </summary>
        /// <returns></returns>
        public override string ToHumanString()
        {
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc).ToLocalTime();
            return "Occurred at: " + dateTime.ToLongTimeString() + ". Source ID: " + this.Source + ". Event: " + this.HumanMessage;
        }
    }

    /// <summary>
    /// Represents the base class for device events
    /// </summary>
    public class DeviceRuntimeUpdateEvent : PeldenorDeviceEvent
    {
        /// <summary>
        /// Gets the event type. Always "RUNTIME"
        /// </summary>
        /// <returns></returns>
        public override string GetEventType()
        {
            return "RUNTIME";
        }

        /// <summary>
        /// Get human-readable
        /// </summary>
        /// <returns></returns>
        public override string ToHumanString()
        {
            System.DateTime dateTime = new System.DateTime((long)this.Timestamp, System.DateTimeKind.Utc).ToLocalTime();
            return "Occurred at: " + dateTime.ToLongTimeString() + ". Source ID: " + this.Source + ". Runtime update: " + this.HumanMessage;
        }
    }

    /// <summary>
    /// Single-channel registers use 0x1xx and all-channel registers use 0x5xx, with matching low
    /// bytes for readings, firmware and status. For example, READINGS 0x101 (257) pairs with
    /// ALL_READINGS 0x501 (1281). Reset does not follow the pattern: 0x105 versus 0x504.
    /// </summary>
    public class CommonRegisterClass
    {
        /// <summary>
        /// Get reading for this register. This is NOT used for writing to device
        /// </summary>
        public const int READINGS = 0x101;
        /// <summary>
        /// Set firmware version. This is NOT configurable on devices
        /// </summary>
        public const int FW_VERSION = 0x102;
        /// <summary>
        /// Set device status. This is NOT configurable on devices
        /// </summary>
        public const int STATUS = 0x103;
        /// <summary>
        /// Set device update rate. (Client Weight) in minutes. 
        /// </summary>
        /// <remarks>
        /// This value MUST keep the value of the of 32-bit integer of number of minutes
        /// </remarks>
        public const int UPDATE_INTERVAL = 0x104;
        /// <summary>
        /// Hard reset this device. Writing 1, or 2 to this register tries to hard reset this attached device.
        /// Device may or may not perform operations after receiving this signal. 
        /// </summary>
        public const int RESET = 0x105;

        /// <summary>
        /// Readings for the all the connected channels
        /// </summary>
        public const int ALL_READINGS = 0x501;

        /// <summary>
        /// FW Versions for all connected channels (read only)
        /// </summary>
        public const int ALL_FW_VERSION = 0x502;
        /// <summary>
        /// Status for all connected channels (read only)
        /// </summary>
        public const int ALL_STATUS = 0x503;
        /// <summary>
        /// Soft reset this device. Device may or may not perform operations after receiving this signal.
        /// Writing 1 to this register performs a soft reset to all connected channels.
        /// </summary>
        public const int ALL_RESET = 0x504;
        /// <summary>
        /// Set OMEGAtrak devices to stay online for 7 days
        /// </summary>
        public const int ALL_STAY_ON = 0x505;
    }
}
