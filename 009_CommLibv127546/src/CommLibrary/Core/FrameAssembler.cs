/*
 * Turns a byte stream that arrives in chunks of any size into frames, keeping partial data between
 * calls in an 8096-byte framing buffer. After Init with a positive size it cuts frames of exactly
 * that length. Otherwise a frame is complete when either of the last two buffered bytes is CR or
 * LF. BaseFrameAssembler is the default assembler every channel starts with.
 */
using System;
using System.Collections.Generic;


namespace Peldenor.Sensor.CommLib
{
    public class BaseFrameAssembler : FrameAssembler {}

    public class FrameAssembler : IFrameAssembler
    {
        protected const int _maxFrameSize = 8096;
        /// <summary>
        /// Number of buffered bytes not yet emitted as a frame.
        /// </summary>
        protected int _framingBufferPosition;
        protected int _lastCommandIndex;

        protected byte[] _framingBuffer = new byte[_maxFrameSize];
        /// <summary>
        /// Expected frame length set by Init. A value of -1 or 0 selects CR/LF framing.
        /// </summary>
        protected int _expectRspSize = -1;

        public string Model { get; set; }

        public virtual List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            List<byte[]> retVal = new List<byte[]>();

            // When the new chunk would not fit, buffered partial data is discarded and the chunk
            // starts a new frame. A single chunk longer than 8096 bytes still makes Array.Copy
            // throw.
            if (_framingBufferPosition + dataLen > _maxFrameSize)
            {
                Array.Clear(_framingBuffer, 0, _framingBufferPosition);
                _framingBufferPosition = 0;
            }

            Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, dataLen);
            int currentSize = _framingBufferPosition + dataLen;

            if (_expectRspSize > 0)
            {
                // Example with Init(8) and chunks of 5 then 4 bytes: the first call buffers 5
                // bytes, and the second reaches 9 and emits bytes 0 to 7. The whole buffer is then
                // reset, so the ninth byte is not kept for a next frame.
                if (currentSize >= _expectRspSize)
                {
                    byte[] pkt = new byte[_expectRspSize];
                    Array.Copy(_framingBuffer, 0, pkt, 0, _expectRspSize);
                    retVal.Add(pkt);
                    _framingBufferPosition = 0;
                    Array.Clear(_framingBuffer, 0, currentSize);
                }
                else
                {
                    _framingBufferPosition = currentSize;
                }
            }
            else if (currentSize > 2)
            {
                // CR (13) or LF (10) in either of the last two positions ends the frame; for
                // example, "OK\r\n" gives one 4-byte frame. More than two bytes must be buffered,
                // so a lone "\r\n" stays in the buffer.
                byte lastCH = _framingBuffer[currentSize - 2];
                byte LastCL = _framingBuffer[currentSize - 1];
                if (lastCH == 13 || LastCL == 13 || lastCH == 10 || LastCL == 10)
                {
                    byte[] pkt = new byte[currentSize];
                    Array.Copy(_framingBuffer, 0, pkt, 0, pkt.Length);
                    retVal.Add(pkt);
                    _framingBufferPosition = 0;
                    Array.Clear(_framingBuffer, 0, currentSize);
                }
                else
                {
                    _framingBufferPosition = currentSize;
                }
            }
            else
            {
                _framingBufferPosition = currentSize;
            }

            return retVal;
        }

        /// <summary>
        /// Called by Transact before each send. Resetting the position drops leftover partial
        /// bytes, even though the buffer contents are not cleared.
        /// </summary>
        public void Init(int size)
        {
            _expectRspSize = size;
            _framingBufferPosition = 0;
        }

        public int LastCommandIndex
        {
            get
            {
                return _lastCommandIndex;
            }
            set
            {
                _lastCommandIndex = value;
            }
        }
    }
}
