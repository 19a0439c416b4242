/*
 * Checks that setting Lock on sensor 0 changes only the configuration byte of its descriptor
 * register and keeps the sensor byte. Before the change the register holds 0x2005, and afterwards
 * it must hold 0x3005, so only bit 0x10 of the high byte is added.
 */
using Peldenor.Configuration.SmartSensor;
using Xunit;

namespace Peldenor.SmartSensor.Tests
{
    public class SensorViewModelTests
    {
        [Fact]
        public void LockingASensorKeepsItsSensorByte()
        {
            using (var peer = ProgramManagerTests.Sensor())
            {
                peer.Registers[0xF031] = 0x2005;   // sensor 0 descriptor: config byte 0x20, sensor byte 0x05
                var log = new ImportExportTests.TestLogger();
                log.CreateLogAction();
                var dvm = ProgramManagerTests.Connect(peer);
                dvm.UILogger = log;
                dvm.DeviceVersion = new System.Version(3, 0, 0, 0);
                var sensor = new SensorViewModel(dvm, 0);

                sensor.Lock = true;

                Assert.Equal(0x3005, peer.Get(0xF031));
            }
        }
    }
}
