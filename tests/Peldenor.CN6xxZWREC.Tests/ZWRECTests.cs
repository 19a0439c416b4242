using System;
using System.Linq;
using Peldenor.Configuration.ZWREC;
using Peldenor.Gateway.Tests;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.ZWRec;
using Xunit;

namespace Peldenor.CN6xxZWREC.Tests
{
    // The network settings are written only by ZWRECSettingViewModel.UpdateNetwork, a WPF view model (it asks through a
    // MessageBox and holds Visibility properties), which cannot load under Mono: the write is not tested here. The reads
    // and the end-device list live in ZWRECDeviceViewModel.
    public class ZWRECTests
    {
        [Fact]
        public void Receiver_network_settings_and_end_devices_are_read_over_Modbus_TCP()
        {
            // Writing 0x100 + n to the control register selects end device n; reading it then shows 0x80 when n is paired.
            using (var peer = new DevicePeer(behaviours: "{kind:'lookup',at:[" + (int)ZWRECModbusRegisters.CONTROL_REGISTER + "],base:256,values:[3,17],hit:128,miss:0}"))
            {
                // Each register holds two version parts, high byte first: 0x0102 and 0x0304 read
                // back as 1.2.3.4.
                peer.Registers[(int)ZWRECModbusRegisters.MODBUS_REG_SYS_MAIN_APP_FW_VER] = 0x0102;
                peer.Registers[(int)ZWRECModbusRegisters.MODBUS_REG_SYS_MAIN_APP_FW_VER + 1] = 0x0304;
                SetAddress(peer, ZWRECModbusRegisters.MODBUS_REG_ENET_IP_ADDR, 192, 168, 7, 200);
                SetAddress(peer, ZWRECModbusRegisters.MODBUS_REG_ENET_SUBNET_ADDR, 255, 255, 255, 0);
                SetAddress(peer, ZWRECModbusRegisters.MODBUS_REG_ENET_GATEWAY_ADDR, 192, 168, 7, 1);
                // ReadPanId returns 5 from this register, so the read takes 13106 off what the
                // receiver stores.
                peer.Registers[(int)ZWRECModbusRegisters.MODBUS_REG_JENNIC_PANID] = 13106 + 5;

                var ds = new DeviceSettings
                {
                    CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = peer.Port, EndPointAddress = 1, CommandTimeout = 1000 },
                    Protocol = ProtocolType.Modbus_TCP,
                    Model = "ZWREC"
                };
                var logger = new TestLogger();
                // The inner using disposes the view model, stopping its refresh, before the peer
                // it talks to closes.
                using (var dvm = new ZWRECDeviceViewModel(ds, logger))
                {
                    Assert.True(dvm.IsMe());
                    Assert.Equal(new Version(1, 2, 3, 4), dvm.DeviceVersion);
                    Assert.Equal("192.168.7.200", dvm.ReadIPAddress());
                    Assert.Equal("255.255.255.0", dvm.ReadSubNetMask());
                    Assert.Equal("192.168.7.1", dvm.ReadGateWay());
                    Assert.Equal(5, dvm.ReadPanId());

                    // The receiver itself (-1) and its paired end devices, refreshed every 2 s.
                    CN6xxTests.WaitFor(() => string.Join(",", EndDevices(dvm)) == "-1,3,17");
                    Assert.All(dvm.ConnectedDevices.ToArray(), d => Assert.Equal("192.168.7.200", d.IPAddress));
                    Assert.All(dvm.ConnectedDevices.ToArray(), d => Assert.Equal(5, d.PanId));
                    // Any error or critical logged during the reads or the refresh fails the test
                    // here.
                    Assert.Empty(logger.Errors);
                }
            }
        }

        private static void SetAddress(DevicePeer peer, ZWRECModbusRegisters register, byte a, byte b, byte c, byte d)
        {
            peer.Registers[(int)register] = (ushort)(a << 8 | b);
            peer.Registers[(int)register + 1] = (ushort)(c << 8 | d);
        }

        private static int[] EndDevices(ZWRECDeviceViewModel dvm)
        {
            // Null entries are skipped and the ids sorted, so the comparison does not depend on
            // the order the refresh fills the list.
            return dvm.ConnectedDevices.ToArray().Where(qq => qq != null).Select(ss => ss.DeviceId).OrderBy(x => x).ToArray();
        }
    }
}
