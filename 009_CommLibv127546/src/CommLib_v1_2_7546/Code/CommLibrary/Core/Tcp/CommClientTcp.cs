/*
 * TCP client channel for a device reached by the host and port in TCPCommParams. Open connects
 * within ConnectionTimeout and, with AsyncRead, starts a chain of asynchronous reads in which each
 * completion frames the bytes through FrameAssembler and then starts the next read. Transact sets
 * transact mode, sends, and waits on _waitEvent, which the read callback sets after storing the
 * first frame in _frameDataBuf; outside a transaction, frames go to OnDataReceivedEvent. A third
 * consecutive write failure, a read I/O error or a zero-byte read closes the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.Sensor.CommLib
{
    public class CommClientTcp : CommunicationChannel
    {
        #region Properties
        /// <summary>
        /// Size of both the socket receive buffer and the async read buffer. It equals the base
        /// FrameAssembler's maximum frame size, so one read always fits its framing buffer.
        /// </summary>
        private const int _maxReceiveBufferSize = 8096;
        /// <summary>
        /// Shared by the async read chain and by Receive.
        /// </summary>
        private byte[] _asyncReceiveBuf = new byte[_maxReceiveBufferSize];

        private TcpClient _tcpClient;
        private byte[] _frameDataBuf;

        /// <summary>
        /// The getter reports the live socket state from TcpClient.Connected. The setter only
        /// stores into the base field, which this getter does not read.
        /// </summary>
        public override bool IsConnected
        {
            get { return _tcpClient.Connected; }
            set { base.IsConnected = value; }
        }

        #endregion
        #region Serial Communication Methods
        public override void Open()
        {
            if (CommParams == null || !(CommParams is TCPCommParams))
            {
                throw new InvalidParametersException("Please set IP Address and port first.");
            }
            else
            {
                TCPCommParams tcpParams = CommParams as TCPCommParams;
                _tcpClient = new TcpClient();
                // NoDelay sends short command frames at once instead of letting Nagle's algorithm
                // hold them back. Disabling linger lets Close return without waiting for unsent
                // data.
                _tcpClient.NoDelay = true;
                _tcpClient.LingerState = new LingerOption(false, 0);
                _tcpClient.ReceiveBufferSize = _maxReceiveBufferSize;
                        
                // Waits up to ConnectionTimeout (10000 ms by default, a channel property) for the
                // attempt to finish. A true result only means the attempt finished;
                // TcpClient.Connected is read afterwards.
                bool connected = _tcpClient.BeginConnect(tcpParams.DeviceAddress, tcpParams.Port, null, null).AsyncWaitHandle.WaitOne(ConnectionTimeout);
                if (!connected)
                {
                    throw new ConnectionTimedOutException("Unable to connect to specified device within specified connection timeout period.\r\nPlease check your connection, make sure Modbus RTU is selected on device and ModbusTCP is selected on device webpage.");
                }
                NetworkStream tcpStream = _tcpClient.GetStream();
                // The read chain starts only with AsyncRead, and Transact depends on it because
                // only DataReceived signals _waitEvent.
                if (CommParams.AsyncRead)
                    tcpStream.BeginRead(_asyncReceiveBuf, 0, _maxReceiveBufferSize, DataReceived, tcpStream);
                IsConnected = _tcpClient.Connected;
                _waitEvent = new ManualResetEvent(false);
            }
        }

        private void DataReceived(IAsyncResult result)
        {
            NetworkStream tcpStream = result.AsyncState as NetworkStream;

            // After Close the stream cannot read, so a late completion just returns and the chain
            // ends.
            if (!tcpStream.CanRead)
                return;
            
            try
            {
                int readSize = tcpStream.EndRead(result);
                // Zero bytes means the remote end closed the connection, so the channel is closed
                // and the chain stops.
                if (readSize == 0)
                {
                    IsConnected = false;
                    try
                    {
                        Close();
                    }
                    catch { }
                    return;
                }

                var items = FrameAssembler.AssembleFrames(_asyncReceiveBuf, readSize);
                // Drains whatever else is already buffered, in 1024-byte reads, so all frames
                // available now are dispatched in one pass.
                while (tcpStream.DataAvailable)
                {
                    byte[] tempBuffer = new byte[1024];
                    int rsize = tcpStream.Read(tempBuffer, 0, 1024);
                    var tempItems = FrameAssembler.AssembleFrames(tempBuffer, rsize);
                    if (tempItems != null && tempItems.Count() > 0)
                        items.AddRange(tempItems);
                }

                if (items != null && items.Count() > 0 )
                {
                    // In transact mode only the first frame is kept; for example, with two frames
                    // in one read, only the first reaches Transact.
                    if (_isTransact)
                    {
                        _frameDataBuf = new byte[items[0].Length];
                        Array.Copy(items[0], _frameDataBuf, items[0].Length);
                        _waitEvent.Set();
                    }
                    else
                    {
                        foreach(var itm in items)
                            TriggerDataReceivedEvent(this, itm);
                    }
                }

                // Clears the buffer and starts the next read. An exception thrown before this
                // point ends the chain, and no more data is read until the channel is opened
                // again.
                Array.Clear(_asyncReceiveBuf, 0, _maxReceiveBufferSize);   
                tcpStream.BeginRead(_asyncReceiveBuf, 0, _maxReceiveBufferSize, DataReceived, tcpStream);

                _ioFailsCount = 0;
            }
            catch (System.IO.IOException)
            {
                // A stream I/O error is treated as a lost connection.
                IsConnected = false;
                try
                {
                    Close();
                }
                catch { }
                _ioFailsCount = 0;
            }
            catch (Exception)
            {

            }
        }

        public override void SetCommParams(ICommParams commParams)
        {
            base.SetCommParams(commParams);
            // Rejects anything but TCPCommParams, including null.
            if (!(commParams is TCPCommParams))
            {
                throw new InvalidParametersException("Wrong parameters applied");
            }
            else
                CommParams = (TCPCommParams)commParams;
        }

        public override bool Close()
        {
            // Closes the client only if it is connected. The channel is marked disconnected either
            // way, and Close always returns true.
            if (_tcpClient != null && _tcpClient.Connected)
            {
                _tcpClient.Close();
                    
            }
            IsConnected = false;
            return true;
        }

        public override byte[] Receive()
        {
            if (_tcpClient == null)
                return null;
            NetworkStream tcpStream = _tcpClient.GetStream();
            if (!tcpStream.CanRead)
                return null;
            tcpStream.Flush();
            // Blocking read into the shared buffer. It returns only the bytes read, or null when
            // the peer has closed and 0 bytes come back.
            int rsize = tcpStream.Read(_asyncReceiveBuf, 0, _asyncReceiveBuf.Length);
            if (rsize > 0)
            {
                byte[] newdata = new byte[rsize];
                Array.Copy(_asyncReceiveBuf, newdata, rsize);
                return newdata;
            }
            return null;
        }

        public override bool Send(byte[] data)
        {
            if (_tcpClient == null)
                return false;
            else
            {
                // IsConnected here is the live TcpClient.Connected state.
                if (!IsConnected)
                {
                    return false;
                }

                try
                {
                    NetworkStream tcpStream = _tcpClient.GetStream();

                    if (!tcpStream.CanWrite)
                        return false;

                    tcpStream.Write(data, 0, data.Length);
                    tcpStream.Flush();
                    _ioFailsCount = 0;
                }
                catch (Exception)
                {
                    // Failures are counted across calls and reset by any successful write. The
                    // first two failures return false; the third in a row closes the connection
                    // and throws DeviceDisconnectedException.
                    _ioFailsCount++;
                    if (_ioFailsCount >= 3)
                    {
                        IsConnected = false;
                        try
                        {
                            this.Close();
                        }
                        catch { }
                        _ioFailsCount = 0;
                        throw new DeviceDisconnectedException("Device is disconnected.");
                    }
                    return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Returns 1 with rspData set to the first frame received, or 0 on send failure or timeout.
        /// Both paths leave transact mode.
        /// </summary>
        public override int Transact(byte[] snddata, int sndSize, ref byte[] rspData, int rspSize)
        {
            lock (SyncObject)
            {
                byte[] sendBuffer = new byte[sndSize];
                Array.Copy(snddata, sendBuffer, sndSize);
                // Arms the assembler before anything is sent: an exact-length reply when rspSize >
                // 0, CR/LF framing otherwise. This way the reply is never framed under the
                // previous setting.
                FrameAssembler.Init(rspSize);

                _isTransact = true;
                // Reset clears any signal left by an earlier reply.
                _waitEvent.Reset();

                // When Send returns false there is no wait. The wait uses
                // CommParams.CommandTimeout, which is 1000 ms by default for TCP parameters.
                if (Send(sendBuffer) && _waitEvent.WaitOne(CommParams.CommandTimeout))
                {
                    rspData = new byte[_frameDataBuf.Length];
                    Array.Copy(_frameDataBuf, rspData, _frameDataBuf.Length);
                    _isTransact = false;
                    return 1;
                }
                else
                {
                    _isTransact = false;
                    return 0;
                }
                
            }
        }
        #endregion
    }
}
