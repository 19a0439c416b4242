/*
 * Base for protocol-specific encoders. It holds the per-request settings a caller fills in before
 * encoding: read or write, command selector, bus address and expected type. Its Encode, Decode and
 * packet-check methods are virtual hooks for subclasses, and the base versions throw
 * NotImplementedException.
 */
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;

namespace Peldenor.Sensor
{
    public class ProtocolEncoder
    {
        protected ProtocolType _protocol;
        protected int _failedDecodeError = 0;
        /// <summary>
        /// Stays -1 until a subclass sets an expected reply length.
        /// </summary>
        protected int _expectedRspPacketLength = -1;

        public int ExpectedRspPacketLength
        {
            get
            {
                return _expectedRspPacketLength;
            }
        }
        public bool IsRead { get; set; }
        public bool ForceMultiWordWrite { get; set; }
        public int ValueOffset { get; set; }
        /// <summary>
        /// Computed on every read through the virtual GetCommandWord, so it follows IsRead and
        /// CommandSelector as they change instead of being stored.
        /// </summary>
        public int CommandType { get { return GetCommandWord(); } }
        public ProtocolType Protocol { get { return _protocol; } }
        public IDevice Device { get; set; }
        public int BusAddress { get; set; }
        public int CommandSelector { get; set; }
        public Type ExpectedDataType { get; set; }
        protected string DeviceModel { get; set; }

        /// <summary>
        /// Only this constructor sets Device; the parameterless one leaves it for later assignment
        /// through the property.
        /// </summary>
        public ProtocolEncoder(IDevice device)
        {
            this.Device = device;
        }
        public ProtocolEncoder()
        {

        }
        public virtual byte[] Encode(int register, Type type, object data)
        {
            throw new NotImplementedException();
        }
        public virtual int Decode(byte[] data, Type type, ref object output)
        {
            throw new NotImplementedException();
        }
        public virtual byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            throw new NotImplementedException();
        }
        public virtual int Decode<T>(byte[] data, ref T output)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsValidPacket(Byte[] data)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Default command code 0 for encoders whose command does not vary.
        /// </summary>
        public virtual int GetCommandWord()
        {
            return 0;
        }
        public virtual void SetModel(string model)
        {
            DeviceModel = model;
        }
        /// <summary>
        /// Returns a new empty list here; subclasses may supply the registers they know.
        /// </summary>
        public virtual List<RegisterDescripter> GetRegiserDescripters()
        {
            return new List<RegisterDescripter>();
        }
    }
}
