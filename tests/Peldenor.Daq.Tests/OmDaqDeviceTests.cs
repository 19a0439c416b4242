/*
 * Tests the DAQ driver by building it from USB settings and the meta provider's first descriptor,
 * then running one poll through Start and Stop while capturing what OnMeasurementsReceived
 * delivers. One test checks that each configured channel yields a single reading carrying its
 * unit. The other checks that an entry whose name has no channel number produces no measurement
 * event at all.
 */
using System.Collections.Generic;
using System.Linq;
using Peldenor.OMDaq2401;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Xunit;

namespace Peldenor.Daq.Tests
{
    public class OmDaqDeviceTests
    {
        private static OMDaqDevice CreateDevice(params RegisterDescripter[] channels)
        {
            var settings = new DeviceSettings
            {
                CommParams = new UsbParams { DeviceAddress = "DAQ2401-TEST", CommandTimeout = 2000 },
                Family = "DAQ",
                Model = "OM_DAQ_USB",
                DeviceName = "daq"
            };
            settings.RuntimeParams.PullInterval = 60;
            // Channel names such as Channel05 identify the hardware channel, as the second test's
            // name-only entry "Ch" shows.
            settings.DevicePullDefs.RegisterRequestList = channels.ToList();
            var meta = OmDAQ2401MetaProvider.Instance.GetSupportedDeviceDescripters()[0];
            return new OMDaqDevice(settings, null, meta);
        }

        private static Dictionary<string, List<MeasuredValue>> Poll(OMDaqDevice device)
        {
            Dictionary<string, List<MeasuredValue>> readings = null;
            // Keeps only the last batch raised; readings stays null if the event never fires.
            device.OnMeasurementsReceived += (d, m) => readings = m;
            // The capture depends on the event having fired before Stop returns, and the
            // error-path test depends on it not firing.
            device.Start();
            device.Stop();
            return readings;
        }

        [Fact]
        public void PollScansEachConfiguredChannelOnTheDemoUnit()
        {
            var device = CreateDevice(
                new RegisterDescripter { Name = "Channel00", Type = "Temperature", Unit = "Celsius" },
                new RegisterDescripter { Name = "Channel05", Type = "Voltage", Unit = "V" });

            var readings = Poll(device);

            Assert.NotNull(readings);
            Assert.Equal(new[] { "Channel00", "Channel05" }, readings.Keys.ToArray());
            var tc = Assert.Single(readings["Channel00"]);
            var volts = Assert.Single(readings["Channel05"]);
            Assert.InRange(tc.Value, 0f, 10f);
            Assert.InRange(volts.Value, 0f, 10f);
            Assert.Equal("Celsius", tc.Meta.Units);
            Assert.Equal("V", volts.Meta.Units);
            // Connect still succeeds after the poll, and Disconnect leaves the proxy reporting not
            // connected.
            Assert.True(device.Connect());
            device.Disconnect();
            Assert.False(device.Proxy.IsConnected);
        }

        [Fact]
        public void ChannelEntryWithoutChannelNumberTakesTheDeviceErrorPath()
        {
            var device = CreateDevice(new RegisterDescripter { Name = "Ch", Unit = "V" });

            Assert.Null(Poll(device));
        }
    }
}
