using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.SmartSensor.Tests
{
    /// <summary>
    /// A Smart Sensor on Modbus TCP for the tests: FC 03 reads, 06/16 writes of a register table. Writing the
    /// TRIGGER_REQUESTS register (0xF013) sets SYSTEM_STATUS (0xF012) bits EXTRACT_VALID 0x0200, DEVICE_READY 0x2000 and
    /// POWER_RESET 0x0010, as the device does when it has handled the request.
    /// </summary>
    internal sealed class SmartSensorPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentDictionary<int, ushort> Registers = new ConcurrentDictionary<int, ushort>();

        public SmartSensorPeer()
        {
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

        public uint GetUInt32(int register)
        {
            return (uint)(Get(register) << 16 | Get(register + 1));
        }

        public ushort Get(int register)
        {
            ushort v;
            Registers.TryGetValue(register, out v);
            return v;
        }

        private void Written(int register)
        {
            if (register == 0xF013)
                Registers[0xF012] = (ushort)(Get(0xF012) | 0x2210);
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
                        if (pdu[0] == 3 || pdu[0] == 4)
                        {
                            reply = new byte[2 + 2 * n];
                            reply[0] = pdu[0];
                            reply[1] = (byte)(2 * n);
                            for (int i = 0; i < n; i++)
                            {
                                ushort v = Get(addr + i);
                                reply[2 + 2 * i] = (byte)(v >> 8);
                                reply[3 + 2 * i] = (byte)v;
                            }
                        }
                        else
                        {
                            if (pdu[0] == 6) Registers[addr] = (ushort)n;
                            else for (int i = 0; i < n; i++) Registers[addr + i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                            Written(addr);
                            reply = new byte[5];
                            Array.Copy(pdu, reply, 5);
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
