/*
 * Reassembles a byte stream into frames that start with 0x7E followed by a big-endian two-byte
 * length; the total frame size is that length plus 4. Bytes that do not yet form a complete frame
 * stay in _tempBuffer between calls, so one assembler instance must serve one stream, in order.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class UWTCRec12FrameAssembler : IFrameAssembler
    {
        private byte[] _tempBuffer;
        private int _tempDataLen;

        public UWTCRec12FrameAssembler()
            : base()
        {
            _tempBuffer = new byte[256];
            _tempDataLen = 0;
        }

      
        public List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            List<byte[]> outputFrames = new List<byte[]>();
            if (data == null || dataLen <= 0)
                return outputFrames;
            if (dataLen > data.Length)
                dataLen = data.Length;
            // Grows the buffer to fit the carried-over and new bytes; it never shrinks.
            if (_tempDataLen + dataLen > _tempBuffer.Length)
            {
                Array.Resize(ref _tempBuffer, _tempDataLen + dataLen);
            }
            Array.Copy(data, 0, _tempBuffer, _tempDataLen, dataLen);

            _tempDataLen += dataLen;
            bool flag = false;

            for (int i = 0; i < _tempDataLen; i++)
            {
                if (_tempBuffer[i] == 0x7E && (_tempDataLen - i) >= 1) // means it might be the start byte of the frame
                {
                    flag = true;
                    // With fewer than three bytes from the start byte on, the length is unknown
                    // and stays 0. For example, 7E 00 0C gives 12 + 4 = 16 bytes, start byte
                    // included.
                    int length = (_tempDataLen - i) >= 3 ? _tempBuffer[i + 1] * 256 + _tempBuffer[i + 2] + 4 : 0;   
                                                                                     
                    if (length > 0 && (_tempDataLen - i) >= length)
                    {
                        byte[] frame = new byte[length];
                        Array.Copy(_tempBuffer, i, frame, 0, length);
                        outputFrames.Add(frame);
                        // Drops the frame and any bytes before it, then rescans from index 0,
                        // because i becomes 0 after the loop increment.
                        _tempDataLen -= (i + length);
                        Array.Copy(_tempBuffer, i + length, _tempBuffer, 0, _tempDataLen);
                        i = -1;  //the next byte to start
                    }
                    else
                    {
                        //expecting more data to be received 
                        _tempDataLen -= i;
                        // An incomplete frame is moved to the start of the buffer to wait for more
                        // data.
                        Array.Copy(_tempBuffer, i, _tempBuffer, 0, _tempDataLen);
                        break;
                    }
                }
            }
            // When no start byte was seen, the whole buffer is discarded.
            if (!flag)
            {
                _tempDataLen = 0;
            }
            return outputFrames; 
        }

        #region methods not implemented

        public void Init(int size)
        {            
        }

        public int LastCommandIndex { get; set; }

        #endregion
    }
}
