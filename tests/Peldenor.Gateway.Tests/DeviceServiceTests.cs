/*
 * Exercises the device service end to end against a DevicePeer answering Modbus TCP on loopback.
 * Devices are added, polled, put into and out of alarm, saved and reloaded by a second service,
 * and passive devices announce themselves over UDP. Each test builds its settings with
 * GenericModbus and writes register values into the peer. It then uses WaitFor to let the
 * background polling catch up, since readings arrive asynchronously. Devices are deleted and
 * started services stopped in finally blocks, so saved device files do not reach later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using Xunit;

namespace Peldenor.Gateway.Tests
{
    public class DeviceServiceTests
    {
        /// <summary>
        /// Two float sources, Temp at register 0 and Level at register 2, polled every second. The
        /// end point address is derived from the port and stays in 1 to 200; for port 5020 it is
        /// 5020 % 200 + 1 = 21.
        /// </summary>
        private static DeviceSettings GenericModbus(int port, string name)
        {
            var settings = new DeviceSettings
            {
                Family = "generic",
                Model = "modbus",
                DeviceName = name,
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = port, EndPointAddress = port % 200 + 1, CommandTimeout = 3000, AsyncRead = true }
            };
            settings.RuntimeParams.PullInterval = 1;
            settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>
            {
                new RegisterDescripter { Name = "Temp", Register = 0, ValueType = "float", Enabled = true },
                new RegisterDescripter { Name = "Level", Register = 2, ValueType = "float", Enabled = true }
            };
            return settings;
        }

        /// <summary>
        /// Reads get every 100 ms, at most 100 times after the first read (about ten seconds). It
        /// returns the last value even when done never held, so the caller's assertion then fails
        /// showing the value actually seen.
        /// </summary>
        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            var value = get();
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = get();
            }
            return value;
        }

        /// <summary>
        /// Yields null while the source has no reading yet, which keeps WaitFor polling instead of
        /// throwing.
        /// </summary>
        private static string Reading(DeviceService ds, string id, string source)
        {
            return ds.GetSingleLastReading(id, source, 0)?.Value;
        }

        [Fact]
        public void AddedDeviceIsPolledAndItsReadingsFollowTheDevice()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetFloat(0, 21.5f);
                peer.SetFloat(2, 7f);
                var ds = new DeviceService("poll");
                var settings = GenericModbus(peer.Port, "poll");
                // The service is never started in this test; the asserts below still expect the
                // device to be polled.
                ds.AddDevice(settings.GetDeviceID(), settings, false);
                try
                {
                    // The first Temp reading may take a poll or two. Level is then read without
                    // waiting, as the test expects it to be there once Temp is.
                    Assert.Equal("21.5", WaitFor(() => Reading(ds, settings.GetDeviceID(), "Temp"), v => v == "21.5"));
                    Assert.Equal("7", Reading(ds, settings.GetDeviceID(), "Level"));
                    // Changing the register shows that the reading follows the device rather than
                    // keeping its first value.
                    peer.SetFloat(0, 30.25f);
                    Assert.Equal("30.25", WaitFor(() => Reading(ds, settings.GetDeviceID(), "Temp"), v => v == "30.25"));
                    Assert.Equal(1, ds.GetConnectedDeviceCount());
                }
                finally
                {
                    // Runs even when an assertion fails, before the using block disposes the peer.
                    ds.DeleteDevice(settings.GetDeviceID());
                }
            }
        }

        [Fact]
        public void AlarmsFireAboveAndBelowTheirLimitsAndClear()
        {
            PeldenorSFGlobalSettings.Instance.LoadSettings();
            using (var peer = new DevicePeer())
            {
                peer.SetFloat(0, 50f);
                peer.SetFloat(2, 5f);
                var ds = new DeviceService("alarms");
                var alarmEvents = 0;
                // The handler may be raised off the test thread, so the count is kept with
                // Interlocked.Increment.
                ds.OnDeviceEventReceived += (d, e) => { if (e.EventType == "ALARM") Interlocked.Increment(ref alarmEvents); };
                ds.Start();
                // Waits for STARTED before the device is added; the outcome of the wait itself is
                // not asserted.
                WaitFor(() => ds.State, state => state == Peldenor.Infrastructure.Core.ServiceStates.STARTED);
                var settings = GenericModbus(peer.Port, "alarms");
                var id = settings.GetDeviceID();
                ds.AddDevice(id, settings, false);
                var dev = (Device)ds.Devices[id];
                try
                {
                    // Temp reads 50 against an upper limit of 40, and Level reads 5 against a
                    // lower limit of 10. Both sources are therefore expected in alarm, which is
                    // the count of 2 awaited below.
                    Assert.True(dev.SetAlarmDef(new SetAlarmDef { DeviceID = id, Source = "Temp", Channel = "0", AlarmDef = new AlarmDef { AlarmType = AlarmType.Above, ValueHigh = 40 } }));
                    Assert.True(dev.SetAlarmDef(new SetAlarmDef { DeviceID = id, Source = "Level", Channel = "0", AlarmDef = new AlarmDef { AlarmType = AlarmType.Below, ValueLow = 10 } }));
                    // Entries in Alarms may be null; the null-conditional counts them as not in
                    // alarm.
                    var alarms = WaitFor(() => dev.Alarms.Values.Count(a => a?.AlarmCategory == AlarmCategory.Alarm), n => n == 2);
                    Assert.Equal(2, alarms);
                    Assert.NotEmpty(ds.GetLastAlarms());
                    // with no database the alarms still reach the services that listen to the device service (MQTT, OPC, mail)
                    Assert.Equal(2, WaitFor(() => alarmEvents, n => n >= 2));
                    // Temp at 20 is under 40 and Level at 20 is over 10, so the alarm count is
                    // expected to fall back to 0.
                    peer.SetFloat(0, 20f);
                    peer.SetFloat(2, 20f);
                    Assert.Equal(0, WaitFor(() => dev.Alarms.Values.Count(a => a?.AlarmCategory == AlarmCategory.Alarm), n => n == 0));
                }
                finally
                {
                    ds.DeleteDevice(id);
                    ds.Stop();
                }
            }
        }

        [Fact]
        public void DevicesComeBackInANewDeviceServiceUntilDeleted()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetFloat(0, 1f);
                var settings = GenericModbus(peer.Port, "saved");
                var id = settings.GetDeviceID();
                // Saved devices live in a devices folder next to the executable, one JSON file
                // named after the device ID.
                var file = Path.Combine(EnvUtil.GetCurrentExePath(), "devices", id + ".json");
                var first = new DeviceService("first");
                first.Start();
                WaitFor(() => first.State, state => state == Peldenor.Infrastructure.Core.ServiceStates.STARTED);
                // Passing true saves the device, which is why the file must exist right after.
                first.AddDevice(id, settings, true);
                Assert.True(File.Exists(file));
                // The first service is stopped and disposed before the second starts, so the
                // device can reach the second only through the saved file.
                first.Stop();
                first.Dispose();

                var second = new DeviceService("second");
                second.Start();
                // The second service loads saved devices while starting, hence the wait instead of
                // an immediate check.
                Assert.True(WaitFor(() => second.Devices.ContainsKey(id), found => found));
                Assert.Equal("generic", second.Devices[id].Settings.Family);
                // Deleting through the second service also removes the file.
                second.DeleteDevice(id);
                Assert.False(File.Exists(file));
                second.Stop();
            }
        }

        [Fact]
        public void FactoryRefusesAnUnknownModel()
        {
            // Port 1 is never contacted because the factory rejects the model first.
            var settings = GenericModbus(1, "unknown");
            settings.Model = "no-such-model";
            // Assert.Throws requires the thrown type to be exactly Exception, not a subclass.
            var ex = Assert.Throws<Exception>(() => DeviceFactory.CreateDevice(settings));
            Assert.Contains("not supported", ex.Message);
        }

        [Fact]
        public void PassiveReceiverDecodesWiFiLinesAndEchoesTheSequence()
        {
            var port = GatewayStartTests.FreePort();
            var receiver = new DeviceNtfReceiver(new PassiveDataReceiverSettings { Port = port, Type = PassiveConnectionType.UDP }) { IsReady = true };
            var added = new List<IDevice>();
            receiver.OnDeviceAdded += (s, d) => added.Add(d);
            using (var udp = new UdpClient(0))
            {
                // Receive throws after three seconds instead of blocking the test when no reply
                // comes.
                udp.Client.ReceiveTimeout = 3000;
                var to = new IPEndPoint(IPAddress.Loopback, port);
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The first line is a status line and the second carries two values. For each, the
                // reply must equal the text before the first semicolon, 1 and then 7.
                foreach (var line in new[] { "1;AA:BB:CC:00:00:01;status;END;deviceid:probe1\r\n", "7;AA:BB:CC:00:00:01;deviceid:probe1;+24.5 C;+46.1 %RH\r\n" })
                {
                    var bytes = Encoding.ASCII.GetBytes(line);
                    udp.Send(bytes, bytes.Length, to);
                    Assert.Equal(line.Split(';')[0], Encoding.ASCII.GetString(udp.Receive(ref from)));
                }
            }
            var dev = Assert.Single(added);
            // Values are stored by position under sources "0" and "1"; waiting for "1" means both
            // values of the second line are decoded.
            var readings = WaitFor(() => ((Device)dev).LastMeasurements, m => m.ContainsKey("1"));
            receiver.Dispose();
            // The colons of the second field become dashes in the ID, while the deviceid field
            // supplies the name.
            Assert.Equal("AA-BB-CC-00-00-01", dev.ID);
            Assert.Equal("probe1", dev.Name);
            // "+24.5 C" becomes 24.5 under source "0", and the text after the number in "+46.1
            // %RH" becomes the units of source "1".
            Assert.Equal(24.5f, readings["0"][0].Value);
            Assert.Equal("%RH", readings["1"][0].Meta.Units);
        }

        [Fact]
        public void PassiveDeviceReloadsFromItsSavedFileAndIsDeleted()
        {
            const string id = "AA-BB-CC-00-00-09";
            // The port is set globally before the service is built; the test reads it back from
            // the service's receiver settings.
            GlobalParameters.Instance.PassiveReceiverPort = GatewayStartTests.FreePort().ToString();
            var first = new DeviceService("wifi");
            first.Start();
            WaitFor(() => first.State, state => state == Peldenor.Infrastructure.Core.ServiceStates.STARTED);
            using (var udp = new UdpClient(0))
            {
                var to = new IPEndPoint(IPAddress.Loopback, first.Settings.DataReceiverSettings.Port);
                foreach (var line in new[] { "1;AA:BB:CC:00:00:09;status;END;deviceid:wifi9\r\n", "7;AA:BB:CC:00:00:09;deviceid:wifi9;+21.5 C\r\n" })
                {
                    udp.Send(Encoding.ASCII.GetBytes(line), line.Length, to);
                }
            }
            Assert.True(WaitFor(() => first.Devices.ContainsKey(id), found => found));
            WaitFor(() => ((Device)first.Devices[id]).LastMeasurements, m => m.ContainsKey("0"));
            // an alarm limit saves the passive device to devices/<name>.json
            Assert.True(((Device)first.Devices[id]).SetAlarmDef(new SetAlarmDef { DeviceID = id, Source = "0", Channel = "0", AlarmDef = new AlarmDef { AlarmType = AlarmType.Above, ValueHigh = 40 } }));
            // The saved file is named after the device name from the deviceid field, wifi9, not
            // after the ID.
            var file = Path.Combine(EnvUtil.GetCurrentExePath(), "devices", "wifi9.json");
            Assert.True(File.Exists(file));

            // A fresh port is taken because the first service is still running on its own.
            GlobalParameters.Instance.PassiveReceiverPort = GatewayStartTests.FreePort().ToString();
            var second = new DeviceService("wifi2");
            second.Start();
            // The second service finds the passive device from the saved file alone, with no UDP
            // traffic.
            Assert.True(WaitFor(() => second.Devices.ContainsKey(id), found => found));
            // Deleting through the first service removes both its entry and the file that the
            // second service loaded.
            first.DeleteDevice(id);
            Assert.False(first.Devices.ContainsKey(id));
            Assert.False(File.Exists(file));
            first.Stop();
            second.Stop();
        }

        [Fact]
        public void BuiltInGenericModelsCannotBeUnregistered()
        {
            var registry = DeviceRegistrationHelper.Instance;
            // The built-in generic modbus model stays: unregistering returns false, Find still
            // returns it, and no custom devices are listed.
            Assert.False(registry.UnRegisterNewDevice(new DeviceDescripter { Model = "modbus" }));
            Assert.NotNull(registry.Find("generic", "modbus"));
            Assert.Empty(registry.GetCustomDevices());
        }
    }
}
