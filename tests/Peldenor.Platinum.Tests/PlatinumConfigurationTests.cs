/*
 * Tests the plug-in's configuration view models against a DevicePeer speaking Modbus. TCP is used
 * for import/export and the PID tab, and a pseudo-terminal for the serial test. xUnit builds a new
 * instance for each test, so every test gets its own peer and export file, and Dispose releases
 * both. Connect builds a view model from settings that hold only connection parameters and
 * requires IsMe to return true before the test goes on.
 */
using Peldenor.Configuration.Platinum;
using Peldenor.Gateway.Tests;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace Peldenor.Platinum.Tests
{
    /// <summary>
    /// The plug-in's configuration jobs against a Platinum on 127.0.0.1, through the view model the Device Manager creates.
    /// </summary>
    public class PlatinumConfigurationTests : IDisposable
    {
        /// <summary>
        /// A Platinum: register 512 reads 0x1234; ramp/soak registers 612-615 belong to the profile written to 610, and
        /// 616-623 to that profile's segment written to 611.
        /// </summary>
        private readonly DevicePeer _peer = new DevicePeer(registers: "{address:512,value:'0x1234'}",
            behaviours: "{kind:'indexed',address:612,count:4,by:[610]},{kind:'indexed',address:616,count:8,by:[610,611]}");
        /// <summary>
        /// A GUID in N format, 32 hex digits without dashes, keeps the export file unique per test.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "platinum-" + Guid.NewGuid().ToString("N") + ".txt");

        private PlatinumDeviceViewModel Connect()
        {
            var settings = new DeviceSettings
            {
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = _peer.Port, CommandTimeout = 2000, EndPointAddress = 1 }
            };
            var dvm = new PlatinumDeviceViewModel(settings, null);
            Assert.True(dvm.IsMe());
            return dvm;
        }

        [Fact]
        public void ExportThenImportWritesTheTemplateRegistersAndProfilesBack()
        {
            _peer[585] = 2;                    // DISPLAY_UNITS
            _peer[673] = 1;                    // PID_1_ACTION
            _peer.SetFloat(738, 123.5f);       // SETPOINT_1_ABSOLUTE
            _peer.SetFloat(2052, 4.25f);       // PID_2_P (TUNING)
            _peer.SetFloat(1730, -1.5f);       // SIM_INPUT_ADJUST (SIMULATOR)
            _peer[1281] = 3;                   // ALARM_1_TYPE
            _peer[610] = 5; _peer[611] = 2;    // profile 5, segment 2
            _peer[612] = 4;                    // SEGMENTS_PER_PROFILE
            _peer.SetFloat(618, 77.5f);        // SOAK_PROCESS_VALUE
            _peer[621] = 90;                   // RAMP_TIME (low word)

            // The peer's registers are set before connecting, so the export below reads them.
            var dvm = Connect();
            // The template JSON is looked up beside the assembly that defines ImportExport.
            string template = Path.Combine(Path.GetDirectoryName(typeof(ImportExport).Assembly.Location), "PlatinumConfigurableTemplate.json");
            new ImportExport(new PlatinumConfigurationFile(), dvm, _file, false, template).Export();

            // Each exported line is a register name, a tab and the value as text, so 123.5f
            // appears as 123.5.
            var lines = File.ReadAllLines(_file);
            Assert.Contains("DISPLAY_UNITS\t2", lines);
            Assert.Contains("SETPOINT_1_ABSOLUTE\t123.5", lines);
            Assert.Contains("PID_2_P\t4.25", lines);
            Assert.Contains("SIM_INPUT_ADJUST\t-1.5", lines);
            Assert.Contains("%Profile\t99", lines);

            // After clearing, every register checked below must have been written back by the
            // import.
            _peer.Clear();
            var import = new ImportExport(new PlatinumConfigurationFile(), dvm, _file);
            // The test expects int.MaxValue as the result of a complete import.
            Assert.Equal(int.MaxValue, import.Import().Result);

            Assert.Equal(2, _peer[585]);
            Assert.Equal(1, _peer[673]);
            Assert.Equal(123.5f, _peer.GetFloat(738));
            Assert.Equal(4.25f, _peer.GetFloat(2052));
            Assert.Equal(-1.5f, _peer.GetFloat(1730));
            Assert.Equal(3, _peer[1281]);
            // Profile 5, segment 2 is selected again before the indexed registers are read back.
            _peer[610] = 5; _peer[611] = 2;
            Assert.Equal(4, _peer[612]);
            Assert.Equal(77.5f, _peer.GetFloat(618));
            Assert.Equal(90, _peer[621]);
            // Selecting profile 6 reads 0 at 618, so the soak value went only to profile 5's
            // segment 2.
            _peer[610] = 6;
            Assert.Equal(0f, _peer.GetFloat(618));
        }

        [Fact]
        public void PidTabReadsAndWritesItsRegisterBlock()
        {
            _peer[2049] = 2;                   // PID 2 action: reverse/direct
            _peer.SetFloat(2052, 1.5f);        // P
            _peer.SetFloat(2058, 10f);         // percent low
            _peer.SetFloat(682, 20f);          // PID 1 percent low

            // The view model reads the PID registers while being constructed; nothing else is
            // called before the asserts.
            var pid = new ControlConfigureViewModel(Connect(), 1);

            // Register 2049 holding 2 maps to RevDirect for PID 2.
            Assert.Equal(DeviceControlAction.RevDirect, pid.PIDControlTwo.ControlAction);
            Assert.Equal(1.5f, pid.PIDControlTwo.Tuning.ProportionalGain);
            Assert.Equal(10f, pid.PIDControlTwo.Bounds.Minimum);
            Assert.Equal(20f, pid.PIDControlOne.Bounds.Minimum);

            // Each property set is written to the peer at once, with no save call before the
            // register checks.
            pid.PIDControlOne.ControlAction = DeviceControlAction.Direct;
            pid.PIDControlOne.Tuning.IntegralGain = 0.5f;
            pid.PIDControlTwo.AdaptiveControlEnable = true;

            // PID 1's action lands in 673 and its integral gain as a float in 678. PID 2's
            // adaptive flag lands in 2048 as 1.
            Assert.Equal(1, _peer[673]);
            Assert.Equal(0.5f, _peer.GetFloat(678));
            Assert.Equal(1, _peer[2048]);
        }

        [Fact]
        public void SerialConnectionTalksToTheBusAddress()
        {
            // Mono's SerialPort opens a pty only with the device stand-in's ptyshim.so preloaded: without it, this test
            // runs again in a process that has it.
            var shim = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PlatinumConfigurationTests).Assembly.Location), "../../../../stubs/devices/bin/Debug/ptyshim.so"));
            // The child reruns only this method through the same runner with LD_PRELOAD set. The
            // test passes only if the child exits 0 and reports "Failed: 0", and its output
            // becomes the failure message.
            if (Environment.GetEnvironmentVariable("LD_PRELOAD") != shim)
            {
                var run = new ProcessStartInfo("mono", $"\"{Environment.GetCommandLineArgs()[0]}\" \"{typeof(PlatinumConfigurationTests).Assembly.Location}\" -noshadow -method {GetType().FullName}.{nameof(SerialConnectionTalksToTheBusAddress)}")
                { UseShellExecute = false, RedirectStandardOutput = true };
                run.EnvironmentVariables["LD_PRELOAD"] = shim;
                using (var p = Process.Start(run))
                {
                    var output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    Assert.True(p.ExitCode == 0 && output.Contains("Failed: 0"), output);
                }
                // Returns so the parent process never opens the pty without the shim.
                return;
            }

            // A Platinum at Modbus address 1 (the stand-in's unit) on the other end of a pty.
            _peer.StartPty(Path.Combine(Path.GetTempPath(), "platinum-" + Guid.NewGuid().ToString("N")));
            var settings = new DeviceSettings
            {
                CommParams = new SerialCommParams { DeviceAddress = _peer.PtyPath, BaudRate = 115200, DataBits = 8, Parity = Parity.None, StopBits = System.IO.Ports.StopBits.One, CommandTimeout = 1000, EndPointAddress = 1 }
            };
            var dvm = new PlatinumDeviceViewModel(settings, null);
            try
            {
                ushort id;
                // A result of 0 and an ID equal to the 0x1234 the peer was built with show that
                // the request reached bus address 1 over the serial link.
                Assert.Equal(0, dvm.Proxy.Read(PlatinumRegisters.DEVICE_ID, out id));
                Assert.Equal(0x1234, id);
            }
            finally
            {
                // The view model is disposed before the peer stops, so its side of the pty closes
                // first.
                dvm.Dispose();
                _peer.Stop();
            }
        }

        /// <summary>
        /// Runs after each test; File.Delete does nothing if the export file was never written.
        /// </summary>
        public void Dispose()
        {
            _peer.Dispose();
            File.Delete(_file);
        }
    }
}
