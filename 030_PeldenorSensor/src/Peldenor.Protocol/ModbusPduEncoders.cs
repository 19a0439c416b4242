/*
 * Builds and parses the Modbus PDU used by the RTU, TCP and ASCII encoders. A request holds the
 * slave address, the function code, the big-endian register address, and then a register count or
 * register data. GetCommandWord chooses the function code from FunctionCode, IsRead,
 * ForceMultiWordWrite and ExpectedDataType, and EncodeModbusPDU lays out the request for that
 * code. The Decode overloads read a response against CommandType and return 0 on success or -1 for
 * input that is too short. When the function code does not match, they return the byte after it
 * (the generic overload returns -1 instead when that byte is 0). GetExpectedRTURspSize gives the
 * RTU reply length that subclasses store as the expected response size.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor.Utils;
namespace Peldenor.Sensor
{
    public class ModbusEncoder : ProtocolEncoder
    {
        /// <summary>
        /// -1 means unset, which lets GetCommandWord work out the code.
        /// </summary>
        private int _functionCode = -1;

        public ModbusEncoder() : base()
        {
            _protocol = ProtocolType.Modbus_RTU;
        }

        public ModbusEncoder(IDevice device) : base(device)
        {
            _protocol = ProtocolType.Modbus_RTU;
        }

        public int FunctionCode
        {
            get
            {
                return _functionCode;
            }
            set
            {
                _functionCode = value;
            }
        }

        public override int GetCommandWord()
        {
            // A FunctionCode that has been set always wins. Otherwise reads use 0x03. Writes use
            // 0x06 only for UInt16 data without ForceMultiWordWrite, and 0x10 for everything else.
            if (FunctionCode != -1)
            {
                return FunctionCode;
            }
            else
            {
                FunctionCode = -1;
                if (IsRead)
                {
                    return 0x03;
                }
                else
                {
                    if (ForceMultiWordWrite)
                    {
                        return 0x10;
                    }

                    else if (ExpectedDataType == typeof(UInt16))
                    {
                        return 0x06;
                    }
                    else
                    {
                        return 0x10;
                    }
                }
            }
        }

        /// <summary>
        /// Generate a sequence of registers being written in modbus PDU.
        /// This method handles word swapping eg. Little-endian, Big-endian
        /// </summary>
        /// <param name="single">If <param>single</param> is set to true, no 'lenth word' will be
        /// written out since this is a single-register command.
        /// Otherwise a lenth word will be written.
        /// </param>
        private void FrameRegisters(ref List<byte> outdata, byte[] data, bool single = true)
        {
            {
                //Framing register values.
                byte len_hByte = (byte)(data.Length / 2);
                //we write still 2 bytes for single register data/reply.
                if (!single)
                {
                    // The multi-register form first adds the register count as two bytes, with the
                    // high byte always 0, and then the byte count. 4 data bytes give 00 02 04.
                    outdata.Add(0x0);
                    outdata.Add((byte)(len_hByte));
                    outdata.Add((byte)(len_hByte * 2));
                }
                // Data bytes are written from last to first: {0x11, 0x22, 0x33, 0x44} goes out as
                // 44 33 22 11. Only len_hByte * 2 bytes are written, so an odd trailing byte is
                // left out.
                for (int i = len_hByte * 2 - 1; i >= 0; i--)
                {
                    outdata.Add((byte)data[i]);
                }
            }
        }

        public byte[] EncodeModbusPDU<T>(int slaveID, int funcCode, int register, int len = 0, T data = default(T))
        {
            // For a Nullable<T> argument, ExpectedDataType becomes the underlying type; otherwise
            // it keeps whatever was set before the call.
            if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                ExpectedDataType = Nullable.GetUnderlyingType(typeof(T));
            }

            List<byte> cmdData = new List<byte>();
            cmdData.Add((byte)slaveID);
            cmdData.Add((byte)funcCode);
            // The register address is big-endian: 0x0102 gives 01 02.
            cmdData.Add((byte)(((register >> 8) & 0xff)));
            cmdData.Add((byte)(register & 0xff));

            switch (funcCode)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 0x17:
                case 0x18:
                    // Read codes add a two-byte big-endian register count. If none is given, it is
                    // half a byte array's length, or the length ObjectUtil.GetLengthFromType
                    // returns for ExpectedDataType.
                    if (len == 0)
                    {

                        if (data != null && data.GetType() == typeof(byte[]))
                        {
                            len = (data as byte[]).Length >> 1;
                        }
                        else
                        {
                            len = ObjectUtil.GetLengthFromType(ExpectedDataType);
                        }
                    }

                    cmdData.Add((byte)(((len >> 8) & 0xff)));
                    cmdData.Add((byte)(len & 0xff));
                    break;
                case 5:
                case 6:
                    {

                        // Codes 5 and 6 convert the value to ExpectedDataType and write its bytes
                        // without a count field. This needs ExpectedDataType to be set.
                        var d = Convert.ChangeType(data, ExpectedDataType);
                        FrameRegisters(ref cmdData, ObjectUtil.ToByteArray(d, 1024));
                    }
                    break;
                case 15:
                case 16:
                    {
                        // A byte array is framed as it is, while other values go through
                        // Convert.ChangeType first. The break inside the if leaves the switch.
                        if (data != null && data.GetType() == typeof(byte[]))
                        {

                            FrameRegisters(ref cmdData, data as byte[], false);
                            break;
                        }
                        var d = Convert.ChangeType(data, ExpectedDataType);
                        FrameRegisters(ref cmdData, ObjectUtil.ToByteArray(d, 1024), false);
                    }
                    break;
                // Any other code produces only the four header bytes.
                default:
                    //not support for other function codes
                    break;
            }
            return cmdData.ToArray();
        }

        /*
         * Generate request packets for direct modbus communication.
         */
        public byte[] EncodeModbusPDU(int register, Type t, object data)
        {
            // ExpectedDataType has to be set before GetCommandWord, because the write code depends
            // on it.
            ExpectedDataType = t;
            int cmd = GetCommandWord();
            int length = 0;
            if (t == typeof(byte[]) && data != null)
            {
                length = (data as byte[]).Length >> 1;
            }
            else
            {
                length = ObjectUtil.GetLengthFromType(t);
            }

            // T is inferred as object here, so the Nullable check in the generic overload does not
            // apply.
            return EncodeModbusPDU(BusAddress, cmd, register, length, data);
        }

        #region DECODING
        public override int Decode<T>(byte[] data, ref T output)
        {
            // A reply needs at least the address, the function code and one more byte.
            if (data == null || data.Length < 3) return -1;

            // A function code other than CommandType (e.g. 0x83 in reply to 0x03) returns the next
            // byte, the exception code. A 0 there is reported as -1.
            if (data[1] != CommandType)
            {
                //Error code
                if (data[2] != 0) return data[2];
                else return -1;
            }
            // Only read replies carry a value. For write codes the method returns 0 and leaves
            // output unchanged.
            if (CommandType == 0x02 || CommandType == 0x01 || CommandType == 0x04 || CommandType == 0x03
                || CommandType == 0x17 || CommandType == 0x18)
            {
                Type otype = typeof(T);
                if (otype == typeof(byte[]))
                {
                    // data[2] is the byte count, and the payload starts at index 3.
                    byte[] bout = new byte[data[2]];
                    Array.Copy(data, 3, bout, 0, data[2]);
                    output = ConvertUtil.ConvertType<T>(bout);
                }
                else if (otype == typeof(float[]))
                {
                    // Reads 4-byte big-endian groups from index 3 while i < Length - 3. A 13-byte
                    // frame (3 header bytes, 8 data bytes, 2 CRC bytes) gives i = 3 and 7: two
                    // floats.
                    List<float> floats = new List<float>();
                    int len = data[2];
                    //由于我们的单寄存器没有写成byte数组，所以除了2以外的就算了
                    for (int i = 3; i < data.Length - 3; i = i + 4)
                    {
                        floats.Add(ConvertUtil.UInt32ToFloat(ReadUInt32Data(data, i)));
                    }
                    output = ConvertUtil.ConvertType<T>(floats.ToArray());
                }
                else if (otype == typeof(uint[]))
                {
                    List<uint> uints = new List<uint>();
                    int len = data[2];
                    for (int i = 3; i < (data.Length - 3); i = i + 4)
                    {
                        uints.Add(ReadUInt32Data(data, i));
                    }
                    output = ConvertUtil.ConvertType<T>(uints.ToArray());
                }
                else
                {
                    // Folds the payload bytes into one big-endian number, so bytes 01 02 give
                    // 0x0102 = 258. This is meant for byte counts up to 4.
                    int length = data[2];
                    uint outp = 0;
                    for (int i = 0; i < length; i++)
                    {
                        outp += (uint)(data[i + 3] << (length - i - 1) * 8);
                    }
                    if (otype == typeof(float))
                    {
                        output = ConvertUtil.ConvertType<T>(ConvertUtil.UInt32ToFloat(outp));
                    }
                    else if (otype == typeof(UInt16))
                    {
                        output = ConvertUtil.ConvertType<T>(ConvertUtil.UInt32ToUInt16(outp));
                    }
                    else if (otype == typeof(UInt32))
                    {
                        output = ConvertUtil.ConvertType<T>(outp);
                    }
                    else if (otype == typeof(Int32))
                    {
                        output = ConvertUtil.ConvertType<T>((int)(outp));
                    }
                    else if (otype == typeof(Int16))
                    {
                        // Int16 keeps the low 16 bits, and the final fallback keeps only the low 8
                        // bits.
                        output = ConvertUtil.ConvertType<T>((Int16)(0xffff & outp));
                    }
                    else
                    {
                        //probably a byte
                        output = ConvertUtil.ConvertType<T>((byte)(0xff & outp));
                    }
                }
            }
            return 0;
        }

        private static uint ReadUInt32Data(byte[] data, int index)
        {
            // Big-endian: bytes 00 00 01 02 give 258. The caller must make sure four bytes exist
            // from index onwards.
            uint value = (((uint)(data[index]) << 24) +
                        (((uint)(data[index + 1])) << 16) +
                        (((uint)(data[index + 2])) << 8) + data[index + 3]);
            return value;
        }

        public override int Decode(byte[] data, Type type, ref object output)
        {
            if (data == null || data.Length < 3) return -1;

            // Unlike the generic overload, a mismatched code returns data[2] even when it is 0.
            // There is also no float[] or uint[] handling here.
            if (data[1] != CommandType)
            {
                //Error code
                return data[2];
            }
            if (CommandType == 0x02 || CommandType == 0x01 || CommandType == 0x04 || CommandType == 0x03
                || CommandType == 0x17 || CommandType == 0x18)
            {
                Type otype = type;
                if (otype == typeof(byte[]))
                {
                    byte[] bout = new byte[data[2]];
                    Array.Copy(data, 3, bout, 0, data[2]);
                    output = ConvertUtil.ConvertType<byte[]>(bout);
                }
                else
                {
                    int length = data[2];
                    uint outp = 0;
                    for (int i = 0; i < length; i++)
                    {
                        outp += (uint)(data[i + 3] << (length - i - 1) * 8);
                    }
                    if (otype == typeof(float))
                    {
                        output = ConvertUtil.ConvertType<float>(ConvertUtil.UInt32ToFloat(outp));
                    }
                    else if (otype == typeof(UInt16))
                    {
                        output = ConvertUtil.ConvertType<UInt16>(ConvertUtil.UInt32ToUInt16(outp));
                    }
                    else if (otype == typeof(UInt32))
                    {
                        // Integer results are boxed directly into output, with no call to
                        // ConvertUtil.
                        output = outp;
                    }
                    else if (otype == typeof(Int32))
                    {
                        output = (int)(outp);
                    }
                    else if (otype == typeof(Int16))
                    {
                        output = (Int16)(0xffff & outp);
                    }
                    else
                    {
                        //probably a byte
                        output = (byte)(0xff & outp);
                    }
                }
            }
            return 0;
        }

        #endregion

        protected int GetExpectedRTURspSize(int funcCode, int len = 0)
        {
            switch (funcCode)
            {
                case 0x1: // fall through....
                case 0x02: // fall through....
                case 0x03: // fall through....
                case 0x04:
                case 0x17:
                case 0x18:
                    // A read reply is the address, the code, the byte count, 2 bytes per register
                    // and 2 CRC bytes, so 3 registers give 11.
                    return 2 * len + 5;
                case 0x05:
                case 0x06:
                case 0x0B:
                case 0x0F:
                case 0x10:
                    // These replies have a fixed length of 8 bytes.
                    return 8;
                case 0x07:
                    return 5;
                case 0x08:
                case 0x09:
                case 0x0A:
                case 0x0C:
                case 0x0D:
                case 0x0E:
                default:
                    // The listed codes and any code not named above throw, so encoding them fails
                    // during the size calculation.
                    throw new Exception("unsupported modbus function code");
            }
        }
    }
}
