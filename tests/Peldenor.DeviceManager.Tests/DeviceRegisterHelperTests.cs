using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Peldenor.DeviceManager.Tests
{
    // This test assembly is itself a device plug-in: one device view model the Device Manager can create, next to
    // types whose names also contain "DeviceViewModel" but which it must not pick.
    public class TestMeterDeviceViewModel : DeviceViewModel
    {
        public TestMeterDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds) { }

        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            return false;
        }
    }

    public class ADeviceViewModelList
    {
    }

    public class ChildOnlyDeviceViewModel : DeviceViewModel
    {
        public ChildOnlyDeviceViewModel(DeviceViewModel parent, IUILogger iLog) : base(parent) { }
    }

    public class DeviceRegisterHelperTests
    {
        [Fact]
        public void RegisterNewDevice_takes_the_device_view_model_type_of_the_plugin()
        {
            var helper = new DeviceRegisterHelper();

            var defs = helper.RegisterNewDevice(typeof(TestMeterDeviceViewModel).Assembly.Location);

            var def = Assert.Single(defs);
            Assert.Equal(typeof(TestMeterDeviceViewModel), def.ViewModelType);
            Assert.Equal("TestMeter", def.Model);
            Assert.Same(def, Assert.Single(helper.AllDevices));
            // The auto-scan probes with the first connection: a serial one.
            Assert.Equal(ConnectionType.RS485, def.CommParams.Keys.First());
        }

        [Fact]
        public void RegisterNewDevice_refuses_a_dll_without_a_device_view_model()
        {
            var helper = new DeviceRegisterHelper();

            Assert.Throws<InvalidOperationException>(() => helper.RegisterNewDevice(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location));
            Assert.Empty(helper.AllDevices);
        }

        [Fact]
        public void PrepareDeviceLibrary_loads_the_plugins_in_RegisteredDevices_and_keeps_their_auto_scan_choice()
        {
            var folder = DeviceRegisterHelper.LibraryFolder;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(typeof(TestMeterDeviceViewModel).Assembly.Location, Path.Combine(folder, "TestMeter.dll"));
                File.Copy(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location, Path.Combine(folder, "NotADevice.dll"));

                var helper = new DeviceRegisterHelper();
                helper.PrepareDeviceLibrary().Wait();

                var def = Assert.Single(helper.AllDevices);
                Assert.Equal(typeof(TestMeterDeviceViewModel).FullName, def.ViewModelType.FullName);
                Assert.True(def.AutoScan);

                def.AutoScan = false;
                helper.UpdateAllDevicesAutoScan();

                var next = new DeviceRegisterHelper();
                next.PrepareDeviceLibrary().Wait();
                Assert.False(Assert.Single(next.AllDevices).AutoScan);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
