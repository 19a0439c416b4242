/*
 * Exercises Modbus-based drivers against DevicePeer, an in-process register table. Tests load
 * values at register addresses, create the driver on the peer's port and check the measurement
 * dictionary keyed by channel. Covers a generic descriptor-driven device, a generic ASCII device,
 * and model drivers whose firmware, names and units are read from registers. Also covers a
 * set-point write and a peer that speaks RTU framing.
 */
using System.Linq;
using Peldenor.Gateway.Tests;
using Peldenor.Sensor;
using Xunit;

namespace Peldenor.Drivers.Tests
{
    public class ModbusDriverTests
    {
        [Fact]
        public void GenericModbusReadsDescriptorRegisterAndReportsException()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetFloat(0, 12.5f);
                // The Counter channel reads this 32-bit word as the float 123456.
                peer.SetUInt32(4, 123456);
                var dev = Drive.Create(GenericDevice.GenericDeviceMetaProvider.Instance, "modbus", peer.Port);
                var r = Drive.Measure(dev);
                Assert.Equal(12.5f, r["Temperature"][0].Value);
                Assert.Equal(123456f, r["Counter"][0].Value);
                // Changed in place; the next Measure must return the new value.
                peer.SetFloat(0, -3.25f);
                Assert.Equal(-3.25f, Drive.Measure(dev)["Temperature"][0].Value);
                // A Modbus exception reply is a read error: that channel is left out, the others are still read.
                peer.Table.Exceptions.Add(new Peldenor.DeviceStandIn.ExceptionRange { From = 0, To = 0, Code = 2 });
                // A direct Read returns the Modbus exception code, 2 here, as its result.
                Assert.Equal(2, dev.Read<int, float>(0, out float v));
                r = Drive.Measure(dev);
                Assert.False(r.ContainsKey("Temperature"));
                // Humidity is still reported although no value was stored for it.
                Assert.True(r.ContainsKey("Humidity"));
            }
        }

        [Fact]
        public void GenericAsciiSendsCommandAndParsesReply()
        {
            // The reply carries an explicit sign and CRLF, which the parser accepts as 21.75.
            using (var peer = Peer.Ascii(cmd => cmd == "TEMP" ? "+21.75\r\n" : "?\r\n"))
            {
                var dev = Drive.Create(GenericDevice.GenericDeviceMetaProvider.Instance, "ascii", peer.Port);
                Assert.Equal(21.75f, Drive.Measure(dev)["Temperature"][0].Value);
            }
        }

        [Fact]
        public void iServer2ReadsFirmwareProbeNamesUnitsAndValues()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetUInt32(114, 0x01020304);
                // Regs sets one 16-bit register directly, where SetFloat and SetUInt32 fill a
                // register pair.
                peer.Regs[435] = 2;                      // probe 1: two channels
                peer.SetString(120, "Lab iServer", 16);
                peer.SetString(592, "Probe A", 16);
                peer.SetString(496, "Inlet", 16);
                peer.SetString(504, "Outlet", 16);
                peer.Regs[441] = 0; peer.Regs[442] = 0;  // measurement type codes
                peer.SetString(568, "C", 4);
                peer.SetString(570, "C", 4);
                peer.SetFloat(408, 20.5f);
                peer.SetFloat(410, 30.5f);
                var dev = Drive.Create(iServer2.iServer2DeviceMetaProvider.Instance, "Probes", peer.Port);
                dev.ReadDeviceMeta();
                Assert.Equal("1.2.3.4", dev.GetDeviceState().Firmware);
                var alias = dev.AliasPopulatedFromDeviceAtRuntime(dev.Settings);
                Assert.Equal("Lab iServer", alias.AliasName);
                // Channel names are generated per probe and channel, while the alias name comes
                // from the device-name string.
                Assert.Equal(new[] { "Probe1_CH1", "Probe1_CH2" }, alias.AliasChannels.Select(c => c.Channel).ToArray());
                var r = Drive.Measure(dev);
                Assert.Equal(20.5f, r["Probe1_CH1"][0].Value);
                Assert.Equal(30.5f, r["Probe1_CH2"][0].Value);
            }
        }
    
        [Fact]
        public void OMDaqXLReadsAnalogAndDigitalChannels()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetFloat(530, 1.5f);
                peer.SetFloat(560, 16.5f);
                peer.SetFloat(562, 1f);
                var dev = Drive.Create(OMDaqXL.OMDAQ_XLMetaProvider.Instance, "om_daq_xl", peer.Port);
                var r = Drive.Measure(dev);
                // All 20 channels are reported even though only three registers hold values.
                Assert.Equal(20, r.Count);
                Assert.Equal(1.5f, r["Channel01"][0].Value);
                Assert.Equal(16.5f, r["Channel16"][0].Value);
                Assert.Equal(1f, r["DChannel01"][0].Value);
            }
        }

        [Fact]
        public void PlatinumReadsValuesFirmwareAndWritesSetPoint()
        {
            using (var peer = new DevicePeer())
            {
                peer.SetUInt32(514, 0x02010003);
                peer.SetFloat(528, 75.25f);
                peer.SetFloat(544, 80f);
                var dev = Drive.Create(Platinum.PlatinumMetaProvider.Instance, "platinum", peer.Port);
                dev.ReadDeviceMeta();
                Assert.Equal("2.1.0.3", dev.GetDeviceState().Firmware);
                var r = Drive.Measure(dev);
                Assert.Equal(75.25f, r["ProcessValue"][0].Value);
                Assert.Equal(80f, r["SetPoint1"][0].Value);
                // SetPoint1 is read from register 544 but written to 738, which is why the check
                // reads 738.
                Assert.True(dev.WriteDeviceParams("SetPoint1", "", 90.5f));
                Assert.Equal(90.5f, peer.GetFloat(738));
                peer.SetFloat(1604, 2.5f);
                peer.Regs[1606] = 3;
                peer.Regs[1607] = 4;
                Assert.True(dev.Connect());
                // GetSerialControl reads the values stored at 1604–1607 just above, after Connect.
                var serial = ((Platinum.PlatinumController)dev).GetSerialControl();
                Assert.Equal(2.5f, serial.SERIAL_CONTINUOUS_DATA_PE);
                Assert.Equal(3, serial.SERIAL_DATA_FORMAT_STATUS);
                Assert.Equal(4, serial.SERIAL_DATA_FORMAT_READIN);
            }
        }

        [Fact]
        public void SmartSensorReadsFirmwareSensorNamesAndValuesOverRtu()
        {
            // RTU framing instead of the peer's default, with the same register table API.
            using (var peer = new DevicePeer(rtu: true))
            {
                peer.SetUInt32(0xF002, 0x03230001);
                peer.Regs[0xF00D] = 0x0200;               // two sensors, no outputs
                peer.SetString(0xF070, "Greenhouse", 16);
                peer.SetString(0xF700, "Air", 16);
                peer.SetString(0xF708, "Soil", 16);
                peer.Regs[0xF030] = 0x0100; peer.Regs[0xF034] = 0x0100;   // TEMPERATURE
                peer.Regs[0xF032] = 0x4300; peer.Regs[0xF036] = 0x4300;   // "C"
                peer.SetFloat(0xF01E, 21.5f);
                peer.SetFloat(0xF020, 18.25f);
                var dev = Drive.Create(SmartSensor.SmartSensorMetaProvider.Instance, "smartsensor", peer.Port);
                dev.ReadDeviceMeta();
                Assert.Equal("3.35.0.1", dev.GetDeviceState().Firmware);
                var alias = dev.AliasPopulatedFromDeviceAtRuntime(dev.Settings);
                Assert.Equal("Greenhouse", alias.AliasName);
                Assert.Equal(new[] { "Air", "Soil" }, alias.AliasChannels.Select(c => c.Alias).ToArray());
                var r = Drive.Measure(dev);
                // Result keys stay Channel0 and Channel1, while the sensor names appear only as
                // aliases.
                Assert.Equal(21.5f, r["Channel0"][0].Value);
                Assert.Equal(18.25f, r["Channel1"][0].Value);
                Assert.Equal("Temperature", r["Channel0"][0].Meta.Type);
            }
        }
}
}
