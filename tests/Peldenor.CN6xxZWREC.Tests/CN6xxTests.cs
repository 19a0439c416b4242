/*
 * Drives the CN6xx zone dialog end to end against a simulated Modbus RTU device. CN616A fills the
 * device's register image with a PID loop and a ramp/soak profile for one zone, and Connect builds
 * the device view model over that image. The test then opens the zone dialog and checks the values
 * it read. It edits and applies them, waits until the writes show up in the register image, and
 * opens a second dialog to see the new values. PidBase and ProfileBase locate the zone's register
 * blocks, and WaitFor is the polling helper the ZWREC tests also use.
 */
using System;
using System.Threading;
using Peldenor.Configuration.CN6xx;
using Peldenor.Gateway.Tests;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Xunit;

namespace Peldenor.CN6xxZWREC.Tests
{
    public class CN6xxTests
    {
        /// <summary>
        /// Zone index 1, the second zone; PidBase and ProfileBase are looked up from it, so
        /// changing it moves every register the test sets and checks.
        /// </summary>
        private const int Zone = 1;
        private static readonly int PidBase = CN6xxDef.PIDBases[Zone];       // 2176
        private static readonly int ProfileBase = CN6xxDef.ProfileBases[Zone]; // 4352

        // A CN616A with six zones, thermocouples, zone 2 (index 1) holding a PID loop with a two-segment profile.
        private static DevicePeer CN616A()
        {
            var peer = new DevicePeer(rtu: true);
            peer.Registers[(int)CalRegisters.Factory_Model] = (ushort)CN6xxModels.CN616A;
            peer.Registers[(int)CN6xxSystemRegisters.FW_VERISON_HIGH] = 0x0102;
            peer.Registers[(int)CN6xxSystemRegisters.FW_VERSION_LOW] = 0x0304;
            peer.Registers[(int)CN6xxSystemRegisters.MAX_ZONES] = 6;
            peer.Registers[(int)CN6xxSystemRegisters.ACTIVE_ZONES] = 0x3F;
            peer.Registers[(int)CN6xxSystemRegisters.SENSOR_SUBTYPE] = 4;
            peer.Registers[(int)CN6xxSystemRegisters.SYSTEM_STATE] = (ushort)CN6xxSystemStates.RUN_MODE;

            peer.Registers[PidBase + (int)CN6xxPIDRegisters.ControlAction] = (ushort)ControlActions.Direct;
            peer.Registers[PidBase + (int)CN6xxPIDRegisters.ControlMethod] = (ushort)ControlMethods.PID;
            peer.Registers[PidBase + (int)CN6xxPIDRegisters.NumberOfSegments] = 2;
            peer.Registers[PidBase + (int)CN6xxPIDRegisters.ControlMode] = (ushort)ControlModes.RampSoak_Hold;
            // Float parameters go through SetFloat, which fills the register pair a float
            // occupies; the integer parameters above take one register each.
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.DeadBand, 0.5f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.CycleTime, 2f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.ProportionalGain, 12.5f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.IntegralTime, 30f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.DerivativeTime, 7.5f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.AutoTuneSetPoint, 150f);
            peer.SetFloat(PidBase + (int)CN6xxPIDRegisters.ProcessSetPoint, 100f);
            // Segments of 6 registers: set point, ramp ratio, ramp time in minutes.
            peer.SetFloat(ProfileBase + 0, 50f);
            // Segment 0's ramp time of 1.5 minutes is shown by the dialog as 90 seconds (1.5 ×
            // 60), which the read assertion checks.
            peer.SetFloat(ProfileBase + 4, 1.5f);
            // Segment 1 starts 6 registers later, at ProfileBase + 6; its ramp ratio of 2 at
            // ProfileBase + 8 is what the dialog exposes as Slope.
            peer.SetFloat(ProfileBase + 6, 80f);
            peer.SetFloat(ProfileBase + 8, 2f);
            return peer;
        }

        private static CN6xxDeviceViewModel Connect(DevicePeer peer)
        {
            var ds = new DeviceSettings
            {
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = peer.Port, EndPointAddress = 1, CommandTimeout = 1000 },
                Protocol = ProtocolType.Modbus_RTU,
                Model = "CN6xx"
            };
            var dvm = new CN6xxDeviceViewModel(ds, new TestLogger());
            // IsMe has to recognise the device from the peer's registers before the view model is
            // used.
            Assert.True(dvm.IsMe());
            // Init reads these (model, zones, active zones, sensor type) before building the screens, but it also reads the
            // live values, whose method holds the WPF dispatcher and so cannot run under Mono: the test sets them itself.
            dvm.ModelNo = CN6xxModels.CN616A;
            dvm.NumSensors = 6;
            dvm.ActiveZones = 0x3F;
            // Builds the configuration screens from the values set just above; the zones view is
            // expected to be the selected configuration afterwards.
            dvm.InitConfigViewModels();
            return dvm;
        }

        [Fact]
        public void Zone_dialog_reads_the_PID_loop_and_profile_and_writes_them_back_over_Modbus_RTU()
        {
            using (var peer = CN616A())
            using (var dvm = Connect(peer))
            {
                Assert.Equal(CN6xxModels.CN616A, dvm.ModelNo);
                var zones = Assert.IsType<CN6xxZonesViewModel>(dvm.SelectedConfigurationViewModel);
                Assert.Equal(6, zones.SensingZones.Count);
                // ActiveZones 0x3F sets bits 0 to 5, so all six zones, index 1 included, are
                // enabled.
                Assert.True(zones.SensingZones[Zone].IsEnabled);
                Assert.True(zones.SensingZones[Zone].IsPIDEnable);

                // SensingZone.SetDeviceSetting opens the zone dialog over this view model.
                var closed = false;
                // closed records whether the dialog calls its close callback; the test later
                // expects that neither Apply nor Dispose does.
                var dialog = new CN6xxConfigWindowViewModel(dvm, Zone, () => closed = true);
                try
                {
                    var pid = dialog.PID;
                    Assert.NotNull(pid);
                    Assert.Equal(ControlActions.Direct, pid.PidGeneral.ControlAction);
                    Assert.Equal(ControlMethods.PID, pid.PidGeneral.ControlMethod);
                    Assert.Equal(ControlModes.RampSoak_Hold, pid.PidGeneral.ControlMode);
                    Assert.Equal(2, pid.PidGeneral.NumberSegments);
                    Assert.Equal(0.5f, pid.PidGeneral.DeadBand);
                    Assert.Equal(2f, pid.PidGeneral.CycleTime);
                    Assert.Equal(12.5f, pid.PidTuning.ProportionalGain);
                    Assert.Equal(30f, pid.PidTuning.IntegralGain);
                    Assert.Equal(7.5f, pid.PidTuning.DerivativeGain);
                    Assert.Equal(150f, pid.PidTuning.AutotuneSetPoint);
                    Assert.Equal(100f, pid.PidTuning.ControlSetPoint);
                    Assert.Equal(50f, pid.PidRampSoak.PidSegments[0].SetPoint);
                    Assert.Equal(90f, pid.PidRampSoak.PidSegments[0].Time);      // minutes on the device, seconds on screen
                    Assert.Equal(2f, pid.PidRampSoak.PidSegments[1].Slope);

                    pid.PidGeneral.ControlAction = ControlActions.Reverse;
                    pid.PidGeneral.CycleTime = 4f;
                    // Raising the count from 2 to 3 makes a third segment available, which then
                    // gets a set point of 25 that lands at ProfileBase + 12.
                    pid.PidGeneral.NumberSegments = 3;
                    pid.PidTuning.ProportionalGain = 2.25f;
                    pid.PidTuning.IntegralGain = 45f;
                    pid.PidTuning.ControlSetPoint = 120f;
                    // 120 seconds on screen should be stored as 2 minutes at ProfileBase + 4,
                    // which is checked after the wait.
                    pid.PidRampSoak.PidSegments[0].Time = 120f;
                    pid.PidRampSoak.PidSegments[2].SetPoint = 25f;
                    pid.Apply();

                    // Apply writes in the background: wait for the last values to reach the device.
                    WaitFor(() => peer.GetFloat(PidBase + (int)CN6xxPIDRegisters.ProcessSetPoint) == 120f
                                  && peer.GetFloat(ProfileBase + 12) == 25f
                                  && peer.Get(PidBase + (int)CN6xxPIDRegisters.NumberOfSegments) == 3
                                  && peer.GetFloat(PidBase + (int)CN6xxPIDRegisters.CycleTime) == 4f);
                    // These values are read directly once the wait condition has seen the last
                    // group of writes.
                    Assert.Equal(2.25f, peer.GetFloat(PidBase + (int)CN6xxPIDRegisters.ProportionalGain));
                    Assert.Equal(45f, peer.GetFloat(PidBase + (int)CN6xxPIDRegisters.IntegralTime));
                    Assert.Equal((ushort)ControlActions.Reverse, peer.Get(PidBase + (int)CN6xxPIDRegisters.ControlAction));
                    Assert.Equal(2f, peer.GetFloat(ProfileBase + 4));
                    // Another zone's loop is untouched.
                    Assert.Equal(0f, peer.GetFloat(CN6xxDef.PIDBases[0] + (int)CN6xxPIDRegisters.ProportionalGain));
                }
                finally
                {
                    dialog.Dispose();
                }
                // Apply and Dispose left the close callback uncalled.
                Assert.False(closed);

                // A second dialog over the same view model must show the applied values, the third
                // segment included.
                var again = new CN6xxConfigWindowViewModel(dvm, Zone, () => { });
                try
                {
                    Assert.Equal(2.25f, again.PID.PidTuning.ProportionalGain);
                    Assert.Equal(ControlActions.Reverse, again.PID.PidGeneral.ControlAction);
                    Assert.Equal(3, again.PID.PidGeneral.NumberSegments);
                    Assert.Equal(120f, again.PID.PidRampSoak.PidSegments[0].Time);
                    Assert.Equal(25f, again.PID.PidRampSoak.PidSegments[2].SetPoint);
                }
                finally
                {
                    again.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns as soon as the condition holds, so a condition that is already true costs no
        /// sleep. Otherwise it retries every 50 ms until 10 s after the call, then fails the test
        /// with "timed out".
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
