/*
 * Carries register reads and writes to a device over a CommunicationChannel. Each typed call sets
 * up the shared ProtocolEncoder (bus address, read or write flag, NVM or RAM-only command
 * selector), encodes a command frame, hands the encoder's command word to the channel's frame
 * assembler, runs one Transact round trip and decodes the reply through the encoder. A Mutex
 * serializes these calls so that one thread's encoder settings are not overwritten by another
 * thread mid-exchange. Most failures come back as ProtocolError.NORSP_ERROR rather than as
 * exceptions, and each exchange is passed to LoggingHandler when one is set. Lock and Release form
 * a separate busy flag that is not tied to the Mutex.
 */
using System;
using Peldenor.Sensor.CommLib;
using System.Runtime.Serialization;
using System.Threading;

namespace Peldenor.Sensor
{
    [DataContract]
    public class CommunicationProxy : IReadWrite, IDisposable
    {
        /// <summary>
        /// Both fields are shared by every call; the encoder is reconfigured for each frame, which
        /// is why every transaction runs under _mutex.
        /// </summary>
        protected CommunicationChannel _commChannel;
        protected ProtocolEncoder _encoder;

        public bool Shared { get; set; }
        public TransactionLoggingHandler LoggingHandler { get; set; }

        public DateTime LastTransactionTime { get; set; }


        public event EventHandler<Notification> OnNotification;

        public bool ThrottleTraffic { get; set; }
        public ConnectionType CommType
        {
            get
            {
                // Compares the exact runtime type of the channel's parameters: UsbParams gives
                // USB, TCPCommParams gives TCP, and any other type, subclasses of those two
                // included, falls back to RS232. With no channel this throws.
                Type t = _commChannel.CommParams.GetType();

                if (t == typeof(UsbParams))
                    return ConnectionType.USB;
                else if (t == typeof(TCPCommParams))
                    return ConnectionType.TCP;
                else return ConnectionType.RS232;
            }
        }

        /// <summary>
        /// Held across the whole encode, transact and decode sequence, so the encoder settings and
        /// the assembler's LastCommandIndex for one frame stay in place until that frame is done.
        /// </summary>
        protected Mutex _mutex = new Mutex();

        private bool AllowToSend()
        {
            return true;
        }

        public int BusAddress { get; set; }

        public int AttachedDeviceAddress { get; set; }

        public virtual bool IsConnected 
        { 
            get 
            {
                // A channel must exist and both its IsConnected flag and IsChannelConnected() must
                // agree; the typed Read and Write methods check this first and return NORSP_ERROR
                // without sending.
                return _commChannel != null && _commChannel.IsConnected && _commChannel.IsChannelConnected();
            }
        }
        /// <summary>
        /// Guards the test-and-set of _isBusy in Lock.
        /// </summary>
        private object syncObj = new object();

        public CommLib.CommParams CommunicationParams
        {
            get
            {
                // Null until a channel exists, for example after the parameterless constructor or
                // after a failed factory call.
                return _commChannel?.CommParams;
            }
        }
        public ProtocolEncoder Encoder { get => _encoder; set => _encoder = value; }
        public CommunicationChannel CommChannel { get => _commChannel; set => _commChannel = value; }

        private AutoResetEvent _waitEvent = new AutoResetEvent(true);
        /// <summary>
        /// When true, every read and write selects NVMWithUpdate as the encoder's command selector;
        /// when false, it selects RAMOnlyUpdate.
        /// </summary>
        public bool RWNvm { get; set; }


        /// <summary>
        /// Leaves channel and encoder unset; CommChannel and Encoder (or SetEncoder) must be
        /// assigned before any transaction can succeed.
        /// </summary>
        public CommunicationProxy()
        {
            LastTransactionTime = DateTime.Now;
        }
        /// <summary>
        /// Errors while creating the channel are logged and swallowed, so the object is still built
        /// with a null channel and IsConnected stays false. No encoder is set here either, so
        /// SetEncoder must be called before Read, which throws when no encoder is present.
        /// </summary>
        public CommunicationProxy(ICommParams param)
        {
            try
            {
                _commChannel = CommChannelFactory.CreateCommunicationChannel(param);
            }
            catch(Exception ex)
            {
                SDKLogger.Instance.Error(ex.Message);
            }
            
            // The default FrameAssembler is installed only when the channel was created, because
            // SetAssembler ignores a null channel.
            SetAssembler(new FrameAssembler());
            LastTransactionTime = DateTime.Now;
        }

        public void SetEncoder(ProtocolEncoder encoder)
        {
            // Null is ignored, so this method cannot clear an existing encoder.
            if (encoder != null)
                _encoder = encoder;
        }

        public void SetAssembler(IFrameAssembler assembler)
        {
            if (assembler != null && _commChannel != null)
                _commChannel.FrameAssembler = assembler;
        }


        /// <summary>
        /// The trasnaction id or device unique id.  "USB" , " 3 - 390" ...
        /// </summary>
        public virtual string GetID()
        {
            // Joins the channel's device address and BusAddress with a dash; with no channel
            // CommunicationParams is null and this throws.
            return $"{CommunicationParams.DeviceAddress}-{BusAddress}";
        }

        /// <summary>
        /// Unlike Read, this does not check for a missing encoder up front; a null encoder throws
        /// inside the try and is reported as NORSP_ERROR.
        /// </summary>
        public virtual int Write(int register, Type type, object data)
        {
            if (!IsConnected || !AllowToSend())
                return (int)ProtocolError.NORSP_ERROR;

            int ret = 0;
            try
            {
                _mutex.WaitOne();
                byte[] response = null;
                _encoder.BusAddress = BusAddress;
                _encoder.IsRead = false;
                _encoder.CommandSelector = RWNvm? (int)CommandType.NVMWithUpdate : (int)CommandType.RAMOnlyUpdate;

                byte[] cmd = _encoder.Encode(register, type, data);
                // The encoder's command word is given to the assembler before Transact, so the
                // value in place during the exchange belongs to this frame.
                _commChannel.FrameAssembler.LastCommandIndex = _encoder.GetCommandWord();
                ret = _commChannel.Transact(cmd, cmd.Length, ref response, _encoder.ExpectedRspPacketLength);
                LastTransactionTime = DateTime.Now;

                if(LoggingHandler != null)
                {
                    LoggingHandler(LogUtil.ConvertByteArrayToString(cmd), LogUtil.ConvertByteArrayToString(response));
                }

                // The Transact result is replaced either way: a non-empty reply yields the
                // decoder's result, and a null or empty reply yields NORSP_ERROR.
                if (response != null && response.Length > 0)
                {
                    // data is a by-value parameter here, so whatever Decode writes back stays
                    // inside this method; only the return code reaches the caller.
                    ret = _encoder.Decode(response, type, ref data);
                }
                else
                    ret = (int)ProtocolError.NORSP_ERROR;
            }
            catch 
            {
                // Any exception, including one from a null channel or assembler, becomes
                // NORSP_ERROR without being logged.
                ret = (int)ProtocolError.NORSP_ERROR;

            }finally
            {
                _mutex.ReleaseMutex();
            }

            return ret;
        }

        public virtual int Read(int register, Type type, ref object data)
        {
            if (_encoder == null) throw new NotImplementedException();

            if (!IsConnected || !AllowToSend())
            {
                return (int)ProtocolError.NORSP_ERROR;
            }

            int ret = 0;
            try
            {
                _mutex.WaitOne();
                byte[] response = null;

                // Cleared first, so a caller that gets no decoded reply is left with null rather
                // than a stale value.
                data = null;
                _encoder.BusAddress = BusAddress;
                _encoder.IsRead = true;
                _encoder.CommandSelector = RWNvm ? (int)CommandType.NVMWithUpdate : (int)CommandType.RAMOnlyUpdate;
                // Tells the encoder which type the reply is expected to hold, alongside the type
                // passed to Encode.
                _encoder.ExpectedDataType = type;
                var cmd = _encoder.Encode(register, type, data);

                _commChannel.FrameAssembler.LastCommandIndex = _encoder.GetCommandWord();
                ret = _commChannel.Transact(cmd, cmd.Length, ref response, _encoder.ExpectedRspPacketLength);

                if (LoggingHandler != null)
                {
                    LoggingHandler(LogUtil.ConvertByteArrayToString(cmd), LogUtil.ConvertByteArrayToString(response));
                }

                LastTransactionTime = DateTime.Now;
                if (response != null && response.Length > 0)
                {
                    ret = _encoder.Decode(response, type, ref data);
                }
                else
                    ret = (int)ProtocolError.NORSP_ERROR;
            }
            catch
            {
                ret = (int)ProtocolError.NORSP_ERROR;

            }finally
            {
                _mutex.ReleaseMutex();
            }

            return ret;
        }

        /// <summary>
        /// addr goes through Convert.ToInt32, so S can be any convertible type, such as a short or
        /// a numeric string; length and offset are passed to the encoder unchanged.
        /// </summary>
        public virtual int Read<S, T>(S addr, out T value, int length = 0, int offset = 0)
        {
            if (_encoder == null) throw new NotImplementedException();

            // Assigned before the early return, because an out parameter must be set on every
            // path.
            value = default(T);

            if (!IsConnected || !AllowToSend())
                return (int)ProtocolError.NORSP_ERROR;

            int ret = (int)ProtocolError.NORSP_ERROR;
            try
            {
                _mutex.WaitOne();
                
                byte[] response = null;
                _encoder.BusAddress = BusAddress;
                _encoder.IsRead = true;
                _encoder.CommandSelector = RWNvm ? (int)CommandType.NVMWithUpdate : (int)CommandType.RAMOnlyUpdate; 
               
                var cmd = _encoder.Encode<T>(Convert.ToInt32(addr), value, length, offset);
                _commChannel.FrameAssembler.LastCommandIndex = _encoder.GetCommandWord();
                int test = _commChannel.Transact(cmd, cmd.Length, ref response, _encoder.ExpectedRspPacketLength);

                LastTransactionTime = DateTime.Now;

                if (LoggingHandler != null)
                {
                    LoggingHandler(LogUtil.ConvertByteArrayToString(cmd), LogUtil.ConvertByteArrayToString(response));
                }

                // ret briefly holds the Transact result, but both branches below replace it, so
                // only the decode outcome or NORSP_ERROR is returned.
                ret = test;
                if (response != null && response.Length > 0)
                {
                    ret = _encoder.Decode<T>(response, ref value);
                }
                else
                    ret = (int)ProtocolError.NORSP_ERROR;
            }
            catch(Exception ex)
            {
                value = default(T);
                ret = (int)ProtocolError.NORSP_ERROR;
                // Of the typed read and write methods, only this one reports caught exceptions,
                // sending the message and stack trace through LoggingHandler.
                if (LoggingHandler != null)
                {
                    LoggingHandler("Error: " + ex.Message, ex.StackTrace);
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return ret;
        }

        public virtual int Write<S, T>(S addr, T value, int offset = 0)
        {
            if (!IsConnected || !AllowToSend())
                return (int)ProtocolError.NORSP_ERROR;

            int ret = (int)ProtocolError.NORSP_ERROR;
            try
            {
                _mutex.WaitOne();
                byte[] response = null;
                _encoder.BusAddress = BusAddress;
                _encoder.IsRead = false;
                _encoder.CommandSelector = RWNvm ? (int)CommandType.NVMWithUpdate : (int)CommandType.RAMOnlyUpdate;
                // Length 0 is passed to the encoder, so only the value and offset shape the write
                // frame; the decoded reply updates only the local copy of value.
                var cmd = _encoder.Encode<T>(Convert.ToInt32(addr), value, 0, offset);
                _commChannel.FrameAssembler.LastCommandIndex = _encoder.GetCommandWord();
                ret = _commChannel.Transact(cmd, cmd.Length, ref response, _encoder.ExpectedRspPacketLength);

                if (LoggingHandler != null)
                {
                    LoggingHandler(LogUtil.ConvertByteArrayToString(cmd), LogUtil.ConvertByteArrayToString(response));
                }

                LastTransactionTime = DateTime.Now;
                if (response != null && response.Length > 0)
                {
                    ret = _encoder.Decode<T>(response, ref value);
                }
                else
                    ret = (int)ProtocolError.NORSP_ERROR;
            }
            catch(Exception )
            {
                ret = (int)ProtocolError.NORSP_ERROR;

            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return ret;
        }

        /// <summary>
        /// Sends raw ASCII with an expected reply length of -1 and makes no IsConnected check;
        /// output stays empty unless a non-empty reply is decoded.
        /// </summary>
        public virtual int TransactASCIICommand(string cmd, out string output)
        {
            output = string.Empty;
            int ret = (int)ProtocolError.NORSP_ERROR;
            try
            {
                _mutex.WaitOne();
                byte[] response = null;
                byte[] cmdBytes = ASCIIEncoder.Encode(cmd);
                
                _commChannel.Transact(cmdBytes, cmdBytes.Length, ref response, -1);

                LastTransactionTime = DateTime.Now;

                if (LoggingHandler != null)
                {
                    LoggingHandler(LogUtil.ConvertByteArrayToString(cmdBytes), LogUtil.ConvertByteArrayToString(response));
                }

                if (response != null && response.Length > 0)
                {
                    output = ASCIIEncoder.Decode(response);
                    ret = (int)ProtocolError.ERR_NONE;
                }
                else
                    ret = (int)ProtocolError.NORSP_ERROR;
            }
            catch
            {

            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            return ret;
        }

        
        /// <summary>
        /// Disposes the channel if there is one; the explicit IDisposable.Dispose forwards here, so
        /// an override runs through either entry point.
        /// </summary>
        public virtual void Dispose()
        {
            if(_commChannel != null)
                _commChannel.Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        bool _isBusy = false;

        /// <summary>
        /// Polls the busy flag every 20 ms and tests and sets it under syncObj, so only one caller
        /// wins. With timeout 100, timeout/20 is 5, so the loop gives up once count reaches 6,
        /// after six failed checks and about 120 ms. Any timeout below 20 gives 0 and fails after
        /// one check and one sleep.
        /// </summary>
        public bool Lock(int timeout)
        {
            int count = 0;
            while(true)
            {
                lock (syncObj)
                {
                    if (!_isBusy)
                    {
                        _isBusy = true;
                        return true;
                    }
                }
                Thread.Sleep(20);
                count += 1;
                if (count > timeout / 20)
                    return false;
            }
        }

        /// <summary>
        /// Clears the flag without taking syncObj, so the next Lock poll can take it; any caller
        /// can clear it, so Release belongs only after a successful Lock.
        /// </summary>
        public void Release()
        {
            _isBusy = false;
        }


    }
}
