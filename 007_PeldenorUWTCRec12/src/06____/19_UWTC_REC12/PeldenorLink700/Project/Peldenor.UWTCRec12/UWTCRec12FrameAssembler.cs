/*
 * Collects byte chunks from successive calls in a growing buffer and cuts complete frames out of
 * it. A frame starts with 0x7E, has 0x81 at offset 3, and takes its length from bytes 1 and 2.
 * Bytes not yet forming a whole frame stay in the buffer for the next call, so one instance must
 * serve one stream.
 */
using Peldenor.Sensor.CommLib;
using System;
using System.Collections.Generic;

namespace Peldenor.UWTCRec12
{
    /// <summary>
    /// 引用自CommLib
    /// 实现IFrameAssembler接口
    /// </summary>
    public class UWTCRec12FrameAssembler : IFrameAssembler
    {
        /// <summary>
        /// 临时缓冲区
        /// </summary>
        byte[] _tempBuffer;
        /// <summary>
        /// 临时数据长度
        /// </summary>
        int _tempDataLen;
        public UWTCRec12FrameAssembler()
        {
            // The buffer starts at 4096 bytes, grows when a chunk would overflow it, and never
            // shrinks.
            _tempBuffer = new byte[4096];
            _tempDataLen = 0;
        }
        public List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            List<byte[]> results = new List<byte[]>();
            if (_tempDataLen + dataLen > _tempBuffer.Length)
            {
                Array.Resize(ref _tempBuffer, _tempDataLen + dataLen);
            }
            Array.Copy(data, 0, _tempBuffer, _tempDataLen, dataLen);
            _tempDataLen += dataLen;
            // Fewer than 4 bytes cannot hold a header, so they are kept until more arrive.
            if (_tempDataLen < 4) { return results; }
            bool findHead = false;
            for (int i = 0; i + 3 < _tempDataLen; i++)
            {
                if (_tempBuffer[i] == 0x7E && _tempBuffer[i + 3] == 0x81)
                {
                    findHead = true;
                    // The length bytes are big-endian and count the bytes after the 4-byte header:
                    // 0x00, 0x05 gives 0*256+5+4 = 9 bytes in all.
                    int packetLen = _tempBuffer[i + 1] * 256 + _tempBuffer[i + 2] + 4;
                    if (_tempDataLen - i >= packetLen)
                    {
                        byte[] packet = new byte[packetLen];
                        Array.Copy(_tempBuffer, i, packet, 0, packetLen);
                        results.Add(packet);
                        // Bytes before the header are dropped along with the frame, and setting i
                        // to -1 restarts the scan at index 0 after i++.
                        _tempDataLen = _tempDataLen - i - packetLen;
                        Array.Copy(_tempBuffer, i + packetLen, _tempBuffer, 0, _tempDataLen);
                        i = -1;
                    }
                    else
                    {
                        // For a partial frame, the bytes before the header are discarded and the
                        // frame is moved to the buffer start to wait for the rest.
                        _tempDataLen = _tempDataLen - i;
                        Array.Copy(_tempBuffer, i, _tempBuffer, 0, _tempDataLen);
                        break;
                    }
                }
            }
            // With no header anywhere, the whole buffer is discarded.
            if (!findHead)
            {
                _tempDataLen = 0;
            }
            return results;
        }

        public void Init(int size)
        {
          
        }

        public int LastCommandIndex { get; set; }
    }
}
