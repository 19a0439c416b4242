using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    /// <summary>
    ///     The purpose of this class is to store all deivce-related information
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceSettings
    {
        /// <summary>
        ///     Device name
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }

        /// <summary>
        ///     Port configuration for the device
        /// </summary>
        [DataMember]
        public CommParams CommParams { get; set; }

        /// <summary>
        ///     Communication Protocol (e.g. Peldenor-Packet, ASCII-Packet)
        /// </summary>
        [DataMember]
        public ProtocolType Protocol { get; set; }

        /// <summary>
        ///     Credential for accessing device (e.g. username and password)
        /// </summary>
        [DataMember]
        public DeviceCredential Credential { get; set; }

        /// <summary>
        ///     Pull definition for Modbus Protocol!
        /// </summary>
        /// <remarks>Modbus Customization</remarks>
        [DataMember]
        public DevicePullDefinition DevicePullDefs { get; set; }

        /// <summary>
        ///     Alarm Configurations
        /// </summary>
        [DataMember]
        public DeviceAlarmSetting AlarmSettings { get; set; }

        /// <summary>
        ///     Run-time parameters
        /// </summary>
        [DataMember]
        public DeviceRuntimeParams RuntimeParams { get; set; }

        /// <summary>
        ///     Device location: longitude, latitude, altitude
        /// </summary>
        [DataMember]
        public GeoLocation CurrentLocation { get; set; }

        /// <summary>
        ///     Device family
        /// </summary>
        [DataMember]
        public string Family { get; set; }

        /// <summary>
        ///     Device model
        /// </summary>
        [DataMember]
        public string Model { get; set; }

        /// <summary>
        ///     Sensor connected to device
        /// </summary>
        [DataMember]
        public Dictionary<string, SensorConfiguration> Sensors {
            get; set;
        }

        /// <summary>
        ///     Value Conversion Configuration, e.g. fahrenheit conversion
        /// </summary>
        [DataMember]
        public ValueConversionSetting ValueConversionSetting {
            get; set;
        }

        /// <summary>
        /// Disconnect from the device after reading. It is recommended to disconnect USB devices when not communicating to prevent locking the device from other applications.
        /// </summary>
        [DataMember]
        public bool DisconnectAfterRead {
            get; set;
        }

        /// <summary>
        /// Additional key-value pairs encoded in Base64
        /// </summary>
        [DataMember]
        public string AdditionalSettings
        {
            get; set;
        }

        /// <summary>
        /// Indicate if the current connection is encrypted
        /// </summary>
        [DataMember]
        public bool SecureConnection {
            get; set;
        }

        /// <summary>
        /// Indicate if SDK filter the same reading
        /// </summary>
        [DataMember]
        public bool FilterDuplicateReading {
            get; set;
        }

        /// <summary>
        /// CommParams, Protocol and CurrentLocation are not set here, so CommParams must be
        /// assigned before GetDeviceID, GetDeviceSource or the parameterless Save are called.
        /// DisconnectAfterRead starts as true.
        /// </summary>
        public DeviceSettings()
        {
            DevicePullDefs        = new DevicePullDefinition();
            AlarmSettings         = new DeviceAlarmSetting();
            RuntimeParams         = new DeviceRuntimeParams();
            Sensors               = new Dictionary<string, SensorConfiguration>();
            ValueConversionSetting = new ValueConversionSetting();
            DisconnectAfterRead   = true;
            Credential            = new DeviceCredential();
            SecureConnection      = false;
        }

        /// <summary>
        ///     Get unique device identified based on device address and endpoint
        /// </summary>
        /// <returns></returns>
        public virtual string GetDeviceID()
        {
            // DataReceiver devices are keyed by name alone. All others are keyed by address and
            // endpoint; for example, address 5 and endpoint 2 give "5_2".
            if (Protocol == ProtocolType.DataReceiver)
            {
                return DeviceName;
            }

            return string.Format("{0}_{1}", CommParams.DeviceAddress, CommParams.EndPointAddress);
        }

        /// <summary>
        ///     Get endpoint address
        /// </summary>
        /// <returns></returns>
        public virtual string GetDeviceSource()
        {
            return CommParams.EndPointAddress.ToString();
        }

        /// <summary>
        ///     Save the device instance
        /// </summary>
        /// <param name="path"></param>
        public virtual bool Save(string path)
        {
            try {
                // The top-level flag is copied into RuntimeParams before writing, so the saved
                // runtime params always match it. Load repeats the same copy.
                RuntimeParams.DisconnectAfterRead = DisconnectAfterRead;
                // These three types are registered as known types so instances of them in the
                // object graph can be written. Load registers the same list, and the two lists
                // must stay in step or saved files will not read back.
                var SerializerObk            =  new DataContractJsonSerializer(typeof (DeviceSettings),
                                                                               new[] {
                                                                                        typeof (UsbParams),
                                                                                        typeof (SerialCommParams),
                                                                                        typeof (TCPCommParams)
                                                                                      });
                // FileMode.Create replaces any existing file at the path. It does not create
                // missing directories.
                using (FileStream stream = new FileStream(path, FileMode.Create)) {
                            SerializerObk.WriteObject(stream, this);
                        }
                    
                        return true;
            }
            catch (Exception ex) {
                // Every failure, including a missing directory, is logged by message only and
                // reported as false. Nothing propagates to the caller.
                SDKLogger.Instance.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        ///     Save device instance to device directory
        /// </summary>
        /// <returns></returns>
        public virtual bool Save()
        {
            // Builds "<exe dir>/devices/<id>.json". Path.GetFileName keeps only the last segment
            // of the id, so an id of "a/b" is saved as "b.json". The devices folder must already
            // exist, or Save(path) returns false.
            string path = EnvUtil.GetCurrentExePath();
            path        = Path.Combine(path, "devices", Path.GetFileName(GetDeviceID()) + ".json");
            return Save(path);
        }

        /// <summary>
        ///     Load a device instance from file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DeviceSettings Load(string path)
        {
            // Unlike Save, this method does not catch exceptions, so a missing file or unreadable
            // JSON reaches the caller.
            var deviceDataSerializer =  new DataContractJsonSerializer(typeof (DeviceSettings),
                                                                       new[] {
                                                                                typeof (UsbParams),
                                                                                typeof (SerialCommParams),
                                                                                typeof (TCPCommParams)
                                                                              });
            using (FileStream stream = new FileStream(path, FileMode.Open)) {
                        var settings = deviceDataSerializer.ReadObject(stream) as DeviceSettings;
                        // Data contract deserialization does not run the constructor, so members
                        // absent from the file come back null. These checks restore the
                        // constructor defaults. Sensors and Credential get no such fallback.
                        if (settings.RuntimeParams == null) {
                            settings.RuntimeParams = new DeviceRuntimeParams();
                        }

                        if (settings.AlarmSettings == null) {
                            settings.AlarmSettings = new DeviceAlarmSetting();
                        }

                        if (settings.DevicePullDefs == null) {
                            settings.DevicePullDefs = new DevicePullDefinition();
                        }

                        if (settings.ValueConversionSetting == null) {
                            settings.ValueConversionSetting = new ValueConversionSetting();
                        }
                        // The top-level DisconnectAfterRead overrides whatever RuntimeParams held
                        // in the file. If the file lacks the flag, it reads as false, not the
                        // constructor's true.
                        settings.RuntimeParams.DisconnectAfterRead = settings.DisconnectAfterRead;
                        return settings;
                    }
        }
    }
}
