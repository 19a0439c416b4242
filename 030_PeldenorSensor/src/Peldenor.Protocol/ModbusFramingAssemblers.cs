/*
 * Three frame assemblers turn raw received chunks into whole Modbus responses. Each keeps its
 * partial frame between calls in the inherited _framingBuffer and _framingBufferPosition. The
 * ASCII assembler looks for ':' and CR markers in each chunk and returns the bytes from ':' up to
 * CR. The TCP and RTU assemblers append every chunk and emit one frame once the buffered bytes
 * reach _expectRspSize. They lower that size when the function-code byte marks an exception reply.
 * Each call returns a list holding at most one frame; the ASCII assembler can also return null.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor
{
    /* ModbusASCIIFrameAssembler
     * 
     * ModbusASCIIFrameAssembler的功能是拼装不完整接包和组装丢失数据的接包
     * 以确保HandlePacket一次性收到的数据包是一个完整的ModbusASCII协议包
     */
    public class ModbusASCIIFrameAssembler : FrameAssembler
    {
        public override List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            //已经组装的数据包
            List<byte[]> packets = new List<byte[]>();

            /*这是一个缓冲区溢出保护，防止运行久了以后重要数据跑到缓存不够的部分。
             * 当测试一次数据包使用800Byte应该已经足够，随即暗发现100字节左右也够用了，所以开辟8096字节的缓冲足够了
             * 当_framingBufferPosition 超过8096以后，数据帧的起始部分会被冲掉。
             * 必须接到数据尾部ReadOutFrameBuffer() 才读一次，这样直接除非一次数据拆分的帧个数超过640/125=65每秒*200000/8096=17秒，或者不断流式读信号小于5毫秒下，
             * 第一个和最后一个信号一起读到。如果数据拆分的帧个数小于5个，则需要65X5/25=13000超过13秒以后可能会出问题
             */
            if (_framingBufferPosition + dataLen > 8096)
            {
                // If appending the chunk would pass 8096 bytes, the buffered partial frame is
                // dropped and assembly restarts at position zero.
                Array.Clear(_framingBuffer, 0, _framingBufferPosition);
                _framingBufferPosition = 0;
            }

            int start = -1;
            int end = -1;

            if (_framingBufferPosition >= 0)
            {
                // Keeps only the last ':' and the last CR in the chunk, so a later ':' overrides
                // an earlier one.
                for (int i = 0; i < data.Length; i++)
                {
                   if(data[i] == (byte)':')
                    {
                        start = i;
                    }
                    else if (data[i] == (byte)0x0D)
                    {
                        end = i;
                    }
                }
            }

            // When both markers are present, everything from ':' up to but not including CR is
            // copied to the start of the buffer, and any older partial frame is discarded. With
            // ':' at 0 and CR at 5, five bytes are kept.
            if (start >= 0 && end > start)
            {
                //包头和包尾在同一个包
                Array.Copy(data, start, _framingBuffer, 0, end-start);
                _framingBufferPosition = end - start;
            }

            //包头在包里面，包尾在另外一个包
            else if (start >= 0 && end < 0)
            {
                // A start marker with no CR keeps the tail of the chunk from ':' onwards as a new
                // partial frame.
                Array.Copy(data, start, _framingBuffer, 0, data.Length - start);
                _framingBufferPosition = data.Length - start;
            }
            else if (start <= 0 && end > 0 && _framingBufferPosition > 0)
            {
                //已经收到包但没有包尾，并且这个包要包尾

                Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, end);
                // A CR with no ':' before it completes the buffered partial frame by appending the
                // bytes before CR.
                _framingBufferPosition = _framingBufferPosition + end;
            }
            else
            {
                //直接舍弃
                _framingBufferPosition = 0;
                // Any other chunk is dropped together with the partial frame, and the caller gets
                // null rather than an empty list.
                return null;
            }

            //补齐包的结尾换行符，方便得到数据包的人作为分割符
            _framingBuffer[_framingBufferPosition] = (byte)0x0a;
            byte[] buf = new byte[_framingBufferPosition];
            Array.Copy(_framingBuffer, 0, buf, 0, _framingBufferPosition);
            packets.Add(buf);
            // A partial frame is also emitted, but its position is kept so the next chunk can
            // continue it. Only a chunk containing CR resets the position.
            if (end >= 0)
            {
                _framingBufferPosition = 0;
            }

            return packets;
        }


    }


    public class ModbusTCPFrameAssembler : FrameAssembler
    {


        public override List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            //已经组装的数据包
            List<byte[]> packets = new List<byte[]>();

            /*这是一个缓冲区溢出保护，防止运行久了以后重要数据跑到缓存不够的部分。
             * 当测试一次数据包使用800Byte应该已经足够，随即暗发现100字节左右也够用了，所以开辟8096字节的缓冲足够了
             * 当_framingBufferPosition 超过8096以后，数据帧的起始部分会被冲掉。
             * 必须接到数据尾部ReadOutFrameBuffer() 才读一次，这样直接除非一次数据拆分的帧个数超过640/125=65每秒*200000/8096=17秒，或者不断流式读信号小于5毫秒下，
             * 第一个和最后一个信号一起读到。如果数据拆分的帧个数小于5个，则需要65X5/25=13000超过13秒以后可能会出问题
             */
            if (_framingBufferPosition + dataLen > 8096)
            {
                Array.Clear(_framingBuffer, 0, _framingBufferPosition);
                _framingBufferPosition = 0;
            }

            // Appends the new chunk after the bytes already buffered.
            Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, dataLen);

            int readLength = _framingBufferPosition + dataLen;

            /*
             * 参照MODBUS_MESSAGING_ON_TCPIP_IMPLEMENTATION_GUIDE_V1.0b
             * 对功能码异常做了兼容，返回为一个字节实际应答长度为9字节
             * 由于financial写寄存器时命令和返回一样长，所以此添加解析判断在write单寄存器op时不会有影响
             */
            if (readLength >= 8 &&_framingBuffer[7] == LastCommandIndex + 128)
            {
                // Byte 7 is the function code after the 7-byte MBAP header. If it equals the last
                // command plus 128 (the exception flag, e.g. 131 for command 3), the reply is the
                // 9-byte exception form.
                _expectRspSize = 9;
            }

            //这个动态改掉之前的期待值似乎并不妨碍最终用于创建新数组的期待值。
            if (readLength >= _expectRspSize)
            {
                // Exactly _expectRspSize bytes become one frame. Any further buffered bytes are
                // cleared along with it instead of being kept for the next frame.
                byte[] buf = new byte[_expectRspSize];
                Array.Copy(_framingBuffer, 0, buf, 0, _expectRspSize);
                packets.Add(buf);
                _framingBufferPosition = 0;
                Array.Clear(_framingBuffer, 0, readLength);
            }
            else
            {
                // Too short so far: keep everything and wait for the next chunk.
                _framingBufferPosition = readLength;
            }
            return packets;
        }


    }

    public class ModbusRTUFrameAssembler : FrameAssembler
    {
        public override List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            //已经组装的数据包
            List<byte[]> packets = new List<byte[]>();

            /*这是一个缓冲区溢出保护，防止运行久了以后重要数据跑到缓存不够的部分。
             * 当测试一次数据包使用800Byte应该已经足够，随即暗发现100字节左右也够用了，所以开辟8096字节的缓冲足够了
             * 当_framingBufferPosition 超过8096以后，数据帧的起始部分会被冲掉。
             * 必须接到数据尾部ReadOutFrameBuffer() 才读一次，这样直接除非一次数据拆分的帧个数超过640/125=65每秒*200000/8096=17秒，或者不断流式读信号小于5毫秒下，
             * 第一个和最后一个信号一起读到。如果数据拆分的帧个数小于5个，则需要65X5/25=13000超过13秒以后可能会出问题
             */
            if (_framingBufferPosition + dataLen > 8096)
            {
                Array.Clear(_framingBuffer, 0, _framingBufferPosition);
                _framingBufferPosition = 0;
            }

            Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, dataLen);

            int readLength = _framingBufferPosition + dataLen;

            /*
             * 参照Modbus-over-serial-line-V1_02 guide
             * 对功能码异常做了兼容，返回为一个字节实际应答长度为5字节
             * 由于financial写寄存器时命令和返回一样长，所以此添加解析判断在write单寄存器op时不会有影响
             */
            if (readLength > 2 && _framingBuffer[1] == LastCommandIndex + 128)
            {
                // Byte 1 is the function code after the slave address. An exception reply is the
                // address, the code plus 128, the exception code and two CRC bytes: 5 bytes in
                // all.
                _expectRspSize = 5;
            }

            if (readLength >= _expectRspSize)
            {
                // Emits exactly _expectRspSize bytes as one frame; the rest of the buffer is
                // cleared along with it.
                byte[] buf = new byte[_expectRspSize];
                Array.Copy(_framingBuffer, 0, buf, 0, _expectRspSize);
                packets.Add(buf);
                _framingBufferPosition = 0;
                Array.Clear(_framingBuffer, 0, readLength);
            }
            else
            {
                // Not enough bytes yet, so the position moves on and the data stays buffered.
                _framingBufferPosition = readLength;
            }
            return packets;
        }
    }
}
