using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.CN6xxZWREC.Tests
{
    /// <summary>
    /// A Modbus device for the tests on 127.0.0.1: FC 03 reads, 06/16 writes of a register table, framed as Modbus TCP
    /// (MBAP header) or as Modbus RTU (unit address and CRC) carried over the socket. An RTU peer answers its unit only.
    /// </summary>
    internal sealed class ModbusPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly bool _rtu;
        private readonly byte _unit;
        public readonly ConcurrentDictionary<int, ushort> Registers = new ConcurrentDictionary<int, ushort>();

        /// <summary>
        /// Called after each register is written (address, value).
        /// </summary>
        public Action<int, ushort> Written;

        public ModbusPeer(bool rtu, byte unit = 1)
        {
            _rtu = rtu;
            _unit = unit;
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

        public void SetFloat(int register, float value)
        {
            var b = BitConverter.GetBytes(value);
            Registers[register] = (ushort)(b[3] << 8 | b[2]);
            Registers[register + 1] = (ushort)(b[1] << 8 | b[0]);
        }

        public float GetFloat(int register)
        {
            ushort hi, lo;
            Registers.TryGetValue(register, out hi);
            Registers.TryGetValue(register + 1, out lo);
            return BitConverter.ToSingle(new[] { (byte)lo, (byte)(lo >> 8), (byte)hi, (byte)(hi >> 8) }, 0);
        }

        public ushort Get(int register)
        {
            ushort v;
            Registers.TryGetValue(register, out v);
            return v;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var s = client.GetStream();
                try
                {
                    while (true)
                    {
                        // The request PDU (function code onwards) with its unit and, for TCP, its MBAP header.
                        byte[] mbap = new byte[6], pdu;
                        byte unit;
                        if (_rtu)
                        {
                            var head = new byte[8];
                            if (!Read(s, head, 8)) return;
                            unit = head[0];
                            int rest = head[1] == 16 ? head[6] + 1 : 0;
                            var frame = new byte[8 + rest];
                            Array.Copy(head, frame, 8);
                            if (!Read(s, frame, 8, rest)) return;
                            if (Crc(frame, frame.Length - 2) != (frame[frame.Length - 2] | frame[frame.Length - 1] << 8) || unit != _unit)
                                continue;
                            pdu = new byte[frame.Length - 3];
                            Array.Copy(frame, 1, pdu, 0, pdu.Length);
                        }
                        else
                        {
                            if (!Read(s, mbap, 6)) return;
                            var body = new byte[mbap[4] << 8 | mbap[5]];
                            if (!Read(s, body, 0, body.Length)) return;
                            unit = body[0];
                            pdu = new byte[body.Length - 1];
                            Array.Copy(body, 1, pdu, 0, pdu.Length);
                        }

                        var reply = Handle(pdu);
                        byte[] output;
                        if (_rtu)
                        {
                            output = new byte[reply.Length + 3];
                            output[0] = unit;
                            Array.Copy(reply, 0, output, 1, reply.Length);
                            int crc = Crc(output, reply.Length + 1);
                            output[reply.Length + 1] = (byte)crc;
                            output[reply.Length + 2] = (byte)(crc >> 8);
                        }
                        else
                        {
                            output = new byte[reply.Length + 7];
                            Array.Copy(mbap, output, 4);
                            output[4] = (byte)((reply.Length + 1) >> 8);
                            output[5] = (byte)(reply.Length + 1);
                            output[6] = unit;
                            Array.Copy(reply, 0, output, 7, reply.Length);
                        }
                        s.Write(output, 0, output.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        private byte[] Handle(byte[] pdu)
        {
            int addr = pdu[1] << 8 | pdu[2], n = pdu[3] << 8 | pdu[4];
            if (pdu[0] == 3)
            {
                var reply = new byte[2 + 2 * n];
                reply[0] = 3;
                reply[1] = (byte)(2 * n);
                for (int i = 0; i < n; i++)
                {
                    ushort v = Get(addr + i);
                    reply[2 + 2 * i] = (byte)(v >> 8);
                    reply[3 + 2 * i] = (byte)v;
                }
                return reply;
            }

            if (pdu[0] == 6)
            {
                Store(addr, (ushort)n);
            }
            else
            {
                for (int i = 0; i < n; i++)
                    Store(addr + i, (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]));
            }
            var echo = new byte[5];
            Array.Copy(pdu, echo, 5);
            return echo;
        }

        private void Store(int register, ushort value)
        {
            Registers[register] = value;
            Written?.Invoke(register, value);
        }

        private static int Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        private static bool Read(NetworkStream s, byte[] buf, int len)
        {
            return Read(s, buf, 0, len);
        }

        private static bool Read(NetworkStream s, byte[] buf, int offset, int len)
        {
            for (int got = 0; got < len;)
            {
                int r = s.Read(buf, offset + got, len - got);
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
