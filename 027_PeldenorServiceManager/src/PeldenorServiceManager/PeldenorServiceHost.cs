/*
 * Runs the gateway as a Windows service. OnStart sends the sensor SDK's log output to the gateway
 * log, loads settings, starts the core's default device service and any licensed services, and
 * then opens three HTTP listeners: two OWIN web apps and a WCF web host that serves the core
 * itself through IServicesManager. The three listener handles are the only state kept between
 * start and stop. OnStop closes them and then stops each service the core lists.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.ServiceProcess;
using Microsoft.Owin.Hosting;
using Peldenor.Infrastructure.Core;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.ServiceManager
{
    /// <summary>
    /// The Enterprise Gateway service: the device service, the licensed services and the web hosts.
    /// </summary>
    public class PeldenorServiceHost : ServiceBase
    {
        /// <summary>
        /// This and _firmwareAPI are the handles from WebApp.Start, and disposing one stops that
        /// listener. Both stay null if OnStart throws before reaching them.
        /// </summary>
        private IDisposable _gatewayAPI;
        private IDisposable _firmwareAPI;
        private WebServiceHost _servicesHost;

        public PeldenorServiceHost()
        {
            ServiceName = "PeldenorEnterpriseGateway";
        }

        /// <summary>
        /// Public entry to the protected OnStart, so the same start sequence can run without the
        /// service control manager.
        /// </summary>
        public void Start(string[] args)
        {
            OnStart(args);
        }

        protected override void OnStart(string[] args)
        {
            PeldenorLogger.Instance.Info("Starting Peldenor Enterprise Gateway.");
            // Set first, so anything the SDK logs during the settings and core steps below already
            // reaches the gateway log.
            SDKLogger.Instance.ErrorLogHandler = msg => PeldenorLogger.Instance.Error(msg);
            SDKLogger.Instance.WarningLogHandler = msg => PeldenorLogger.Instance.Warn(msg);
            SDKLogger.Instance.InfoLogHandler = msg => PeldenorLogger.Instance.Info(msg);
            if (MeasurementUtil.Instance.TypeUnitOptions == null)
            {
                PeldenorLogger.Instance.Error("units.json is missing beside the program: no unit conversions.");
            }
            PeldenorSFGlobalSettings.Instance.LoadSettings();

            // An exception from any core step ends OnStart before any listener is opened, which
            // leaves all three handles null.
            var core = PeldenorCoreService.Instance;
            core.Init();
            core.CreateService(PeldenorCoreService.DefaultDeviceServiceName, ServiceTypes.DeviceService);
            core.StartService(PeldenorCoreService.DefaultDeviceServiceName);
            PeldenorLogger.Instance.Info("Device service started.");
            core.TryCreateLicensedServices();

            var gatewayURL = GlobalParameters.Instance.GatewayURL;
            _gatewayAPI = WebApp.Start<GatewayAPI>(gatewayURL);
            PeldenorLogger.Instance.Info("Gateway web API listening on " + gatewayURL);
            var firmwareURL = string.Format("http://{0}:{1}/", new Uri(gatewayURL).Host, GlobalParameters.Instance.FirmwareUpdatePort);
            _firmwareAPI = WebApp.Start<FirmwareUpdateAPI>(firmwareURL);
            PeldenorLogger.Instance.Info("Firmware update API listening on " + firmwareURL);

            // The core object itself is the service instance, so every services-manager request is
            // handled by that one object.
            _servicesHost = new WebServiceHost(core, new Uri(GlobalParameters.Instance.ServicesURL));
            // The empty address puts the endpoint at ServicesURL itself. The behaviour added here
            // registers its error handler when Open builds the dispatcher.
            _servicesHost.AddServiceEndpoint(typeof(IServicesManager), new WebHttpBinding(), "").Behaviors.Add(new BadRequestForFaults());
            _servicesHost.Open();
            PeldenorLogger.Instance.Info("Services manager listening on " + GlobalParameters.Instance.ServicesURL);
        }

        protected override void OnStop()
        {
            // Listeners close before the services stop, and the null checks cover a start that
            // failed part way.
            _servicesHost?.Close();
            _firmwareAPI?.Dispose();
            _gatewayAPI?.Dispose();
            foreach (var name in PeldenorCoreService.Instance.GetServices())
            {
                PeldenorCoreService.Instance.StopService(name);
            }
            PeldenorLogger.Instance.Info("Peldenor Enterprise Gateway stopped.");
        }

        /// <summary>
        /// Refuses a request the services manager can't take (e.g. Service/Create with an unknown type) with 400 and the reason:
        /// Mono can't write the SOAP fault WCF makes for it on a web endpoint, and the process ends on that.
        /// </summary>
        private class BadRequestForFaults : IEndpointBehavior, IErrorHandler
        {
            /// <summary>
            /// Replaces WCF's fault with a PeldenorServiceResult holding Result false and the
            /// exception's message, written as JSON with status 400.
            /// </summary>
            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = Message.CreateMessage(version, null, new PeldenorServiceResult { Result = false, Reason = error.Message }, new DataContractJsonSerializer(typeof(PeldenorServiceResult)));
                fault.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                fault.Properties[HttpResponseMessageProperty.Name] = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest, Headers = { { HttpResponseHeader.ContentType, "application/json; charset=utf-8" } } };
            }

            /// <summary>
            /// False leaves WCF's default handling of the error in place; the reply sent is still
            /// the one built in ProvideFault.
            /// </summary>
            public bool HandleError(Exception error) { return false; }

            /// <summary>
            /// Runs when the host opens, and adding the handler here is what makes ProvideFault
            /// apply to this endpoint's dispatcher.
            /// </summary>
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this); }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

            public void Validate(ServiceEndpoint endpoint) { }
        }
    }
}
