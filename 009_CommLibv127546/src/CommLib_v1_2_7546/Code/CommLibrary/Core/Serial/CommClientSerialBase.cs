/*
 * Shared engine for channels that talk over a SerialPort. Subclasses create and open _serialPort,
 * and this class handles sending, blocking reads, framing of incoming bytes and request-response
 * transactions. Incoming data flows from the port's DataReceived event, or from a polling thread
 * on Mono, through the FrameAssembler. While a Transact is in progress, the first completed frame
 * is handed to the waiting caller through _waitEvent; otherwise every frame is raised through
 * OnDataReceivedEvent. An I/O error on read or write marks the channel disconnected and closes the
 * port.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Peldenor.Sensor.CommLib
{
    public class CommClientSerialBase : CommunicationChannel
    {
        #region Members
        /// <summary>
        /// Created and opened by the subclass Open and null until then. Send, Receive and Close
        /// check it, or IsOpen, before use.
        /// </summary>
        protected SerialPort _serialPort;
        /// <summary>
        /// Holds the frame captured for the current Transact. It is written on the receive thread
        /// and read only after _waitEvent is signalled.
        /// </summary>
        private byte[] _transactRspBuffer;
        private byte[] _tempBuffer;
        private Timer _timer;
        #endregion

        #region Constructor
        public CommClientSerialBase()
        {
            _timer = new Timer((o) =>
            {
                if (IsConnected)
                {
                    var portNames = SerialPort.GetPortNames().AsEnumerable<string>().Select(port => 
                    {
                        if (port == CommParams.DeviceAddress)
                            return true;
                        return false;
                    });
                }
            }, null, 1000, 1000);

            _tempBuffer = new byte[FramingBufferSize];
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Runs on the port's event thread, or on the Mono polling thread. It drains the port in
        /// chunks of up to 1024 bytes and feeds each chunk to the frame assembler, which carries
        /// partial frames over to the next chunk.
        /// </summary>
        protected void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                while (_serialPort.BytesToRead > 0)
                {
                    byte[] tempBuffer = new byte[1024];
                    int rsize = _serialPort.Read(tempBuffer, 0, 1024);
                    var items = FrameAssembler.AssembleFrames(tempBuffer, rsize);
                    // Frames are dispatched only once _waitEvent exists. In transact mode only the
                    // first frame found is kept, so if two frames are parsed from one chunk, only
                    // the first reaches Transact.
                    if (items != null && items.Count() > 0 && _waitEvent != null)
                    {
                        if (_isTransact)
                        {
                            _transactRspBuffer = new byte[items[0].Length];
                            Array.Copy(items[0], _transactRspBuffer, items[0].Length);
                            _waitEvent.Set();
                        }
                        else
                        {
                            foreach(var itm in items)
                                TriggerDataReceivedEvent(this, itm);
                        }
                    }
                }
                _ioFailsCount = 0;
            }
            catch (System.IO.IOException)
            {
                // A read I/O error means the port is gone. The channel is marked disconnected and
                // closed, and errors from Close itself are ignored.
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

        // Mono's SerialPort never raises DataReceived: poll the port and run the same handler
        protected void StartReceivePolling()
        {
            // Only the Mono runtime defines the Mono.Runtime type, so on other runtimes the
            // DataReceived event alone is used.
            if (Type.GetType("Mono.Runtime") == null)
                return;
            // Captures the port opened now, so the loop watches that instance and ends once it is
            // closed.
            var port = _serialPort;
            // This is a background thread, so it never keeps the process alive.
            new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        // Calls the same handler as the event path, with null event arguments,
                        // which the handler never reads. It sleeps 5 ms when idle instead of
                        // spinning.
                        if (port.BytesToRead > 0) _serialPort_DataReceived(port, null);
                        else Thread.Sleep(5);
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }
        #endregion

        public override bool Close()
        {
            // Disposing an open port closes it, which also ends the Mono polling loop. Close
            // always reports success and leaves the channel disconnected.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Dispose();
            }
            IsConnected = false;
            return true;
        }

        public override byte[] Receive()
        {
            if (_serialPort == null || !_serialPort.IsOpen)
                return null;
            // Blocking read of at most 1024 bytes. It waits up to the port ReadTimeout, and
            // SerialPort throws TimeoutException if nothing arrives; the result is trimmed to the
            // bytes actually read.
            byte[] buffer = new byte[1024];
            int size = _serialPort.Read(buffer, 0, 1024);
            byte[] newdata = new byte[size];
            Array.Copy(buffer, newdata, size);
            return newdata;
        }

        public override bool Send(byte[] data)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
                return false;
            else
            {
                // check if device is connected or not
                if (!this.IsConnected)
                    return false;
                try
                {
                    // Drops pending input before writing, so leftover bytes are not taken as the
                    // reply to this command.
                    if(_serialPort.BytesToRead > 0)
                        _serialPort.ReadExisting();
                    _serialPort.Write(data, 0, data.Length);
                    _ioFailsCount = 0;
                }
                catch (Exception)
                {
                    // A single failed write closes the port and throws
                    // DeviceDisconnectedException. The fail counter is reset before the throw.
                    _ioFailsCount++;
                    IsConnected = false;
                    try
                    {
                        this.Close();
                    }
                    catch { }
                    _ioFailsCount = 0;
                    throw new DeviceDisconnectedException("Device is disconnected.");
                }
                
            }
            return true;
        }

        /// <summary>
        /// Request-response exchange. It returns 1 with rspData filled from the first frame
        /// received, or 0 when the send fails or no frame arrives in time.
        /// </summary>
        public override int Transact(byte[] snddata, int sndSize, ref byte[] rspData, int rspSize)
        {
            // SyncObject serialises transactions, because _isTransact, _waitEvent and the response
            // buffer are shared by the whole channel.
            lock (SyncObject)
            {
                // Reset happens before sending, so a signal left from an earlier exchange cannot
                // complete this wait.
                _waitEvent.Reset();

                _isTransact = true;

                byte[] sendBuffer = new byte[sndSize];
                Array.Copy(snddata, sendBuffer, sndSize);
                // Arms the assembler for the reply. With rspSize > 0 it cuts a frame of exactly
                // that many bytes; for example, 8 bytes arriving as 5 then 3 complete on the
                // second chunk. With rspSize <= 0 it falls back to CR/LF detection.
                FrameAssembler.Init(rspSize);

                if (Send(sendBuffer))
                {
                    try
                    {
                        // Waits on the channel's CommandTimeout property (3000 ms by default), not
                        // on CommParams.CommandTimeout, which sets only the port read and write
                        // timeouts.
                        if (_waitEvent.WaitOne(CommandTimeout))
                        {
                            rspData = new byte[_transactRspBuffer.Length];
                            Array.Copy(_transactRspBuffer, rspData, _transactRspBuffer.Length);
                            return 1;
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        // Leaves transact mode on every path out of the try, so later frames go to
                        // OnDataReceivedEvent again.
                        _isTransact = false;
                    }

                }
                return 0;
            }
            
        }
    }
}
