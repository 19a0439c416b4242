/*
 * Builds Modbus RTU request frames by appending a CRC to the PDU from ModbusEncoder, records the
 * expected reply length in _expectedRspPacketLength, and checks received frames. Both Encode
 * overloads work out the register count, choose the function code, build the PDU and pass it to
 * EncodeRTU.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Sensor.Utils;
namespace Peldenor.Sensor
{
    public class ModbusRTUEncoder : ModbusEncoder
    {
        public ModbusRTUEncoder() { }
        public ModbusRTUEncoder(IDevice device) : base(device) { }

        private byte[] EncodeRTU(byte[] data, int len, ref int expectedReturnLength)
        {
            expectedReturnLength = -1;
            List<byte> bytesToSend = new List<byte>();

            // The CRC covers the whole PDU and is appended low byte first, then high byte.
            ushort crc = ModbusCrc.CalcModbusCRC(data);
            for (int i = 0; i < data.Length; i++)
            {
                bytesToSend.Add(data[i]);
            }

            //以down的发送方式应该是小段发送crc才对

            bytesToSend.Add((byte)(crc & 0xff));
            bytesToSend.Add((byte)((crc >> 8) & 0xff));
            // Only reads depend on the register count: reading 2 registers expects 2 * 2 + 5 = 9
            // bytes. Writes pass 0 and get the fixed size.
            expectedReturnLength = GetExpectedRTURspSize(GetCommandWord(), this.IsRead == true ? len : 0);
            return bytesToSend.ToArray();
        }



        public override byte[] Encode(int register, Type type, object data)
        {
            ExpectedDataType = type;
            int cmd = GetCommandWord();
            // A byte array counts as half its length in registers; other data use the type's
            // length from ObjectUtil.
            int length = (data != null && data.GetType() == typeof(byte[])) ? (data as byte[]).Length >> 1 : ObjectUtil.GetLengthFromType(ExpectedDataType);
            byte[] data2 = this.EncodeModbusPDU(BusAddress, cmd, register, length, data);
            return EncodeRTU(data2, length, ref _expectedRspPacketLength);
        }

        public override int Decode(byte[] data, Type type, ref object output)
        {
            return base.Decode(data, type, ref output);
        }

        public override byte[] Encode<T>(int register, T data, int length = 0,int offset=0)
        {
            // Set first because GetCommandWord and EncodeModbusPDU read it.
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
                // A length given by the caller is taken as bytes and halved, so 4 means 2
                // registers.
                length = length / 2;
            }
            int cmd = GetCommandWord();
            byte[] data2 = this.EncodeModbusPDU<T>(BusAddress, cmd, register, len: length, data: data);
            return EncodeRTU(data2, length, ref _expectedRspPacketLength);
        }

        public override bool IsValidPacket(byte[] data)
        {
            // The last two bytes are the received CRC, so the packet needs at least 2 bytes.
            byte[] d = new byte[data.Length - 2];
            Array.Copy(data, d, data.Length - 2);
            ushort crc = ModbusCrc.CalcModbusCRC(d);
            // Valid only when the CRC matches (low byte, then high byte) and the function code has
            // its 0x80 exception bit clear.
            if (((crc & 0xff) == data[data.Length - 2]) && (((crc >> 8) & 0xff) == data[data.Length - 1]) && ((data[1] & 0x80) == 0))
                return true;
            return false;
        }
    }
}
