/*
 * Exports a Smart Sensor configuration from one simulated device to a JSON file and imports it
 * into a second one, then compares the registers. The source device gets a name, one parameter
 * value, one alarm block with its end marker, and NaN in the other parameters. TestLogger collects
 * every log call as text, and those lines appear in the failure message if the export file stays
 * empty.
 */
using Peldenor.Configuration.SmartSensor;
using Peldenor.Gateway.Tests;
using Peldenor.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Peldenor.SmartSensor.Tests
{
    public class ImportExportTests
    {
        internal class TestLogger : IUILogger
        {
            /// <summary>
            /// Filled by every level action that CreateLogAction sets; LogIt is left unset.
            /// </summary>
            public List<string> Lines = new List<string>();
            public Action<LogLevel, string, string> LogIt { get; set; }
            public Action<string, string> LogDebug { get; set; }
            public Action<string, string> LogInformation { get; set; }
            public Action<string, string> LogWarning { get; set; }
            public Action<string, string> LogError { get; set; }
            public Action<string, string> LogCritical { get; set; }

            public void CreateLogAction()
            {
                // All five level actions share one lambda that stores "source: message", so the
                // level itself is not recorded.
                LogDebug = LogInformation = LogWarning = LogError = LogCritical = (a, b) => Lines.Add(a + ": " + b);
            }
        }

        [Fact]
        public void ExportedConfigurationLoadsIntoAnotherDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), "ss-config-" + Guid.NewGuid() + ".json");
            try
            {
                using (var source = ProgramManagerTests.Sensor())
                using (var target = ProgramManagerTests.Sensor())
                {
                    var names = new byte[] { (byte)'T', (byte)'a', (byte)'n', (byte)'k' };
                    // Each register holds two name characters, the first in the high byte: 'T' <<
                    // 8 | 'a'.
                    source.Registers[0xF700] = (ushort)(names[0] << 8 | names[1]);
                    source.Registers[0xF701] = (ushort)(names[2] << 8 | names[3]);
                    source.Registers[0xF040] = 0x4128;   // P00 = 10.5f
                    source.Registers[0xF200] = 0x0000;   // alarm block, then the end marker
                    source.Registers[0xF201] = 0x0141;
                    source.Registers[0xF202] = 0x8900;
                    source.Registers[0xF203] = 0x1110;
                    source.Registers[0xF204] = 0xFFFF;
                    source.Registers[0xF205] = 0xFF7F;
                    for (int k = 1; k < 16; k++)
                        source.Registers[0xF040 + 2 * k] = 0x7FC0; // NaN: free

                    var log = new TestLogger();
                    log.CreateLogAction();
                    var exporter = new SmartSensorDeviceViewModel(ProgramManagerTests.Connect(source), log);
                    // The sensor and output lists are set to empty lists before the export runs.
                    exporter.CurrentSensors = new List<SensorViewModel>();
                    exporter.CurrentOutputs = new List<OutputViewModel>();
                    // The file starts out empty, so the length check below shows that the export
                    // wrote something.
                    File.WriteAllText(file, string.Empty);
                    new ImportExport(exporter, file, file).Export();
                    Assert.True(new FileInfo(file).Length > 0, string.Join("\n", log.Lines));

                    var importer = new SmartSensorDeviceViewModel(ProgramManagerTests.Connect(target), log);
                    // LoadConfiguration returns a task, and Wait blocks until the target registers
                    // are written.
                    new ImportExport(importer, file).LoadConfiguration().Wait();

                    Assert.Equal(source.Get(0xF700), target.Get(0xF700));
                    Assert.Equal(source.Get(0xF701), target.Get(0xF701));
                    Assert.Equal(0x4128, target.Get(0xF040));
                    // All six registers from 0xF200 to 0xF205 are compared, which covers both
                    // words of the alarm block and the end marker.
                    for (int r = 0xF200; r < 0xF206; r++)
                        Assert.Equal(source.Get(r), target.Get(r));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
