/*
 * Covers Modbus TCP request encoding with its transaction counter, reassembly of normal and
 * exception replies from the stream, a channel noticing that the remote end closed, and RTU CRC
 * rejection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Xunit;

namespace Peldenor.Core.Tests
{
    public class ModbusTcpTests
    {
        [Fact]
        public void ReadRequestHasTheMbapHeaderAndTheReplyDecodesAFloat()
        {
            var enc = new ModbusTCPIPEncoder { BusAddress = 1, IsRead = true };
            byte[] req = enc.Encode<float>(0x10, 0);
            // MBAP header: transaction 1, protocol 0, length 6 counting the unit id and the PDU,
            // then unit 1, function 3, start 0x0010, and count 2 because a float spans two
            // registers.
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 6, 1, 3, 0, 0x10, 0, 2 }, req);
            // Each Encode advances the transaction id, so the second request carries 2, as does
            // the reply below.
            Assert.Equal(2, enc.Encode<float>(0x10, 0)[1]);

            var asm = new ModbusTCPFrameAssembler { LastCommandIndex = 3 };
            asm.Init(enc.ExpectedRspPacketLength);
            byte[] reply = { 0, 2, 0, 0, 0, 7, 1, 3, 4, 0x41, 0xBC, 0, 0 };
            // The 8 bytes are the 7-byte MBAP header plus the function code, so nothing is framed
            // until the byte count and the two data words follow.
            Assert.Empty(asm.AssembleFrames(reply, 8));
            var frames = asm.AssembleFrames(new byte[] { 4, 0x41, 0xBC, 0, 0 }, 5);
            float value = 0;
            Assert.Equal(0, enc.Decode(Assert.Single(frames), ref value));
            // The data words 0x41BC 0x0000, high word first, decode to 23.5.
            Assert.Equal(23.5f, value);
        }

        [Fact]
        public void ExceptionReplyIsFramedShortAndDecodesToItsCode()
        {
            var enc = new ModbusTCPIPEncoder { BusAddress = 1, IsRead = true };
            enc.Encode<float>(0x10, 0);
            var asm = new ModbusTCPFrameAssembler { LastCommandIndex = 3 };
            asm.Init(enc.ExpectedRspPacketLength);
            // Function 0x83 is 0x80 plus read code 3, followed by exception code 2; the length
            // field 3 makes a 9-byte frame, shorter than the expected reply, yet it is framed
            // whole.
            var frames = asm.AssembleFrames(new byte[] { 0, 1, 0, 0, 0, 3, 1, 0x83, 2 }, 9);
            var frame = Assert.Single(frames);
            float value = 0;
            // Decode returns the exception code instead of 0.
            Assert.Equal(2, enc.Decode(frame, ref value));
        }

        [Fact]
        public void TcpChannelIsDisconnectedWhenTheDeviceClosesIt()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var channel = new CommClientTcp();
            channel.SetCommParams(new TCPCommParams { DeviceAddress = "127.0.0.1", Port = ((IPEndPoint)device.LocalEndpoint).Port });
            channel.Open();
            // The device side accepts and closes at once; the loop below gives the channel up to
            // 50 × 100 ms = 5 s to notice.
            device.AcceptTcpClient().Close();
            device.Stop();
            for (int i = 0; i < 50 && channel.IsConnected; i++)
                Thread.Sleep(100);
            Assert.False(channel.IsConnected);
        }

        [Fact]
        public void RtuReplyWithABadCrcIsRefused()
        {
            var enc = new ModbusRTUEncoder { BusAddress = 1, IsRead = true };
            Assert.True(enc.IsValidPacket(new byte[] { 1, 3, 2, 0x01, 0x2C, 0xB8, 0x09 }));
            // One data byte is changed and the CRC kept, so the check fails.
            Assert.False(enc.IsValidPacket(new byte[] { 1, 3, 2, 0x01, 0x2D, 0xB8, 0x09 }));
        }
    }
}
