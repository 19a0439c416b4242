using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.Platinum.Tests
{
    /// <summary>
    /// A Platinum controller for the tests: Modbus TCP, FC 03 reads and 06/16 writes of absolute register numbers, 32-bit
    /// values high word first. Ramp/soak registers 612-615 belong to the profile written to 610, and 616-623 to that
    /// profile's segment written to 611.
    /// </summary>
    internal sealed class PlatinumPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ConcurrentDictionary<long, ushort> _registers = new ConcurrentDictionary<long, ushort>();

        public PlatinumPeer()
        {
            this[512] = 0x1234;
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// A register as the device shows it now (ramp/soak ones for the selected profile and segment).
        /// </summary>
        public ushort this[int register]
        {
            get { ushort v; _registers.TryGetValue(Key(register), out v); return v; }
            set { _registers[Key(register)] = value; }
        }

        public float GetFloat(int register)
        {
            var b = new byte[] { (byte)this[register + 1], (byte)(this[register + 1] >> 8), (byte)this[register], (byte)(this[register] >> 8) };
            return BitConverter.ToSingle(b, 0);
        }

        public void SetFloat(int register, float value)
        {
            var b = BitConverter.GetBytes(value);
            this[register] = (ushort)(b[3] << 8 | b[2]);
            this[register + 1] = (ushort)(b[1] << 8 | b[0]);
        }

        public void Clear()
        {
            _registers.Clear();
            this[512] = 0x1234;
        }

        private long Key(int register)
        {
            long profile = 0, segment = 0;
            if (register >= 612 && register <= 623)
            {
                ushort p;
                _registers.TryGetValue(610, out p);
                profile = p;
            }
            if (register >= 616 && register <= 623)
            {
                ushort s;
                _registers.TryGetValue(611, out s);
                segment = s;
            }
            return profile << 32 | segment << 16 | (uint)register;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var s = client.GetStream();
                var head = new byte[7];
                try
                {
                    while (Read(s, head, 7))
                    {
                        var pdu = new byte[(head[4] << 8 | head[5]) - 1];
                        if (!Read(s, pdu, pdu.Length)) return;
                        int addr = pdu[1] << 8 | pdu[2], n = pdu[3] << 8 | pdu[4];
                        byte[] reply;
                        if (pdu[0] == 3)
                        {
                            reply = new byte[2 + 2 * n];
                            reply[0] = pdu[0];
                            reply[1] = (byte)(2 * n);
                            for (int i = 0; i < n; i++)
                            {
                                ushort v = this[addr + i];
                                reply[2 + 2 * i] = (byte)(v >> 8);
                                reply[3 + 2 * i] = (byte)v;
                            }
                        }
                        else if (pdu[0] == 6 || pdu[0] == 16)
                        {
                            if (pdu[0] == 6) this[addr] = (ushort)n;
                            else for (int i = 0; i < n; i++) this[addr + i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                            reply = new byte[5];
                            Array.Copy(pdu, reply, 5);
                        }
                        else
                        {
                            reply = new byte[] { (byte)(pdu[0] | 0x80), 1 };
                        }
                        var frame = new byte[7 + reply.Length];
                        Array.Copy(head, frame, 7);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        s.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        private static bool Read(NetworkStream s, byte[] buf, int len)
        {
            for (int got = 0; got < len;)
            {
                int r = s.Read(buf, got, len - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
