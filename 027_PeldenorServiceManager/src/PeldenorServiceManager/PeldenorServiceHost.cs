using System;
using System.ServiceModel;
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
        private IDisposable _gatewayAPI;
        private IDisposable _firmwareAPI;
        private WebServiceHost _servicesHost;

        public PeldenorServiceHost()
        {
            ServiceName = "PeldenorEnterpriseGateway";
        }

        public void Start(string[] args)
        {
            OnStart(args);
        }

        protected override void OnStart(string[] args)
        {
            PeldenorLogger.Instance.Info("Starting Peldenor Enterprise Gateway.");
            SDKLogger.Instance.ErrorLogHandler = msg => PeldenorLogger.Instance.Error(msg);
            SDKLogger.Instance.WarningLogHandler = msg => PeldenorLogger.Instance.Warn(msg);
            SDKLogger.Instance.InfoLogHandler = msg => PeldenorLogger.Instance.Info(msg);
            if (MeasurementUtil.Instance.TypeUnitOptions == null)
            {
                PeldenorLogger.Instance.Error("units.json is missing beside the program: no unit conversions.");
            }
            PeldenorSFGlobalSettings.Instance.LoadSettings();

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

            _servicesHost = new WebServiceHost(core, new Uri(GlobalParameters.Instance.ServicesURL));
            _servicesHost.AddServiceEndpoint(typeof(IServicesManager), new WebHttpBinding(), "");
            _servicesHost.Open();
            PeldenorLogger.Instance.Info("Services manager listening on " + GlobalParameters.Instance.ServicesURL);
        }

        protected override void OnStop()
        {
            _servicesHost?.Close();
            _firmwareAPI?.Dispose();
            _gatewayAPI?.Dispose();
            foreach (var name in PeldenorCoreService.Instance.GetServices())
            {
                PeldenorCoreService.Instance.StopService(name);
            }
            PeldenorLogger.Instance.Info("Peldenor Enterprise Gateway stopped.");
        }
    }
}
