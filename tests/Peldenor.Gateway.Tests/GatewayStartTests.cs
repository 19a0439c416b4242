/*
 * Starts and queries the gateway in-process. GlobalParameters.Instance and
 * PeldenorCoreService.Instance are shared by every test, so each test either points ports at
 * freshly found free loopback ports or deletes the files it causes to be written. Parallel runs
 * are disabled for the assembly because the tests share these singletons and the files beside the
 * executable. The tests cover host start and HTTP endpoints, push-receiver settings carried into a
 * newly created device service, licence refusal, and the service manager's create and delete
 * rules.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Peldenor.Infrastructure.Core;
using Peldenor.Infrastructure.ServiceManager;
using Peldenor.LicensePack;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldenor.Gateway.Tests
{
    public class GatewayStartTests
    {
        internal static int FreePort()
        {
            // Port 0 lets the OS pick a free port; stopping the listener frees it again, though
            // nothing reserves it until the caller binds it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void HostStartsDeviceServiceAndAnswersSystemInfo()
        {
            var gp = GlobalParameters.Instance;
            gp.GatewayURL = string.Format("http://127.0.0.1:{0}/", FreePort());
            gp.ServicesURL = string.Format("http://127.0.0.1:{0}/", FreePort());
            gp.FirmwareUpdatePort = FreePort().ToString();
            gp.PassiveReceiverPort = FreePort().ToString();
            gp.DBConnectionString = string.Format("mongodb://127.0.0.1:{0}", FreePort());
            // Set only in memory; the Authenticate checks below show the web API uses this current
            // value, not the initializer's.
            gp.AdminPassword = "n3w";
            var host = new PeldenorServiceHost();
            host.Start(null);
            try
            {
                var core = PeldenorCoreService.Instance;
                // Waits up to 50 × 100 ms, about 5 s, for the default device service to report
                // STARTED.
                for (int i = 0; i < 50 && core.GetServiceState(PeldenorCoreService.DefaultDeviceServiceName) != ServiceStates.STARTED; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(ServiceStates.STARTED, core.GetServiceState(PeldenorCoreService.DefaultDeviceServiceName));
                using (var client = new HttpClient())
                {
                    var info = client.GetStringAsync(gp.GatewayURL + "ZalvatiaService/SystemInfo/0").Result;
                    Assert.Contains("memoryUsage", info);
                    var login = gp.GatewayURL + "PeldenorService/Authenticate?userName=admin&password=";
                    Assert.Equal("{\"Result\":true}", client.GetStringAsync(login + "n3w").Result);
                    Assert.Equal("{\"Result\":false}", client.GetStringAsync(login + "secret").Result);
                    // An unknown service type is answered with HTTP 400.
                    Assert.Equal(HttpStatusCode.BadRequest, client.GetAsync(gp.ServicesURL + "Service/Create?name=X&type=Bogus").Result.StatusCode);
                    var services = client.GetStringAsync(gp.ServicesURL + "Service/GetServices").Result;
                    // Only the default device service exists after a clean start.
                    Assert.Equal("[\"DeviceService\"]", services);
                }
            }
            finally
            {
                // Stopped in finally so the listeners are released even when an assertion fails.
                host.Stop();
            }
        }

        [Fact]
        public void PushSettingsKeepTheDeviceServiceAtTheNextStart()
        {
            var core = PeldenorCoreService.Instance;
            var port = FreePort();
            // Settings saved through one DeviceService instance must be picked up by a differently
            // named service created afterwards.
            Assert.True(new DeviceService("push").SetDataReceiverSetttings(new PassiveDataReceiverSettings { Port = port }));
            try
            {
                Assert.True(core.CreateService("restarted", ServiceTypes.DeviceService).Result);
                core.StartService("restarted");
                using (var udp = new UdpClient(0))
                {
                    udp.Client.ReceiveTimeout = 500;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var reply = "";
                    for (int i = 0; i < 10 && reply == ""; i++)
                    {
                        // 14 is the byte length of "WW-ED server\r\n" (12 characters plus CR and
                        // LF).
                        udp.Send(Encoding.ASCII.GetBytes("WW-ED server\r\n"), 14, new IPEndPoint(IPAddress.Loopback, port));
                        // Receive timeouts are swallowed, giving up to 10 tries of 500 ms each.
                        try { reply = Encoding.ASCII.GetString(udp.Receive(ref from)); } catch (SocketException) { }
                    }
                    Assert.Contains("serverport=" + port, reply);
                }
            }
            finally
            {
                core.DeleteService("restarted");
                // Deletes the settings files written as a side effect, so other tests start from
                // defaults.
                File.Delete(GlobalParameters.FilePath);
                File.Delete(Path.Combine(EnvUtil.GetCurrentExePath(), "deviceservice.json"));
            }
        }

        [Fact]
        public void LicensedServicesAreRefusedWithoutLicence()
        {
            var core = PeldenorCoreService.Instance;
            // With no license.lic present, loading leaves edition "None" and a missing-file
            // message.
            core.LoadLicense();
            Assert.Equal("None", core.LicenceEdition);
            Assert.StartsWith("Missing license file", core.LicenseMessage);
            Assert.False(core.ValidateLicense(PeldenorLicense.ENUM_LicenseEdition.Professional));
            core.TryCreateLicensedServices();
            Assert.DoesNotContain("OPCService", core.GetServices());
            var result = core.CreateService("opc", ServiceTypes.OPCService);
            Assert.False(result.Result);
            // The refusal reason is the licence message itself.
            Assert.Equal(core.LicenseMessage, result.Reason);
        }

        [Fact]
        public void AMadeUpLicenceIsRefusedWithTheRegistrationsReason()
        {
            var file = Path.Combine(EnvUtil.GetCurrentExePath(), "license.lic");
            // Content that is not a valid licence, so loading reports the manager's
            // invalid-licence message.
            File.WriteAllText(file, "made-up");
            try
            {
                PeldenorCoreService.Instance.LoadLicense();
                Assert.Equal(PeldenorLicenseManager.InvalidLicenseErrorMessage, PeldenorCoreService.Instance.LicenseMessage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ServicesManagerCreatesReportsAndDeletesAService()
        {
            IServicesManager manager = PeldenorCoreService.Instance;
            Assert.True(manager.CreateService("second", ServiceTypes.DeviceService).Result);
            // A duplicate name is refused.
            Assert.False(manager.CreateService("second", ServiceTypes.DeviceService).Result);
            Assert.Equal(ServiceStates.READY, manager.GetServiceState("second"));
            Assert.True(manager.DeleteService("second").Result);
            // After deletion the state is UNKNOWN, and a second delete fails.
            Assert.Equal(ServiceStates.UNKNOWN, manager.GetServiceState("second"));
            Assert.False(manager.DeleteService("second").Result);
            Assert.False(manager.GetServices().Contains("second"));
        }
    }
}
