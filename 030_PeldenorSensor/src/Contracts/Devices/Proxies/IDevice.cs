/*
 * Declares the device contract that callers use to drive a sensor device and receive its data. The
 * delegates here carry a device together with an event or an alias; for add and delete, they carry
 * a sender plus the device. The interface is marked as a WCF service contract. It exposes identity
 * and settings properties, a Parent link to another device, five events that push measurements,
 * metadata, device events and alias changes, and a mix of lifecycle, alarm, unit, register and
 * configuration methods. Several of these methods are marked in their comments as specific to one
 * device family.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Peldenor.Sensor
{
    #region Delegates
    public delegate void DeviceEventHandler(IDevice device, IPeldenorEvent peldenorEvent);
    public delegate void DeviceAliasHandler(IDevice device, DeviceAlias deviceAlias);
    public delegate void DeviceAddHandler(object sender, IDevice e);
    public delegate void DeviceDeleteHandler(object sender, IDevice e);
    
    #endregion
    [ServiceContract]
    public interface IDevice
    {
        #region Public Properties

        #region Essential fields
        CommunicationProxy Proxy { get; }
        DeviceSettings Settings { get; set; }
        DeviceDescripter Meta { get; set; }
        /// <summary>
        /// serial # or instrument ID
        /// </summary>
        string ID { get; set;}
        string Name { get; set; }
        string Source { get; set; }
        
        IDevice Parent { get; set; }
        #endregion
        #endregion
        #region Events
        /// <summary>
        /// Handlers receive the sending device plus measured values grouped in lists under string
        /// keys.
        /// </summary>
        event MeasurementHandler OnMeasurementsReceived;
        event MetaDataHandler OnMetaDataUpdated;
        event DeviceEventHandler OnDeviceEventReceived;
        event MeasurementMetaHandler OnMeasurementMetaUpdate;
        event DeviceAliasHandler OnDeviceAliasChanged;
        #endregion Events

        #region Public Methods
        /// <summary>
        /// Only Start, Stop, Disconnect, Connect and SetEndPointAddr carry OperationContract, so in
        /// WCF only these five form the service operations; the other methods are reachable only
        /// through the .NET interface.
        /// </summary>
        [OperationContract]
        bool Start();
        [OperationContract]
        bool Stop();
        [OperationContract]
        bool Disconnect();//close port
        [OperationContract]
        bool Connect();//open port
        //For ModBus only
        [OperationContract]
        void SetEndPointAddr(int slaveID);
        DeviceStates GetDeviceState();
        List<MeasurePointExt> GetMeasurePoints();
        bool SetMeasurePoints(List<MeasurePointExt> mps);
        AlarmDef GetAlarmDef(string source, string channel);
        List<SetAlarmDef> GetAlarmDefs();
        bool SetAlarmDefs(List<SetAlarmDef> defs);
        bool SetAlarmDef(SetAlarmDef request);
        bool ClearAlarmDef(SetAlarmDef request);
        bool SetValueConversion(ValueConversion vc);//for XR410
        List<ValueConversion> GetValueConversions();//for XR410
        DeviceRuntimeParams GetRuntimeParams(string deviceID);
        bool SetRuntimeParams(DeviceRuntimeParams param);
        bool SetMeasureUnit(string name, string channel, string unit);
        List<RegisterDescripter> GetDeviceAdjustableProperties();
        bool UpdateRegisterDescripter(RegisterDescripter reg);
        bool RemoveRegisterDescripter(RegisterDescripter reg);
        bool SetSensorConfig(string nodeID, Dictionary<string, SensorConfiguration> SensorConfiguration) ; //only PEG
        bool SetAdditionalDeviceConfig(string deviceConfig);//only XR_IoT
        string GetAdditionalDeviceConfig();//only XR_IoT
        bool WriteDeviceParams<T>(string source, string channel, T value); //only ACTL
        /// <summary>
        /// deviceID defaults to null, so callers may leave it out.
        /// </summary>
        bool UpdateRegisterValues(List<RegisterDescripter> regs, string deviceID = null);
        object GetDeviceTwinData();//ACTL
        bool FoundGlobalSensorUnit(string unit, string measurementType);//ACTL
        #endregion Public Methods
    }
}
