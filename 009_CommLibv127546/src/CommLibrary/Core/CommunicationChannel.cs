/*
 * Base channel that subclasses specialise for serial, USB, TCP and UDP transports. It owns the
 * state shared by the subclass read and transact paths: the frame assembler, the _waitEvent a
 * transaction waits on, the _isTransact flag that tells the receive path where to deliver a frame,
 * the I/O failure counter and the lock object. Its own I/O methods do nothing and report failure
 * (false, null or 0), so a subclass overrides what it supports. Received frames leave through
 * OnDataReceivedEvent by way of TriggerDataReceivedEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;


namespace Peldenor.Sensor.CommLib
{
    [DataContract]
    public class CommunicationChannel : ICommunication,IDisposable
    {
        #region Members
        /// <summary>
        /// Can be replaced through FrameAssembler. The assembler keeps partial data between calls,
        /// so one assembler belongs to one channel.
        /// </summary>
        protected IFrameAssembler _iframeAssembler;
        protected ManualResetEvent _waitEvent;
        /// <summary>
        /// Counts consecutive I/O failures. The TCP client throws on the third, the serial client
        /// on the first.
        /// </summary>
        protected int _ioFailsCount;
        /// <summary>
        /// True while Transact waits. The receive path then stores the first frame for Transact
        /// instead of raising OnDataReceivedEvent.
        /// </summary>
        protected bool _isTransact;
        private bool _isConnected;
        #endregion

        #region Properties
        /// <summary>
        /// Provides frame assembler instance
        /// </summary>
        public IFrameAssembler FrameAssembler
        {
            get { return this._iframeAssembler; }
            set { this._iframeAssembler = value; }
        }

        /// <summary>
        /// Lock taken by Transact in the client channels, so only one exchange runs at a time.
        /// </summary>
        protected object SyncObject = new object();
        #endregion

        #region Events
        /// <summary>
        /// Indicate the underlying connection is connected to target device
        /// </summary>
        public event EventHandler Connected;
        /// <summary>
        /// Indicate the underlying connection is disconnected
        /// </summary>
        public event EventHandler Disconnected;
        #endregion

        #region Constructor
        /// <summary>
        /// Defaults are a 10000 ms connection timeout and a 3000 ms command timeout. The TCP
        /// client's Open uses ConnectionTimeout, and the serial Transact uses CommandTimeout.
        /// </summary>
        public CommunicationChannel()
        {
            ConnectionTimeout = 10000;
            CommandTimeout = 3000;
            FramingBufferSize = 4096;
            _isTransact = false;
            _waitEvent = new ManualResetEvent(false);
            this.FrameAssembler = new BaseFrameAssembler();
        } 
        #endregion
        public virtual string GetChannelID()
        {
            // Throws NullReferenceException if called before CommParams is set.
            return this.CommParams.DeviceAddress;
        }

        #region ICommunication Implementation
        /// <summary>
        /// Provide communication parameters
        /// </summary>
        public CommParams CommParams { get; set; }

        /// <summary>
        /// Connection timeout in millisecond
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Command timeout in milliseconds
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// This is used for framing buffer
        /// </summary>
        public int FramingBufferSize { get; set; }

        /// <summary>
        /// Gets if the communication channel has been opened
        /// </summary>
        public virtual bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        /// <summary>
        /// Reports the same state as the IsConnected property, including the TCP override.
        /// </summary>
        public virtual bool IsChannelConnected() => IsConnected;

        public event DataReceived OnDataReceivedEvent;

        public virtual void Open()
        {

        }

        public virtual void SetCommParams(ICommParams commParams)
        {

        }

        /// <summary>
        /// Raises the event on the caller's thread, which for the clients is the receive thread.
        /// With no subscriber the data is discarded.
        /// </summary>
        public void TriggerDataReceivedEvent(object sender, byte[] data)
        {
            if (OnDataReceivedEvent != null)
                OnDataReceivedEvent(sender, data);
        }

        public virtual bool Close()
        {
            this.IsConnected = false;
            return false;
        }

        public virtual bool Send(byte[] data)
        {
            return false;
        }

        public virtual bool Send(byte[] data, object target)
        {
            return false;
        }

        public virtual byte[] Receive()
        {
            return null;
        }

        public virtual int Transact(byte[] snddata,int sndSize,ref byte[] rspData,int rspSize = -1)
        {
            return 0;
        }

        #endregion


        /// <summary>
        /// Calls the virtual Close, so disposing closes the subclass transport; IsConnected is then
        /// forced to false.
        /// </summary>
        public void Dispose()
        {
            Close();
            IsConnected = false;
        }


        /// <summary>
        /// Always throws in this class; framing goes through the FrameAssembler property instead.
        /// </summary>
        public virtual System.Collections.Generic.List<byte[]> AssembleFrames(byte[] data, int dataLen)
        {
            throw new Exception("Frame assembler is not specified");
        }

    }
}
