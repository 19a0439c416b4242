/*
 * HTTP GET endpoints, with JSON responses, for managing services by name: start, stop, create with
 * a given type, query state, list and delete.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Peldenor.Infrastructure.Core
{
    [ServiceContract]
    public interface IServicesManager
    {
        [OperationContract]
        [WebGet(UriTemplate = "Service/Start?name={name}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult StartService(string name);

        [OperationContract]
        [WebGet(UriTemplate = "Service/Stop?name={name}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult StopService(string name);

        [OperationContract]
        [WebGet(UriTemplate = "Service/Create?name={name}&type={type}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult CreateService(string name, ServiceTypes type);

        /// <summary>
        /// Returns the state enum directly instead of a PeldenorServiceResult.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Service/State?name={name}", ResponseFormat = WebMessageFormat.Json)]
        ServiceStates GetServiceState(string name);

        /// <summary>
        /// Takes no parameters and returns the names of the services.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Service/GetServices", ResponseFormat = WebMessageFormat.Json)]
        string[] GetServices();
        [OperationContract]
        [WebGet(UriTemplate = "Service/Delete?name={name}", ResponseFormat = WebMessageFormat.Json)]
        PeldenorServiceResult DeleteService(string name);

    }
}
