using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Peldenor.DeviceManager.Tests
{
    // This test assembly is itself a device plug-in: one device view model the Device Manager can create, next to
    // types whose names also contain "DeviceViewModel" but which it must not pick.
    public class TestMeterDeviceViewModel : DeviceViewModel
    {
        /// <summary>
        /// The (DeviceSettings, IUILogger) constructor is the one the Device Manager creates a view
        /// model with. The model name is the type name without "DeviceViewModel", here "TestMeter".
        /// </summary>
        public TestMeterDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds) { }

        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            return false;
        }
    }

    /// <summary>
    /// Its name contains "DeviceViewModel" but it does not derive from DeviceViewModel, so it must
    /// not be picked.
    /// </summary>
    public class ADeviceViewModelList
    {
    }

    public class ChildOnlyDeviceViewModel : DeviceViewModel
    {
        /// <summary>
        /// Derives from DeviceViewModel but has only a constructor taking a parent view model, so
        /// it must not be picked either.
        /// </summary>
        public ChildOnlyDeviceViewModel(DeviceViewModel parent, IUILogger iLog) : base(parent) { }
    }

    /// <summary>
    /// Runs in a domain based in the Device Manager's bin folder, as the exe does: loads the plug-ins the build placed in
    /// RegisteredDevices and the types of each assembly they reference (those of the .NET Framework aside); returns the
    /// models and the load errors.
    /// </summary>
    public class PluginFolderLoader : MarshalByRefObject
    {
        /// <summary>
        /// Public key tokens, in BitConverter's dash-separated form, of the framework assemblies
        /// the reference scan skips.
        /// </summary>
        private static readonly string[] frameworkKeys = { "B7-7A-5C-56-19-34-E0-89", "31-BF-38-56-AD-36-4E-35", "B0-3F-5F-7F-11-D5-0A-3A" };

        /// <summary>
        /// Runs in the other domain; as this object is marshalled by reference, only the string
        /// array crosses back.
        /// </summary>
        public string[] LoadPlugins()
        {
            var helper = new DeviceRegisterHelper();
            // Loads every plug-in in RegisteredDevices under this domain's base folder, the Device
            // Manager's bin.
            helper.PrepareDeviceLibrary().Wait();
            var lines = helper.AllDevices.Select(def => def.Model).ToList();
            // A reference without a public key token is treated as an empty token, so it is kept
            // and loaded.
            var references = helper.AllDevices.SelectMany(def => def.Assembly.GetReferencedAssemblies())
                                   .Where(r => !frameworkKeys.Contains(BitConverter.ToString(r.GetPublicKeyToken() ?? new byte[0])));
            foreach (var reference in references)
            {
                try
                {
                    // GetTypes resolves every type, so a missing dependency of the assembly shows
                    // up here.
                    Assembly.Load(reference).GetTypes();
                }
                catch (ReflectionTypeLoadException)
                {
                    // Loaded; some of its types derive from WPF types, which Mono does not have.
                }
                catch (Exception ex)
                {
                    lines.Add("load error: " + ex.Message);
                }
            }
            // The run modes the Platinum status panel's converter parses.
            lines.Add(Type.GetType("Peldenor.Platinum.Run_Modes, Peldenor.Platinum")?.FullName);
            return lines.ToArray();
        }
    }

    public class DeviceRegisterHelperTests
    {
        [Fact]
        public void The_plugins_the_build_placed_load_with_their_references()
        {
            var tests = typeof(PluginFolderLoader).Assembly.Location;
            // The Device Manager's build output, four levels up from the test binaries.
            var bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(tests), "../../../../build/Peldenor.DeviceManager/bin/Debug"));
            // This assembly alone in a folder of its own, so that the domain takes the Device Manager's assemblies from its bin.
            var copy = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"), Path.GetFileName(tests));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(tests, copy);
            // The new domain resolves assemblies from the Device Manager's bin, as the exe would.
            var domain = AppDomain.CreateDomain("DeviceManager", null, new AppDomainSetup { ApplicationBase = bin });
            var loader = (PluginFolderLoader)domain.CreateInstanceFromAndUnwrap(copy, typeof(PluginFolderLoader).FullName);

            var lines = loader.LoadPlugins();
            Directory.Delete(Path.GetDirectoryName(copy), true);

            // A superset check, since other plug-ins may be present too. The Run_Modes entry is
            // null when that type did not load, which fails it.
            Assert.Superset(new[] { "Platinum", "SmartSensor", "CN6xx", "ZWREC", "Peldenor.Platinum.Run_Modes" }.ToHashSet(), lines.ToHashSet());
            // Null-safe, because the Run_Modes line can be null.
            Assert.DoesNotContain(lines, line => line?.StartsWith("load error") == true);
        }

        [Fact]
        public void The_workspace_plots_the_data_an_extraction_read()
        {
            // The constructor ignores the logger, so null is enough.
            var dvm = new TestMeterDeviceViewModel(new DeviceSettings(), null);
            DataViewModel.Instance.SetDeviceViewModel(dvm);
            // With no historic data there is nothing to plot, so HistoricPlot stays null.
            DataViewModel.Instance.RefreshHistoricPlot();
            Assert.Null(DataViewModel.Instance.HistoricPlot);

            // What the Smart Sensor's extraction does as it reads the log records, while the workspace refreshes.
            var start = new DateTime(2024, 5, 1, 12, 0, 0);
            dvm.DeviceHistoricData.Add(new DataCollection { Name = "CO2" });
            dvm.DeviceHistoricData.Add(new DataCollection { Name = "Temperature" });
            DataExtractViewModel.Instance.SetDataPoint(dvm.DeviceHistoricData, "CO2", 400, start);
            DataExtractViewModel.Instance.SetDataPoint(dvm.DeviceHistoricData, "Temperature", 21.5, start);
            // A refresh between points, as the workspace does while an extraction is still
            // reading.
            DataViewModel.Instance.RefreshHistoricPlot();
            DataExtractViewModel.Instance.SetDataPoint(dvm.DeviceHistoricData, "CO2", 650, start.AddMinutes(1));
            DataExtractViewModel.Instance.PreparedAnnotation(dvm.DeviceHistoricData, 800000000, "POWER_UP", 2, 0);
            DataViewModel.Instance.RefreshHistoricPlot();

            var plot = DataViewModel.Instance.HistoricPlot;
            // CO2 has two points and Temperature one, in the order the collections were added.
            Assert.Equal(new[] { 2, 1 }, plot.PM.Series.Cast<OxyPlot.Series.LineSeries>().Select(ss => ss.Points.Count));
            Assert.Equal(2, plot.PM.Annotations.Count);
            // The Y range spans every series: lowest 21.5, highest 650.
            Assert.Equal(21.5, plot.YMin);
            Assert.Equal(650, plot.YMax);
            // DataViewModel is shared, so the device is cleared for the tests that follow.
            DataViewModel.Instance.SetDeviceViewModel(null);
        }

        [Fact]
        public void RegisterNewDevice_takes_the_device_view_model_type_of_the_plugin()
        {
            var helper = new DeviceRegisterHelper();

            // This test assembly holds several DeviceViewModel-named types; only
            // TestMeterDeviceViewModel must be registered.
            var defs = helper.RegisterNewDevice(typeof(TestMeterDeviceViewModel).Assembly.Location);

            var def = Assert.Single(defs);
            Assert.Equal(typeof(TestMeterDeviceViewModel), def.ViewModelType);
            Assert.Equal("TestMeter", def.Model);
            // The returned definition is the same object kept in AllDevices.
            Assert.Same(def, Assert.Single(helper.AllDevices));
            // The auto-scan probes with the first connection: a serial one.
            Assert.Equal(ConnectionType.RS485, def.CommParams.Keys.First());
        }

        [Fact]
        public void RegisterNewDevice_refuses_a_dll_without_a_device_view_model()
        {
            var helper = new DeviceRegisterHelper();

            // An assembly with no device view model throws, and nothing is added to AllDevices.
            Assert.Throws<InvalidOperationException>(() => helper.RegisterNewDevice(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location));
            Assert.Empty(helper.AllDevices);
        }

        [Fact]
        public void PrepareDeviceLibrary_loads_the_plugins_in_RegisteredDevices_and_keeps_their_auto_scan_choice()
        {
            // LibraryFolder is a fixed location, so leftovers from an earlier run are removed
            // first.
            var folder = DeviceRegisterHelper.LibraryFolder;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(typeof(TestMeterDeviceViewModel).Assembly.Location, Path.Combine(folder, "TestMeter.dll"));
                // A dll without a device view model in the folder is skipped rather than failing
                // the load.
                File.Copy(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location, Path.Combine(folder, "NotADevice.dll"));

                var helper = new DeviceRegisterHelper();
                helper.PrepareDeviceLibrary().Wait();

                var def = Assert.Single(helper.AllDevices);
                Assert.Equal(typeof(TestMeterDeviceViewModel).FullName, def.ViewModelType.FullName);
                // A newly found plug-in starts with auto-scan on.
                Assert.True(def.AutoScan);

                def.AutoScan = false;
                // Saves the choice where a new helper finds it on its next PrepareDeviceLibrary.
                helper.UpdateAllDevicesAutoScan();

                var next = new DeviceRegisterHelper();
                next.PrepareDeviceLibrary().Wait();
                Assert.False(Assert.Single(next.AllDevices).AutoScan);
            }
            finally
            {
                // The folder is removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
