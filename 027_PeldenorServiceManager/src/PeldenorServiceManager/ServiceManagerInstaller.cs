/*
 * Lets installer tooling register the gateway as an automatically starting service that runs as
 * LocalSystem. It also creates an event log with a source of the same name. Before installing, it
 * uninstalls any existing service named "PeldenorEnterpriseGateway" so that a reinstall does not
 * clash with a duplicate. Errors in that step are ignored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace Peldenor.Infrastructure.ServiceManager
{
    [RunInstaller(true)]
    [DisplayName("Peldenor Service")]
    public class ServiceManagerInstaller : Installer
    {
        private ServiceProcessInstaller _process;
        private ServiceInstaller _service;
        private EventLogInstaller _logger;
        private IContainer components;
        public ServiceManagerInstaller()
        {
            _process = new ServiceProcessInstaller();
            _process.Account = ServiceAccount.LocalSystem;

            _service = new ServiceInstaller();
            _service.StartType = ServiceStartMode.Automatic;
            _service.DisplayName = "Peldenor Enterprise Gateway";
            _service.ServiceName = "PeldenorEnterpriseGateway";
            _service.Description =
                "Provides functions for managing peldenor devices and sensor data";

            _logger = new EventLogInstaller();
            _logger.Source = "Peldenor Enterprise Gateway";
            _logger.Log = "Peldenor Enterprise Gateway";

            Installers.Add(_process);
            Installers.Add(_service);
            Installers.Add(_logger);

            this.BeforeInstall += ServiceManagerInstaller_BeforeInstall;
        }

        void ServiceManagerInstaller_BeforeInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            // Takes a snapshot of every service installed on the machine.
            List<ServiceController> scList = new List<ServiceController>(ServiceController.GetServices());
            // An exception stops the loop and is swallowed, so installation continues either way.
            try
            {
                foreach (var sc in scList)
                {
                    ServiceInstaller uninstall = new ServiceInstaller();
                    uninstall.Context = new System.Configuration.Install.InstallContext();
                    // The fresh context is replaced by this installer's context, so the uninstall
                    // logs through and reads the same parameters as the install.
                    uninstall.Context = this.Context;
                    if (sc.ServiceName == "PeldenorEnterpriseGateway")
                    {
                        uninstall.ServiceName = _service.ServiceName;
                        // Passing null gives the uninstall no saved state.
                        uninstall.Uninstall(null);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the designer container when it exists, then the base installer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

    }
}
