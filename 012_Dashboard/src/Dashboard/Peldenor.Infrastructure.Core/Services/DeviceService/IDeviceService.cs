/*
 * Declares the callbacks a listener implements for device addition and removal. It also declares
 * an internal device service contract in which only SetPullingInterval is a web operation. The
 * other members are plain interface methods that add, remove and configure devices by name and
 * read or write their descriptor.
 */
using System;
using Peldenor.Sensor;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Peldenor.Infrastructure.Core
{
    public interface IDeviceChangeListener
    {
        void DeviceAddedHandler(object sender, IDevice device);

        void DeviceDeletedHandler(object sender, IDevice device);
    }

    [ServiceContract]
    interface IDeviceService
    {
        [OperationContract]
        [WebGet(UriTemplate = "Service/SetInterval?serviceid={identity}&interval={interval}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult SetPullingInterval(string identity, uint interval);

        void AddDevice(string name, DeviceSettings ds, bool saveSettings);

        void DeleteDevice(string name);

        void SetDeviceEndPointAddress(string name, int EndPointAddress);

        void SetProtocol(string name, ProtocolType protocol);

        void SetDeviceMeta(string name, DeviceDescripter meta);

        DeviceDescripter GetDeviceMeta(string name);
    }
}
