/*
 * Checks one Modbus RTU read round trip: the request is encoded, the reply is fed to the frame
 * assembler in two pieces, and the frame is validated and decoded.
 */
using System;
using Peldenor.Sensor;
using Xunit;

namespace Peldenor.Core.Tests
{
    public class ModbusRtuTests
    {
        [Fact]
        public void ReadRequestCarriesCrcAndReplyIsFramedAndDecoded()
        {
            var enc = new ModbusRTUEncoder { BusAddress = 1, IsRead = true };
            // Reading one UInt16 at 0x64 gives address 1, function 3, start 0x0064 and count 1,
            // then the two CRC bytes.
            byte[] req = enc.Encode<UInt16>(0x64, 0);
            Assert.Equal(new byte[] { 1, 3, 0, 0x64, 0, 1, 0xC5, 0xD5 }, req);

            var asm = new ModbusRTUFrameAssembler { LastCommandIndex = 3 };
            asm.Init(enc.ExpectedRspPacketLength);
            byte[] reply = { 1, 3, 2, 0x01, 0x2C, 0xB8, 0x09 };
            // Only the first 3 of the 7 reply bytes are passed, so no frame is complete until the
            // next call adds the last 4.
            Assert.Empty(asm.AssembleFrames(reply, 3));
            var frames = asm.AssembleFrames(new byte[] { 0x01, 0x2C, 0xB8, 0x09 }, 4);
            Assert.Single(frames);
            Assert.True(enc.IsValidPacket(frames[0]));
            UInt16 value = 0;
            Assert.Equal(0, enc.Decode(frames[0], ref value));
            // The data bytes 0x01 0x2C make 300.
            Assert.Equal(300, value);
        }
    }
}
