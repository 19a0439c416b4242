using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    /// <summary>
    ///     Represents the states for an end-device
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceStates
    {
        /// <summary>
        /// This field backs Status, so the timestamp side effect runs only through the property.
        /// </summary>
        private string _status;

        /// <summary>
        ///     Device ID
        /// </summary>
        [DataMember]
        public string DeviceID {
            get; set;
        }

        /// <summary>
        ///     Device name
        /// </summary>
        [DataMember]
        public string DeviceName {
            get; set;
        }

        /// <summary>
        ///     Device Family
        /// </summary>
        [DataMember]
        public string Family {
            get; set;
        }

        /// <summary>
        ///     Device model
        /// </summary>
        [DataMember]
        public string Model {
            get; set;
        }

        private float _batteryLevel;
        private float _deviceVoltage;
        private string _rssi;
        private string _successRate;

        /// <summary>
        /// Device status message, e.g. offline, etc.
        /// </summary>
        [DataMember]
        public string Status {
            get
            {
                return _status;
            } 
            // Setting Status, BatteryLevel, DeviceVoltage, Rssi or SuccessRate stamps
            // LastUpdateTime with the current UTC time in the "o" round-trip format. A change to
            // any of them therefore counts as an update.
            set
            {
                _status = value;
                LastUpdateTime = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>
        /// Indicate if this device state cannot be updated regularly, e.g. the device
        /// is used by other routine process.
        /// </summary>
        [DataMember]
        public bool Locked {
            get; set;
        }
        /// <summary>
        /// Indicate if the a read took place to get the meta data for a device
        /// </summary>
        [DataMember]
        public bool AlarmCleared { get; set; } = true;

        [DataMember]
        public SensorDeviceMetaDirectReadWrite SensorDeviceMetaDirectReadWrite {
            get; set;
        }

        /// <summary>
        ///     Number of device or sensors connected to a PC, i.e. the actual number of active USB or TCP devices, or keeps
        ///     track of the sensor connected channels the in sensor
        /// </summary>
        [DataMember]
        public int ConnectedDeviceChannels {
            get; set;
        }

        /// <summary>
        ///     Battery used on the device, if exists
        /// </summary>
        [DataMember]
        public bool Battery {
            get; set;
        }

        /// <summary>
        ///     Battery level; if device has battery installed
        /// </summary>
        [DataMember]
        public float BatteryLevel {
            get => _batteryLevel;
            set
            {
                _batteryLevel = value;
                LastUpdateTime = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>
        ///     Device voltage, e.g. voltage of 4166 batteries for RTU
        /// </summary>
        [DataMember]
        public float DeviceVoltage {
            get => _deviceVoltage; 
            set
            {
                _deviceVoltage = value;
                LastUpdateTime = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>
        ///     Device RSSI value
        /// </summary>
        [DataMember]
        public string Rssi {
            get => _rssi; 
            set
            {
                _rssi = value;
                LastUpdateTime = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>
        ///     Device success rate
        /// </summary>
        [DataMember]
        public string SuccessRate
        {
            get => _successRate; 
            set
            {
                _successRate = value;
                LastUpdateTime = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>
        ///     Indicate if this is a passive device (not queryable)
        /// </summary>
        [DataMember]
        public bool PassiveDevice {
            get; set;
        }

        /// <summary>
        ///     Device connected timestamp (UTC)
        /// </summary>
        [DataMember]
        public string ConnectedTime {
            get; set;
        }

        /// <summary>
        ///     Device value last updated timestamp
        /// </summary>
        [DataMember]
        public string LastUpdateTime {
            get; set;
        }

        /// <summary>
        ///     Device IP address
        /// </summary>
        [DataMember]
        public string IPAddress {
            get; set;
        }

        /// <summary>
        ///     Update the time of the last read
        /// </summary>
        [DataMember]
        public string LastReadTime {
            get; set;
        }

        /// <summary>
        ///     Firmware
        /// </summary>
        [DataMember]
        public string Firmware {
            get; set;
        }

        /// <summary>
        ///     RF firmware
        /// </summary>
        [DataMember]
        public string RFFirmware {
            get; set;
        }

        /// <summary>
        ///     Device protocol
        /// </summary>
        [DataMember]
        public string Protocol {
            get; set;
        }

        /// <summary>
        ///     Key-value pairs
        /// </summary>
        [DataMember]
        public List<KeyValue> UserDefined {
            get; set;
        }

        /// <summary>
        /// Indicates if the device is the hub device that connects other devices
        /// </summary>
        [DataMember]
        public bool IsCoordinator {
            get; set;
        }

        /// <summary>
        ///     Key-value pair class
        /// </summary>
        [Serializable]
        [DataContract]
        public class KeyValue
        {
            [DataMember]
            public string Name {
                get; set;
            }
            [DataMember]
            public string Value {
                get; set;
            }
        }

        /// <summary>
        /// Create a device state object
        /// </summary>
        public DeviceStates()
        {
            // Assigning Status through its setter already stamps LastUpdateTime. The explicit
            // stamps below make both read and update times start at construction.
            Status           = DeviceStatus.Offline.ToString();
            Battery         = false;
            LastReadTime     = DateTime.UtcNow.ToString("o");
            LastUpdateTime   = DateTime.UtcNow.ToString("o");
            PassiveDevice    = false;
            UserDefined      = new List<KeyValue>();
            IsCoordinator    = false;
        }

        /// <summary>
        ///     Output this object as a JSON string
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            return JsonUtil.ToJsonString(this);
        }

        /// <summary>
        ///     Get End-Device Status from meta data
        /// </summary>
        /// <param name="id"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public static DeviceStates GetDeviceStates(string id, Dictionary<string, string> meta)
        {
            // Any exception yields null instead of a partial state, so callers must handle null.
            // This covers a null meta and a non-numeric BatteryLevel or DeviceVoltage. float.Parse
            // uses the current culture, so "3.5" and "3,5" parse differently across machines.
            try {
                var state = new DeviceStates();
                state.DeviceID = id;
                // Keys are matched with the dictionary's own comparer. Absent keys leave the
                // defaults from the constructor.
                if (meta.ContainsKey("BatteryLevel")) {
                    state.BatteryLevel = float.Parse(meta["BatteryLevel"]);
                }
                if (meta.ContainsKey("DeviceVoltage")) {
                    state.DeviceVoltage = float.Parse(meta["DeviceVoltage"]);
                }
                if (meta.ContainsKey("Name")) {
                    state.DeviceName = meta["Name"];
                }
                if (meta.ContainsKey("SignalStrength")) {
                    state.Rssi = meta["SignalStrength"];
                }
                
                // Status is always assigned here and becomes Offline when meta has no "Status"
                // key.
                state.Status = GetEndDeviceStatus(meta);
                if (meta.ContainsKey("SuccessRate")) {
                    state.SuccessRate = meta["SuccessRate"];
                }
                if (meta.ContainsKey("Firmware")) {
                    state.Firmware = meta["Firmware"];
                }
                if (meta.ContainsKey("RFFirmware")) {
                    state.RFFirmware = meta["RFFirmware"];
                }
                // The state was just created, so ConnectedTime is always empty here and is always
                // set to now.
                if (string.IsNullOrEmpty(state.ConnectedTime)) {
                    state.ConnectedTime = DateTime.UtcNow.ToString("o");
                }
                // This is stamped after all setters so both times reflect the end of the parse.
                state.LastUpdateTime = DateTime.UtcNow.ToString("o");
                state.LastReadTime   = DateTime.UtcNow.ToString("o");

                if (meta.ContainsKey("Model")) {
                    state.Model = meta["Model"];
                }

                return state;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        ///     Get device status from Hub meta data
        /// </summary>
        /// <param name="meta"></param>
        /// <returns></returns>
        public static string GetEndDeviceStatus(Dictionary<string, string> meta)
        {
            // Only an exact "1" means Running. A missing key or any other value, such as "true" or
            // " 1", gives Offline.
            string status = DeviceStatus.Offline.ToString();

            if (meta.ContainsKey("Status")) {
                status = meta["Status"] == "1" ? DeviceStatus.Running.ToString() : DeviceStatus.Offline.ToString();
            }

            return status;
        }

        internal string ToHumanString()
        {
            return string.Format("Device Status: {0}", Status);
        }
    }
}
