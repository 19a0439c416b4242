/*
 * Wraps each PDU from ModbusEncoder in a 6-byte Modbus TCP header and strips that header from
 * replies before decoding them. The transaction counter belongs to each instance and goes up by
 * one on every encoded request. The expected reply length is derived from the RTU size.
 */
using System;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class ModbusTCPIPEncoder : ModbusEncoder
    {
        public ModbusTCPIPEncoder() { }
        public ModbusTCPIPEncoder(IDevice device) : base(device) { }
        private int _transactionCount = 0;
        private byte[] EncodeTCPIP(byte[] data, int len, ref int expectedReturnLength)
        {
            //初始化期待值
            expectedReturnLength = -1;
            // The header is a 2-byte big-endian transaction id taken from the counter, two zero
            // bytes, and then the 2-byte PDU length.
            _transactionCount++;
            byte[] newPacket = new byte[data.Length + 6];
            newPacket[0] = (byte)((_transactionCount >> 8) & 0xff);
            newPacket[1] = (byte)(_transactionCount & 0xff);
            newPacket[2] = 0x0;
            newPacket[3] = 0x0;
            newPacket[4] = (byte)((data.Length >> 8) & 0xff);
            newPacket[5] = (byte)(data.Length & 0xff);
            // Adds 4 to the RTU size because the RTU reply's 2 CRC bytes are replaced by the 6
            // header bytes. Reading 2 registers gives 9 + 4 = 13.
            expectedReturnLength = GetExpectedRTURspSize(GetCommandWord(), IsRead == true ? len : 0) + 4;

            Array.Copy(data, 0, newPacket, 6, data.Length);

            return newPacket;
        }

        public override int Decode<T>(byte[] data, ref T output)
        {
            // A reply must be longer than the 6-byte header. The bytes from index 6 onwards go to
            // the base decoder.
            if(data==null || data.Length <=6)
            {
                return -1;
            }
            byte[] actualpduResponse = new byte[data.Length-6];
            Array.Copy(data, 6, actualpduResponse, 0, data.Length - 6);
            return base.Decode<T>(actualpduResponse, ref output);
            
        }

        public override byte[] Encode<T>(int register, T data, int length = 0,int offset=0)
        {
            ExpectedDataType = typeof(T);

            if (length == 0)
            {
                if (data != null && data.GetType() == typeof(byte[]))
                {
                    length = (data as byte[]).Length >> 1;
                }
                else
                {
                    length = ObjectUtil.GetLengthFromType(ExpectedDataType);
                }

            }
            else
            {
                length = length / 2;
            }
            int cmd = GetCommandWord();
            byte[] data2 = this.EncodeModbusPDU<T>(BusAddress, cmd, register, len: length, data: data);
            return EncodeTCPIP(data2, length, ref _expectedRspPacketLength);
        }

        public override bool IsValidPacket(byte[] data)
        {
            // Packets of 3 bytes or more are accepted when byte 1 has bit 0x80 clear; shorter
            // packets are rejected.
            if (data.Length > 2)
            {
                return ((data[1] & 0x80) == 0);
            }
            else
            {
                return false;
            }
        }
    }
}
