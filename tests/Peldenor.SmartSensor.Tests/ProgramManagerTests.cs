/*
 * Writes user parameters and function blocks to a simulated Smart Sensor over Modbus TCP and reads
 * them back through a fresh ProgramManager. The device is a DevicePeer whose rule sets status bits
 * on each trigger request, as the sensor does when it has handled one. Connect builds the Modbus
 * TCP proxy to the peer's loopback port that both tests and the other test classes use. Built with
 * the constructor, ProgramManager reloads blocks and parameters from the registers, so comparing
 * its lists with the written ones checks the round trip.
 */
using Peldenor.Configuration.SmartSensor;
using Peldenor.Gateway.Tests;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Peldenor.SmartSensor.Tests
{
    public class ProgramManagerTests
    {
        /// <summary>
        /// A Smart Sensor: writing TRIGGER_REQUESTS (0xF013) sets SYSTEM_STATUS (0xF012) bits EXTRACT_VALID 0x0200,
        /// DEVICE_READY 0x2000 and POWER_RESET 0x0010, as the device does when it has handled the request.
        /// </summary>
        internal static DevicePeer Sensor() => new DevicePeer(behaviours: "{kind:'setbits',at:['0xF013'],target:'0xF012',bits:'0x2210'}");

        internal static DeviceViewModel Connect(DevicePeer peer)
        {
            // The command timeout of 3000 bounds each request, so a peer that does not answer
            // fails the test instead of hanging it.
            var proxy = new CommunicationProxy(new TCPCommParams { DeviceAddress = "127.0.0.1", Port = peer.Port, EndPointAddress = 1, CommandTimeout = 3000 });
            proxy.SetEncoder(new ModbusTCPIPEncoder());
            proxy.SetAssembler(new ModbusTCPFrameAssembler());
            proxy.BusAddress = 1;
            return new DeviceViewModel(proxy);
        }

        [Fact]
        public void WritesParametersAndBlocksWithEndMarkerAndReadsThemBack()
        {
            using (var peer = Sensor())
            {
                var dvm = Connect(peer);
                var pm = ProgramManager.CreateProgramManager(dvm);
                var parameters = SmartSensorFunctionHelper.CreateUserParameterList();
                // The manager gets its own new list, separate from parameters, which is passed to
                // WriteUserParameters explicitly.
                pm.UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList();
                parameters[0] = new UserParameter { Name = "Low0_S2", DisplayName = "Low0_S2", Value = 10.5f, ObjectIndex = 0 };
                parameters[1] = new UserParameter { Name = "High1_S2", DisplayName = "High1_S2", Value = 30f, ObjectIndex = 1 };
                // Only the first three parameters are replaced; the fourth keeps the value
                // CreateUserParameterList gave it and is expected to read back as NaN.
                parameters[2] = new UserParameter { Name = "SP2_O1", DisplayName = "SP2_O1", Value = 22.5f, ObjectIndex = 2 };

                // Alarm: enabled, high/low mode, sensor 2 (index 1); thresholds P00/P01; output O2.
                var alarm = new AlarmFunctionBlock();
                alarm.FunctionWordList.Add(0x1u | 0x40u | (1u << 8));
                alarm.FunctionWordList.Add(16u | (17u << 8) | (9u << 24) | 0x80000000u);
                // Control: enabled, input S1, set point P02, output O2 (block 1).
                var control = new ControlFunctionBlock();
                control.FunctionWordList.Add(0x7u | 0x8000u | (18u << 16) | 0x800000u | (9u << 24) | 0x80000000u);
                control.FunctionWordList.Add(0x05u);
                control.FunctionWordList.Add(0u);
                pm.FunctionBlockList = new List<IFunctionBlock> { alarm, control };

                pm.WriteUserParameters(parameters);
                pm.WriteFunctionBlock();

                // The alarm has 2 words and the control block has 3, so the end marker is word 5;
                // each word takes two registers, which puts it at 0xF200 + 10.
                Assert.Equal(0xFFFFFF7Fu, peer.GetUInt32(0xF200 + 2 * 5));
                Assert.NotEqual(0, peer.Get(0xF00A) & (1 << 12));

                // The constructor reads blocks and parameters back from the device registers,
                // unlike CreateProgramManager above.
                var loaded = new ProgramManager(dvm);

                Assert.Equal(new[] { SmartSensor_BlockType.ALARM, SmartSensor_BlockType.CONTROL },
                    loaded.FunctionBlockList.Select(ss => ss.FunctionType).ToArray());
                Assert.Equal(alarm.FunctionWordList, loaded.FunctionBlockList[0].FunctionWordList);
                Assert.Equal(control.FunctionWordList, loaded.FunctionBlockList[1].FunctionWordList);
                // Sensor index 1 is the alarm's input, so exactly one alarm is found for it.
                Assert.Single(loaded.FunctionAlarmsBySensor(1));
                Assert.Equal(1, loaded.FunctionBlockList[0].BlockOutputIndex);
                // Both blocks point at output index 1, the O2 in the comments above.
                Assert.Equal(1, loaded.FunctionControlByOutput(1).BlockOutputIndex);

                Assert.Equal(10.5f, loaded.UserDefinedParameters[0].Value);
                Assert.Equal(30f, loaded.UserDefinedParameters[1].Value);
                Assert.Equal("SP2_O1", loaded.UserDefinedParameters[2].DisplayName);
                Assert.True(float.IsNaN(loaded.UserDefinedParameters[3].Value));
            }
        }

        [Fact]
        public void ClearAllBlocksLeavesOnlyTheEndMarkerAndFreeParameters()
        {
            using (var peer = Sensor())
            {
                var dvm = Connect(peer);
                var pm = ProgramManager.CreateProgramManager(dvm);
                var math = new MathFunction();
                math.FunctionWordList.Add(0x3u);
                pm.FunctionBlockList.Add(math);
                pm.UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList();
                // The math block is written first, so the clear below must remove a real block,
                // not an empty list.
                pm.WriteFunctionBlock();

                Assert.True(pm.ClearAllBlocks());

                // With no blocks left, the end marker moves to the very first block word at
                // 0xF200.
                Assert.Equal(0xFFFFFF7Fu, peer.GetUInt32(0xF200));
                var loaded = new ProgramManager(dvm);
                Assert.Empty(loaded.FunctionBlockList);
                Assert.All(loaded.UserDefinedParameters, pp => Assert.True(float.IsNaN(pp.Value)));
            }
        }
    }
}
