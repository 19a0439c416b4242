/*
 * IDevice implementation that keeps its identity and configuration in plain settable properties
 * and links to another IDevice through Parent. Connect and Disconnect report success at once
 * without touching any channel, since the class holds none. GetAdditionalDeviceConfig answers with
 * null. The auto-properties are filled in by callers, and no method in this class reads or checks
 * them.
 */
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;

namespace Peldenor.Sensor
{
    public class ChildDevice : IDevice
    {
        public CommunicationProxy Proxy
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Settings, Meta, ID, Name and Source accept any value, null included, with no validation
        /// and no change notification.
        /// </summary>
        public DeviceSettings Settings { get ; set ; }
        public DeviceDescripter Meta { get ; set ; }
        public string ID { get ; set ; }
        public string Name { get ; set ; }
        public string Source { get ; set ; }

        /// <summary>
        /// Parent is plain storage: nothing in this class reads it, so setting it has no side
        /// effect here.
        /// </summary>
        public IDevice Parent { get; set; }

        public event MeasurementHandler OnMeasurementsReceived;
        public event MeasurementMetaHandler OnMeasurementMetaUpdate;
        public event MetaDataHandler OnMetaDataUpdated;
        public event DeviceEventHandler OnDeviceEventReceived;
        public event DeviceAliasHandler OnDeviceAliasChanged;

        public bool ClearAlarmDef(SetAlarmDef request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true with no I/O, so a caller's connect step always passes for this device type.
        /// </summary>
        public bool Connect()
        {
            return true;
        }

        /// <summary>
        /// Likewise reports success without releasing anything, so Connect and Disconnect can be
        /// called in any order and any number of times.
        /// </summary>
        public bool Disconnect()
        {
            return true;
        }

        public bool FoundGlobalSensorUnit(string unit, string measurementType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null, not an empty string, is what signals that no extra configuration exists, so
        /// callers must check for null before parsing the result.
        /// </summary>
        public string GetAdditionalDeviceConfig()
        {
            return null;
        }

        public AlarmDef GetAlarmDef(string source, string channel)
        {
            throw new NotImplementedException();
        }

        public List<SetAlarmDef> GetAlarmDefs()
        {
            throw new NotImplementedException();
        }

        public List<RegisterDescripter> GetDeviceAdjustableProperties()
        {
            throw new NotImplementedException();
        }

        public DeviceStates GetDeviceState()
        {
            throw new NotImplementedException();
        }

        public object GetDeviceTwinData()
        {
            throw new NotImplementedException();
        }

        public List<MeasurePointExt> GetMeasurePoints()
        {
            throw new NotImplementedException();
        }

        public DeviceRuntimeParams GetRuntimeParams(string deviceID)
        {
            throw new NotImplementedException();
        }

        public List<ValueConversion> GetValueConversions()
        {
            throw new NotImplementedException();
        }

        public bool RemoveRegisterDescripter(RegisterDescripter reg)
        {
            throw new NotImplementedException();
        }

        public bool SetAdditionalDeviceConfig(string deviceConfig)
        {
            throw new NotImplementedException();
        }

        public bool SetAlarmDef(SetAlarmDef request)
        {
            throw new NotImplementedException();
        }

        public bool SetAlarmDefs(List<SetAlarmDef> defs)
        {
            throw new NotImplementedException();
        }

        public void SetEndPointAddr(int slaveID)
        {
            throw new NotImplementedException();
        }

        public bool SetMeasurePoints(List<MeasurePointExt> mps)
        {
            throw new NotImplementedException();
        }

        public bool SetMeasureUnit(string name, string channel, string unit)
        {
            throw new NotImplementedException();
        }

        public bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            throw new NotImplementedException();
        }

        public bool SetSensorConfig(string nodeID, Dictionary<string, SensorConfiguration> SensorConfiguration)
        {
            throw new NotImplementedException();
        }

        public bool SetValueConversion(ValueConversion vc)
        {
            throw new NotImplementedException();
        }

        public bool Start()
        {
            throw new NotImplementedException();
        }

        public bool Stop()
        {
            throw new NotImplementedException();
        }

        public bool UpdateRegisterDescripter(RegisterDescripter reg)
        {
            throw new NotImplementedException();
        }

        public bool UpdateRegisterValues(List<RegisterDescripter> regs, string deviceID = null)
        {
            throw new NotImplementedException();
        }

        public bool WriteDeviceParams<T>(string source, string channel, T value)
        {
            throw new NotImplementedException();
        }
    }
}
