/*
 * Checks the unit table's conversions to the standard unit, including the fallback for an unknown
 * unit, and a DeviceSettings save and load through a temporary JSON file.
 */
using System.IO;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using Xunit;

namespace Peldenor.Core.Tests
{
    public class UnitsAndSettingsTests
    {
        [Fact]
        public void UnitsJsonConvertsToAndFromTheStandardUnit()
        {
            var units = MeasurementUtil.Instance;
            // 212 F becomes 100 in the standard unit C, compared to 3 decimal places.
            Assert.Equal(100f, units.ConvertToStandard(212f, "Temperature", "F"), 3);
            Assert.Equal(101325f, units.ConvertToStandard(1f, "Pressure", "atm"), 1);
            Assert.Equal("C", units.GetStandardUnit("Temperature", "F"));
            Assert.Equal("Temperature", units.GetMeasurementMeta("K").Type);
            // An unknown unit returns the value unchanged instead of failing.
            Assert.Equal(5f, units.ConvertToStandard(5f, "Temperature", "no-such-unit"));
        }

        [Fact]
        public void DeviceSettingsRoundTripThroughTheirJsonFile()
        {
            var settings = new DeviceSettings
            {
                Family = "generic",
                Model = "modbus",
                DeviceName = "line 3",
                CommParams = new SerialCommParams { DeviceAddress = "/dev/ttyUSB0", EndPointAddress = 7, BaudRate = 9600 }
            };
            settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter { Name = "Temp", Register = 4, ValueType = "float", Enabled = true });
            // A random file name in the temp directory; it is deleted right after loading.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(settings.Save(path));
            var loaded = DeviceSettings.Load(path);
            File.Delete(path);
            // The device ID joins the serial address and end-point address 7 with an underscore.
            Assert.Equal("/dev/ttyUSB0_7", loaded.GetDeviceID());
            Assert.Equal(9600, Assert.IsType<SerialCommParams>(loaded.CommParams).BaudRate);
            Assert.Equal("line 3", loaded.DeviceName);
            Assert.Equal(4, Assert.Single(loaded.DevicePullDefs.RegisterRequestList).Register);
        }
    }
}
