/*
 * Runs the MQTT service against a broker the test starts itself on a free port. A watcher client
 * subscribed under the instance prefix checks that a polled reading is published. It then sends
 * back a changed copy of the published runtime parameters and waits for the device settings to
 * take them. The global parameters, set before the services are created, give the topic prefix,
 * the client ID in the command topic and the broker address. The class fixture provides the data
 * store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Peldenor.DataStore.Tests;
using Peldenor.Gateway.Tests;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldenor.Services.Tests
{
    /// <summary>
    /// The gateway's MQTT service on a broker started by the test, with the data store on the MongoDB stand-in.
    /// </summary>
    public class MqttServiceTests : IClassFixture<MongoStandIn>
    {
        /// <summary>
        /// The system picks an unused port, which is released again for the broker to bind.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Polls at most 100 times at 100 ms and returns the last value even when done never held.
        /// </summary>
        internal static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            var value = get();
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = get();
            }
            return value;
        }

        [Fact]
        public void ReadingsArePublishedAndRuntimeMessagesReachTheDeviceService()
        {
            int port = FreePort();
            var broker = new MqttBroker(port);
            broker.Start();
            var gp = GlobalParameters.Instance;
            gp.EnableMqtt = false; // the test runs the broker itself
            gp.BundleReading = true;
            // The instance ID forms the first level of every published topic, gw1/<device
            // id>/D/....
            gp.InstanceID = "gw1";
            // The client ID appears in the command topic devices/gw1client/<device id> used below.
            gp.MQTTSettings = new MQTTSettings { Broker = "127.0.0.1", Port = port, ClientID = "gw1client" };
            var core = PeldenorCoreService.Instance;
            // If the default service already exists, creation fails and the existing one is used.
            core.CreateService(PeldenorCoreService.DefaultDeviceServiceName, ServiceTypes.DeviceService);
            var ds = core.GetDeviceService();
            var mqtt = new MQTTService("MQTT");
            var peer = new DevicePeer();
            var watcher = new MqttClient("127.0.0.1", port);
            string id = null;
            try
            {
                Assert.True(mqtt.Start());
                mqtt.SubscribeTo(ds.UniqueName);
                var received = new ConcurrentQueue<MqttMsgPublishEventArgs>();
                watcher.MqttMsgPublishReceived += (s, e) => received.Enqueue(e);
                Assert.Equal(MqttClient.CONN_ACCEPTED, watcher.Connect("watcher"));
                watcher.Subscribe(new[] { "gw1/#" }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });

                peer.SetFloat(0, 21.5f);
                var settings = new DeviceSettings
                {
                    Family = "generic",
                    Model = "modbus",
                    DeviceName = "tank",
                    CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = peer.Port, EndPointAddress = 1, CommandTimeout = 3000, AsyncRead = true }
                };
                settings.RuntimeParams.PullInterval = 1;
                settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>
                {
                    new RegisterDescripter { Name = "Temp", Register = 0, ValueType = "float", Enabled = true }
                };
                id = settings.GetDeviceID();
                ds.AddDevice(id, settings, false);

                // Returns the first message on exactly that topic, or null after about ten
                // seconds.
                Func<string, MqttMsgPublishEventArgs> message = topic => WaitFor(() => received.FirstOrDefault(m => m.Topic == topic), m => m != null);
                var reading = message("gw1/" + id + "/D/MEASUREMENT");
                Assert.NotNull(reading);
                Assert.Contains("21.5", Encoding.ASCII.GetString(reading.Message));

                // the runtime parameters the gateway published, changed and sent back on its command topic
                var runtime = message("gw1/" + id + "/D/RUNTIME");
                Assert.NotNull(runtime);
                var changed = JObject.Parse(Encoding.ASCII.GetString(runtime.Message));
                // Both changes go back in one message on the command topic, not retained.
                changed["PullInterval"] = 3;
                changed["DeviceRuntimeName"] = "tank-renamed";
                watcher.Publish("devices/gw1client/" + id, Encoding.ASCII.GetBytes(changed.ToString()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                var device = ds.Devices[id];
                Assert.Equal("tank-renamed", WaitFor(() => device.Settings.DeviceName, n => n == "tank-renamed"));
                // The interval is checked only after the name changed, since both came in the same
                // message.
                Assert.Equal(3, device.Settings.RuntimeParams.PullInterval);
            }
            finally
            {
                // id stays null when the test failed before the device was added, so nothing is
                // deleted then.
                if (id != null)
                {
                    ds.DeleteDevice(id);
                }
                // Disconnect is skipped when the watcher never connected.
                if (watcher.IsConnected)
                {
                    watcher.Disconnect();
                }
                mqtt.Stop();
                peer.Dispose();
                broker.Stop();
            }
        }
    }
}
