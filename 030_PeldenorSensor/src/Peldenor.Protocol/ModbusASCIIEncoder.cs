/*
 * Wraps a Modbus PDU built by the base encoder in an ASCII frame for sending, and turns received
 * ASCII frames back into binary for the base decoder. When encoding, Encode calls EncodeModbusPDU
 * and then EncodeASCII. EncodeASCII writes each PDU byte as two uppercase hex characters, puts a
 * ':' in front and adds an LRC character pair and CR LF at the end. When decoding, hex character
 * pairs become bytes through ConvertTwoCharToByte, and ModbusEncoder.Decode then interprets the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.Utils;
namespace Peldenor.Sensor
{
    public class ModbusASCIIEncoder : ModbusEncoder
    {
        public ModbusASCIIEncoder(IDevice device) : base(device) { }
        private byte[] EncodeASCII(byte[] data, int len, ref int expectedReturnLength)
        {            
            // ASCII frames carry no expected reply size: Encode passes _expectedRspPacketLength by
            // reference, so it ends up -1 after every ASCII encode.
            expectedReturnLength = -1;

            List<byte> bytesToSend = new List<byte>();
            //Start of frame
            bytesToSend.Add(Convert.ToByte(':'));
            int lrc = 0;
            StringBuilder testLen = new StringBuilder();
            testLen.Append(":");
            for (int i = 0; i < len; i++)
            {
                string temp = data[i].ToString("X2");
                testLen.Append(temp);
                bytesToSend.Add(Convert.ToByte(temp[0]));
                bytesToSend.Add(Convert.ToByte(temp[1]));
                lrc += data[i];
            }

            // The LRC is the two's complement of the byte sum, kept to 8 bits. For PDU bytes 0x01
            // and 0x03 the sum is 4, and (0 - 4) & 0xff = 0xFC, which is sent as 'F', 'C'.
            lrc = ((0 - lrc) & 0xff);

            string tempLRC = lrc.ToString("X2");
            testLen.Append(tempLRC);
            bytesToSend.Add(Convert.ToByte(tempLRC[0]));
            bytesToSend.Add(Convert.ToByte(tempLRC[1]));

            //End of frame
            bytesToSend.Add(0x0d);
            bytesToSend.Add(0x0a);

            return bytesToSend.ToArray();
        }

        public override int Decode<T>(byte[] data, ref T output)
        {
            string test = System.Text.ASCIIEncoding.ASCII.GetString(data);
            List<byte> bytesInModbusPDU = new List<byte>();

            // Starts after the leading ':' and steps two characters at a time. For a 7-byte frame
            // ":AABBLL", j takes 1 and 3, giving bytes AA and BB; the final two characters are not
            // converted.
            for (int j = 1; j < data.Length - 3; j = j + 2)
            {
                string temp = test.Substring(j, 2);
                bytesInModbusPDU.Add(ConvertTwoCharToByte(temp));
            }

            return base.Decode(bytesInModbusPDU.ToArray(), ref output);

        }

        public override byte[] Encode<T>(int register, T data, int length = 0,int offset=0)
        {
            int cmd = GetCommandWord();
            // Length is counted in 16-bit registers. A 6-byte array gives 3, and a length supplied
            // by the caller is taken as bytes and halved, so 4 becomes 2.
            if (length == 0)
            {
                if (data != null && data.GetType() == typeof(byte[]))
                {
                    length = (data as byte[]).Length >> 1;
                }
                else
                {
                    length = ObjectUtil.GetLengthFromType(typeof(T));
                }

            }
            else
            {
                length = length / 2;
            }

            byte[] data2 = this.EncodeModbusPDU<T>(BusAddress, cmd, register, len: length, data: data);
            return EncodeASCII(data2, data2.Length, ref _expectedRspPacketLength);
        }

        private byte ConvertTwoCharToByte(string str)
        {
            //Take each character of the characters ("1C") and convert them into bytes
            int ret = 0;
            foreach (char digit in str)
            {
                // Maps each hex digit to its value. '0' to '9' only subtract '0'. 'A' to 'F' give
                // 17 to 22 after that, and subtracting 7 more gives 10 to 15. 'a' to 'f' give 49
                // to 54, and subtracting 39 more gives 10 to 15. For "1C", '1' gives 1, then (1 <<
                // 4) + 12 = 28.
                int v = (int)digit - '0';
                if (digit >= 'a') v = v - 39;
                else if (digit >= 'A') v = v - 7;
                ret = (ret << 4) + v;
            }
            return (byte)ret;
        }
    }
}
