/*
 * Checks that the OPC UA service mirrors polled devices as nodes and values. Also checks that the
 * OPC DA service passes client writes through to a device and publishes nothing without a licence.
 * Both services subscribe to the one default device service, which DeviceService() creates on
 * first use and reuses afterwards. Devices come from a DevicePeer on loopback, and each test
 * deletes its devices and items in finally blocks.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Opc.Ua;
using Peldenor.Infrastructure.Core;
using Peldenor.Infrastructure.Core.PeldenorOPC;
using Peldenor.Gateway.Tests;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using ufOpcSvrCustCoreNet;
using ufOpcSvrCustShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldenor.Opc.Tests
{
    public class OpcServiceTests
    {
        /// <summary>
        /// Settings are loaded first. The default device service is created only when the core has
        /// none, and the result of that creation is not checked.
        /// </summary>
        private static DeviceService DeviceService()
        {
            PeldenorSFGlobalSettings.Instance.LoadSettings();
            var core = PeldenorCoreService.Instance;
            if (core.GetDeviceService() == null)
            {
                core.CreateService(PeldenorCoreService.DefaultDeviceServiceName, ServiceTypes.DeviceService);
            }
            return core.GetDeviceService();
        }

        /// <summary>
        /// A generic Modbus TCP device (generic.json: a float in registers 0-1) on the peer, polled every second.
        /// </summary>
        private static string AddDevice(DeviceService ds, DevicePeer peer, float value)
        {
            peer.SetFloat(0, value);
            var settings = new DeviceSettings
            {
                DeviceName = "meter",
                Family = "generic",
                Model = "modbus",
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = peer.Port, EndPointAddress = 1 }
            };
            settings.RuntimeParams.PullInterval = 1;
            ds.AddDevice(settings.GetDeviceID(), settings);
            return settings.GetDeviceID();
        }

        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            T value = get();
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = get();
            }
            return value;
        }

        [Fact]
        public void AddressSpaceFollowsAPolledDevice()
        {
            var ds = DeviceService();
            var opc = new OPCService("opc");
            opc.SubscribeTo(ds.UniqueName);
            Assert.True(opc.Start());
            // Device nodes use the device ID as a string identifier in the instance namespace,
            // whose index is looked up at run time.
            var nodes = opc.Server.NodeManager;
            var root = nodes.Find(ExpandedNodeId.ToNodeId(ObjectIds.PeldenorOPCDevices, opc.Server.NamespaceUris));
            ushort ns = (ushort)opc.Server.NamespaceUris.GetIndex(Namespaces.PeldenorOPC + "/Instance");
            using (var peer = new DevicePeer())
            {
                string id = AddDevice(ds, peer, 21.5f);
                try
                {
                    // The as cast gives null for a missing node or one of another type, so NotNull
                    // covers both cases.
                    var device = nodes.Find(new NodeId(id, ns)) as SensingEndDeviceState;
                    Assert.NotNull(device);
                    // The devices root must hold a forward reference to the device node.
                    Assert.Contains(root.GetReferences(), r => r.TargetId.Equals(device.NodeId) && !r.IsInverse);
                    Assert.Equal("modbus", device.Model.Value);

                    // Searches for the value node again on every call because it appears only
                    // after a poll. Until then the lambda returns null, which the WaitFor
                    // condition allows for.
                    Func<SensingValueState> value = () => device.GetReferences().Where(r => !r.IsInverse)
                        .Select(r => nodes.Find(r.TargetId)).OfType<SensingValueState>().FirstOrDefault();
                    Assert.Equal(21.5f, WaitFor(value, v => v != null && v.Value.Value == 21.5f).Value.Value);
                    // Value node identifiers start with the device ID followed by a dot.
                    Assert.StartsWith(id + ".", value().NodeId.Identifier.ToString());

                    peer.SetFloat(0, 30.25f);
                    Assert.Equal(30.25f, WaitFor(() => value().Value.Value, v => v == 30.25f));
                }
                finally
                {
                    ds.DeleteDevice(id);
                }
                // After deletion, both the device node and every root reference whose target
                // begins with the ID must be gone.
                Assert.Null(nodes.Find(new NodeId(id, ns)));
                Assert.DoesNotContain(root.GetReferences(), r => r.TargetId.Identifier.ToString().StartsWith(id));
            }
            opc.Dispose();
        }

        /// <summary>
        /// Imports the native library's client write entry point; the test expects 0 back from a
        /// successful write.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int OpcClientWrite([MarshalAs(UnmanagedType.LPWStr)] string itemId, [MarshalAs(UnmanagedType.Struct)] object value);

        /// <summary>
        /// Records the last write as source/channel=value instead of sending it anywhere.
        /// </summary>
        private sealed class RecordingDevice : Device
        {
            public string Written;

            public override bool WriteDeviceParams<T>(string source, string channel, T value)
            {
                Written = string.Format("{0}/{1}={2}", source, channel, value);
                return true;
            }
        }

        [Fact]
        public void OpcDaWriteReachesTheDevice()
        {
            var ds = DeviceService();
            var da = new OPCDAService("opcda");
            da.SubscribeTo(ds.UniqueName);
            Assert.True(da.Start());
            var items = new ufOpcSvrCustCore();
            var device = new RecordingDevice();
            // Placed straight into the Devices map under "rec", the prefix of the item ID written
            // below, without going through AddDevice.
            ds.Devices["rec"] = device;
            try
            {
                items.AddItem("rec.SetPoint1", VarEnum.VT_R8, 0.0, QualityEnum.OPC_QUALITY_GOOD, true, true, 100, false);
                Assert.Equal(0, OpcClientWrite("rec.SetPoint1", 12.5));
                // The item ID "rec.SetPoint1" reaches the device as source SetPoint1 with an empty
                // channel, and the item keeps the written 12.5.
                Assert.Equal("SetPoint1/=12.5", device.Written);
                Assert.Equal(12.5, items.GetItem("rec.SetPoint1").value);
            }
            finally
            {
                IDevice removed;
                ds.Devices.TryRemove("rec", out removed);
                items.RemoveItem("rec.SetPoint1");
                da.Stop();
            }
        }

        [Fact]
        public void OpcDaPublishesNoItemsWithoutLicence()
        {
            var ds = DeviceService();
            var da = new OPCDAService("opcda");
            da.SubscribeTo(ds.UniqueName);
            Assert.True(da.Start());
            int polls = 0;
            MeasurementHandler polled = (d, m) => polls++;
            ds.OnMeasurementsReceived += polled;
            using (var peer = new DevicePeer())
            {
                string id = AddDevice(ds, peer, 21.5f);
                try
                {
                    // At least two polls give the DA service updates to act on before the item is
                    // looked for.
                    Assert.True(WaitFor(() => polls, n => n >= 2) >= 2);
                    // OPCDAService checks the licence on every update: no licence here, so no item for the device's first source
                    Assert.ThrowsAny<Exception>(() => new ufOpcSvrCustCore().GetItem(id.Replace('.', '_') + ".Temperature"));
                }
                finally
                {
                    // The handler is removed before the device is deleted so this counter stops
                    // growing.
                    ds.OnMeasurementsReceived -= polled;
                    ds.DeleteDevice(id);
                    da.Stop();
                }
            }
        }
    }
}
