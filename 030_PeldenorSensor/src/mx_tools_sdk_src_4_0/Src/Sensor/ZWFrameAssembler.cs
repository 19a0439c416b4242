/*
 * Accumulates received byte chunks in the base framing buffer and emits the buffered bytes as one
 * frame once they end with the terminator the last command expects. For the bulk command indices
 * listed in the switch, that terminator is CRLF for the zcdr model (any case) and CRLF CRLF
 * otherwise; every other command ends at a single CRLF. Only the end of the buffer is checked, so
 * a terminator followed by more bytes in the same chunk goes unseen until a later chunk again ends
 * in one.
 */
using System;
using Peldenor.Sensor.CommLib;
using System.Collections.Generic;


namespace Peldenor.Sensor
{
    public class ZWFrameAssembler : BaseFrameAssembler
    {
        public override List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            List<byte[]> outFrames = new List<byte[]>();

            // If the new chunk would push the buffered length past 8096, the pending partial frame
            // is dropped and accumulation restarts with this chunk alone.
            if ((_framingBufferPosition + dataLen) > 8096)
            {   //frame too long, reset framing state machine
                Array.Clear(_framingBuffer, 0, _framingBufferPosition);
                _framingBufferPosition = 0;
            }

            Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, dataLen);
            int lengthWithNewData = _framingBufferPosition + dataLen;
            bool isFrameFound = false;
            switch (LastCommandIndex)
            {
                case 200:
                case 201:
                case 202:
                case 203:
                case 205:
                case 206:
                case 207:
                case 208:
                case 209:
                case 212:
                case 213:
                    {
                        if (lengthWithNewData >= 4)
                        {
                            if (Model.ToLower() == "zcdr")
                            {
                                if (_framingBuffer[lengthWithNewData - 2] == 13 &&
                                    _framingBuffer[lengthWithNewData - 1] == 10)
                                {
                                    //got a frame, it must ends with '\r\n'
                                    isFrameFound = true;
                                }
                            }
                            else
                            {
                                if (_framingBuffer[lengthWithNewData - 4] == 13 &&
                                    _framingBuffer[lengthWithNewData - 3] == 10 &&
                                    _framingBuffer[lengthWithNewData - 2] == 13 &&
                                    _framingBuffer[lengthWithNewData - 1] == 10)
                                {
                                    //got a frame, it must ends with '\r\n\r\n'
                                    isFrameFound = true;
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        if (lengthWithNewData >= 2 &&
                            _framingBuffer[lengthWithNewData - 2] == 13 &&
                            _framingBuffer[lengthWithNewData - 1] == 10)
                        {
                            //got a frame, it must ends with '\r\n'
                            isFrameFound = true;
                        }
                        break;
                    }
            }


            // The emitted frame includes its terminator bytes, and the buffer is cleared so the
            // next call starts a new frame. Otherwise the new bytes stay pending for the next
            // call.
            if (isFrameFound)
            {   
                byte[] outputdata = new byte[lengthWithNewData];
                Array.Copy(_framingBuffer, 0, outputdata, 0, outputdata.Length);
                outFrames.Add(outputdata);
                _framingBufferPosition = 0;
                Array.Clear(_framingBuffer, 0, lengthWithNewData);
            }
            else
            {   
                _framingBufferPosition = lengthWithNewData;
            }

            return outFrames;
        }
    }

}
