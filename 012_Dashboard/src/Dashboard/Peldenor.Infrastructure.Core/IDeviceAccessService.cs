/*
 * Declares the HTTP GET endpoints, with JSON responses, for reading and writing device registers
 * and for listing, describing, adding, deleting and configuring devices. Each call names the
 * owning service in the service query parameter. UriTemplate binds the other query values to
 * method parameters by name and converts them to the parameter types. Every operation is a GET,
 * including those that add, delete or reconfigure devices, so all arguments travel in the query
 * string.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Peldenor.Sensor;

namespace Peldenor.Infrastructure.Core
{
    [ServiceContract]
    public interface IDeviceAccessService
    {
        /// <summary>
        /// Reads one register of a device at an integer address; the result type is left open as
        /// object.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Register/GetValue?service={serviceName}&deviceID={deviceID}&address={address}", ResponseFormat = WebMessageFormat.Json)]
        object GetValue(string serviceName, string deviceID, int address);

        [OperationContract]
        [WebGet(UriTemplate = "Register/SetValue?service={serviceName}&deviceID={deviceID}&address={address}&value={value}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult SetValue(string serviceName, string deviceID, int address, object value);

        [OperationContract]
        [WebGet(UriTemplate = "Device/GetDeviceList?service={serviceName}", ResponseFormat = WebMessageFormat.Json)]
        string[] GetDeviceList(string serviceName);

        [OperationContract]
        [WebGet(UriTemplate = "Device/GetDeviceMeta?service={serviceName}&deviceID={deviceID}", ResponseFormat = WebMessageFormat.Json)]
        object GetDeviceMetaData(string serviceName, string deviceID);

        [OperationContract]
        [WebGet(UriTemplate = "Device/AddUSBDevice?service={serviceName}&name={name}&port={port}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult AddUSBDevice(string serviceName, string name, string port);

        /// <summary>
        /// The serial line parameters are all plain integers, given in the query as baud, databit,
        /// parity and stopbit.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Device/AddSerialDevice?service={serviceName}&name={name}&port={port}&baud={baud}" +
            "&databit={databit}&parity={parity}&stopbit={stopbit}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult AddSerialDevice(string serviceName, string name, string port, int baud, int databit, int parity, int stopbit);

        /// <summary>
        /// The query key address binds to the addr parameter, and port is an integer here, unlike
        /// the string port of the USB and serial variants.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Device/AddTCPDevice?service={serviceName}&name={name}&address={addr}&port={port}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult AddTCPDevice(string serviceName, string name, string addr, int port);

        [OperationContract]
        [WebGet(UriTemplate = "Device/DeleteDevice?service={serviceName}&name={name}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult DeleteDevice(string serviceName, string name);

        /// <summary>
        /// Reached at Device/SetDeviceBus, with the bus address passed as busAddr.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Device/SetDeviceBus?service={serviceName}&name={name}&busAddr={busAddr}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult SetDeviceEndPointAddress(string serviceName, string name, int busAddr);

        /// <summary>
        /// Reached at Device/Set; the protocol query value is bound to the ProtocolType parameter.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Device/Set?service={serviceName}&name={name}&protocol={protocol}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult SetProtocol(string serviceName, string name, ProtocolType protocol);
    }

}
