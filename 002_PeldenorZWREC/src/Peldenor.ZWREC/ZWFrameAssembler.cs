/*
 * Collects incoming serial bytes in the inherited framing buffer until the buffered data ends with
 * a line terminator, then returns the whole buffer as one frame. Which terminator ends a frame
 * depends on LastCommandIndex and Model. Replies to the listed ALL_ commands need a double CR LF,
 * unless Model is "zcdr" in any letter case, where one CR LF is enough. Every other command needs
 * one CR LF. Each call yields at most one frame, and a partial reply stays in the buffer for the
 * next call.
 */
namespace Peldenor.ZWRec
{
    using Peldenor.Sensor.CommLib;
    using System;
    using System.Collections.Generic;

	public class ZWFrameAssembler : FrameAssembler
	{
		#region Overriden Methods
		/// <summary>
		/// Assembles the data frames
		/// </summary>
		/// <param name="data"></param>
		/// <param name="dataLen"></param>
		/// <returns></returns>
		public override List<byte[]> AssembleFrames(byte[] data, int dataLen)
		{
			List<byte[]> AssembledFrames = new List<byte[]>();

			//Move the received data to the buffer at about position which is left from previous frame
			if ((_framingBufferPosition + dataLen) > 8096)
			{
				//Clear the unwanted garbage, which doesn't complete a packet
				Array.Clear(_framingBuffer, 0, _framingBufferPosition);
				_framingBufferPosition = 0;
			}
			Array.Copy(data, 0, _framingBuffer, _framingBufferPosition, dataLen);

			//Data available in buffer including previously left out frame is here
			int totalDataLen = _framingBufferPosition + dataLen;
            bool bPacketDefined = false;

            // Only the tail of the buffer is examined. A terminator in the middle of the data does
            // not split it, so everything buffered becomes a single frame.
            switch (LastCommandIndex)
            {
                case (int)zwSeriesRegisters.ALL_READINGS:
                case (int)zwSeriesRegisters.ALL_FW_VERSION:
                case (int)zwSeriesRegisters.ALL_STATUS:
                case (int)zwSeriesRegisters.ALL_UPDATE_INTERVAL:
                case (int)zwSeriesRegisters.ALL_BATTERY_VOLTAGE:
                case (int)zwSeriesRegisters.ALL_SIGNAL_STRENGTH:
                case (int)zwSeriesRegisters.ALL_SIGNAL_QUALITY:
                case (int)zwSeriesRegisters.ALL_NETWORK_ADDRESS:
                case (int)zwSeriesRegisters.ALL_PARENT_ADDRESS:
                case (int)zwSeriesRegisters.ALL_STATE:
                case (int)zwSeriesRegisters.ALL_NORMAL_OPERATION:
                {
                    if (totalDataLen >= 4)
                    {
                        // For "zcdr", a single CR LF ends the reply. For other models a multi-line
                        // ALL_ reply must end in CR LF CR LF, so a CR LF after one device line
                        // leaves the frame incomplete.
                        if (Model.ToLower() == "zcdr")
                        {
                            if (_framingBuffer[totalDataLen - 2] == 0x0D && _framingBuffer[totalDataLen - 1] == 0x0A)
                            {
                                bPacketDefined = true;
                            }
                        }
                        else if (_framingBuffer[totalDataLen - 4] == 0x0D && _framingBuffer[totalDataLen - 3] == 0x0A &&
                            _framingBuffer[totalDataLen - 2] == 0x0D && _framingBuffer[totalDataLen - 1] == 0x0A)
                        {
                            bPacketDefined = true;
                        }
                    }
                    break;
                }

                default:
                {
                    // The length check keeps the index from going negative when fewer than 2 bytes
                    // are buffered.
                    if (totalDataLen >= 2 && _framingBuffer[totalDataLen - 2] == 0x0D && _framingBuffer[totalDataLen - 1] == 0x0A)
                    {
                        bPacketDefined = true;
                    }
                    break;
                }
            }

			if(bPacketDefined)
			{
				// The frame keeps its trailing CR LF bytes; the decoder later strips them when it
				// splits lines.
				byte[] assembledFrame = new byte[totalDataLen];
				Array.Copy(_framingBuffer, 0, assembledFrame, 0, assembledFrame.Length);
				AssembledFrames.Add(assembledFrame);
				_framingBufferPosition = 0;
				// Only the used part of the buffer is zeroed, and the next call writes again from
				// position 0.
				Array.Clear(_framingBuffer, 0, totalDataLen);
			}
			else
			{
				// No terminator yet, so the next chunk is appended directly after these bytes.
				_framingBufferPosition = totalDataLen;
			}

			return AssembledFrames;
		}
		#endregion
	}
}
