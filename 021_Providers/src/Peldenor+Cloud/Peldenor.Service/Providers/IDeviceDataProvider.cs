/*
 * Declares the contract for storing and reading per-gateway device data: twin entries grouped by
 * ThingEntityType, measurements and events. Every member except DeleteDeviceEventsAsync takes a
 * gateway ID first. Readers come in single-device and gateway-wide forms, and the wider forms
 * return string-keyed dictionaries. Twin getters return plain object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldenor.Sensor;

namespace Peldenor.Service.Providers
{
    /// <summary>
    /// Numbering starts at 1, so default(ThingEntityType), which is 0, matches no named member.
    /// </summary>
    public enum ThingEntityType
    {
        MeasurementMeta = 1,
        Properties = 2,
        Attributes = 3,
        Runtime = 4
    }

    public interface IDeviceDataProvider
    {
        Task CreateTablesIfNotExist(string gatewayID);
        object GetDeviceTwinData(string gatewayID, string deviceID, ThingEntityType type, string name);
        /// <summary>
        /// These overloads differ in scope: a device with a type, a whole gateway with a type, or a
        /// device with no type filter. The last two are told apart only by the second parameter's
        /// type.
        /// </summary>
        object GetDeviceTwinDataAll(string gatewayID, string deviceID, ThingEntityType type);
        object GetDeviceTwinDataAll(string gatewayID, ThingEntityType type);
        object GetDeviceTwinDataAll(string gatewayID, string deviceID);
        /// <summary>
        /// The value always arrives as a string, with isObject as a separate flag.
        /// </summary>
        Task<bool> SetDeviceTwinData(string gatewayID, string deviceID, ThingEntityType thingType, bool isObject, string name, string value);

        Task<object> GetDeviceDataAsync(string gatewayID, string ID, string start, string end);
        List<NamedMeasurement> GetLastDeviceData(string gatewayID, string deviceID);
        /// <summary>
        /// The gateway-wide form returns lists of the same element type in a dictionary keyed by
        /// string.
        /// </summary>
        Dictionary<string, List<NamedMeasurement>> GetLastDeviceData(string gatewayID);
        Task<List<DeviceEvent>>  GetDeviceEventAsync(string gatewayID, string deviceID, EventType evtType, string start, string end);
        List<DeviceEvent> GetLastDeviceEvent(string gatewayID, string deviceID, EventType evtType);
        Dictionary<string, List<DeviceEvent>> GetLastDeviceEvents(string gatewayID, EventType evtType);
        /// <summary>
        /// This returns a two-level map of int-to-int counts and, unlike the other event readers,
        /// takes no EventType.
        /// </summary>
        Dictionary<string, Dictionary<int, int>> GetLastDeviceEventCounts(string gatewayID);

        Task<bool> SetDeviceEventAsync(string gatewayID, string deviceID, long timestamp, EventType evtType, string value);
        Task<bool> SetDeviceDataAsync(string gatewayID, string deviceID, DeviceData data);
        Task<bool> SetDeviceDataAggregatedAsync(string gatewayID, string deviceID, DeviceData data);
        /// <summary>
        /// These take no deviceID and write a whole list for one gateway in one call.
        /// </summary>
        Task<bool> SetMultiDeviceDataAsync(string gatewayID, List<IDedDeviceData> ldata);
        Task<bool> SetMultiDeviceDataAggregatedAsync(string gatewayID, List<IDedDeviceData> ldata);
        Task<bool> UpdateDeviceLastEventAsync(string gatewayID, string deviceID, long timestamp, EventType evtType, string value);
        /// <summary>
        /// Here evtType comes before timestamp, the reverse of SetDeviceEventAsync and
        /// UpdateDeviceLastEventAsync. The overloads split after the shared four parameters.
        /// </summary>
        Task<bool> UpdateDeviceEventAsync(string gatewayID, string deviceID, EventType evtType, long timestamp, string email, string value, string comments, LogType logType);
        Task<bool> UpdateDeviceEventAsync(string gatewayID, string deviceID, EventType evtType, long timestamp, string value, bool reviewed);
        Task<bool> DeleteDeviceEventsAsync(EventDeleteCondition cond);
    }
}
