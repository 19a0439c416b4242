using System;
using System.IO;
using System.Text;
using Peldenor.DeviceStandIn;

namespace Peldenor.Gateway.Tests
{
    /// <summary>
    /// A Modbus device for the tests on 127.0.0.1: the device stand-in's Modbus peer (stubs/devices) over a table of all
    /// 65536 registers, each reading 0 until set. Framed as Modbus TCP, or (rtu) as Modbus RTU carried over the socket.
    /// registers and behaviours are extra entries of the stand-in's table (JSON), e.g. Platinum's indexed profiles.
    /// </summary>
    internal sealed class DevicePeer : ModbusPeer, IDisposable
    {
        private readonly bool _rtu;
        private readonly string _json;

        /// <summary>
        /// The first entry maps all 65536 addresses. Any extra register entries are appended after
        /// it.
        /// </summary>
        public DevicePeer(bool rtu = false, string registers = "", string behaviours = "") : this(rtu,
            "{registers:[{address:0,type:'block',length:65536}" + (registers == "" ? "" : "," + registers) + "],behaviours:[" + behaviours + "]}")
        {
        }

        private DevicePeer(bool rtu, string json) : base(RegisterTable.Parse(json))
        {
            _rtu = rtu;
            _json = json;
            Start(0);
        }

        public DevicePeer Registers => this;

        public DevicePeer Regs => this;

        public ushort this[int register]
        {
            get { var w = new ushort[1]; Table.Read(register, w); return w[0]; }
            set { Table.Write(register, new[] { value }); }
        }

        public ushort Get(int register) => this[register];

        /// <summary>
        /// The high word is in the lower register: registers 0x0001, 0x0002 give 0x00010002.
        /// </summary>
        public uint GetUInt32(int register) => (uint)(this[register] << 16 | this[register + 1]);

        public float GetFloat(int register) => BitConverter.ToSingle(BitConverter.GetBytes(GetUInt32(register)), 0);

        public void SetUInt32(int register, uint value)
        {
            this[register] = (ushort)(value >> 16);
            this[register + 1] = (ushort)value;
        }

        /// <summary>
        /// Float bits are stored through the uint: 12.5f is 0x41480000, giving 0x4148 then 0x0000.
        /// </summary>
        public void SetFloat(int register, float value) => SetUInt32(register, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));

        /// <summary>ASCII text, two characters a register, padded with zeros to bytes.</summary>
        public void SetString(int register, string text, int bytes)
        {
            var b = new byte[bytes];
            // CopyTo throws when the text is longer than bytes.
            Encoding.ASCII.GetBytes(text).CopyTo(b, 0);
            // The first character is the high byte, so "Ab" becomes 0x4162. With an odd bytes
            // count, the last byte is dropped.
            for (int i = 0; i < bytes / 2; i++) this[register + i] = (ushort)(b[2 * i] << 8 | b[2 * i + 1]);
        }

        /// <summary>Back to the table the peer started with (a device that lost its settings).</summary>
        public void Clear()
        {
            // Reload takes a file path, so the starting JSON goes through a temporary file.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, _json);
            Table.Reload(file);
            File.Delete(file);
        }

        /// <summary>
        /// In RTU mode, connections that arrive over TCP are still served with RTU framing.
        /// </summary>
        protected override void Serve(Stream s, bool tcp) => base.Serve(s, tcp && !_rtu);

        // Leaves the peer's connections open (closing them sets the drivers' reconnecting while the test domain unloads,
        // which can abort Mono) and its listener too: the stand-in stops both at once.
        public void Dispose() { }
    }
}
