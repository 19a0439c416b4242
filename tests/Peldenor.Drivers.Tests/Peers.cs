using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Drivers.Tests
{
    /// <summary>
    /// In-test device peer on 127.0.0.1: a Modbus server (TCP/MBAP, or RTU frames over TCP) with a flat
    /// register table, or an ASCII line server answering through a reply function.
    /// </summary>
    public class Peer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Func<Stream, bool> _serve;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        public int Port { get; }
        public ushort[] Regs = new ushort[65536];
        public HashSet<int> ExceptionRegs = new HashSet<int>();
        public ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public ConcurrentQueue<int> Written = new ConcurrentQueue<int>();

        private Peer(Func<Peer, Func<Stream, bool>> serve)
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _serve = serve(this);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static Peer ModbusTcp() => new Peer(p => p.ServeModbus(rtu: false));
        public static Peer ModbusRtu() => new Peer(p => p.ServeModbus(rtu: true));
        public static Peer Ascii(Func<string, string> reply) => new Peer(p => s => p.ServeLine(s, reply));

        /// <summary>Writes unsolicited bytes to every connected client (push devices).</summary>
        public void Push(byte[] data)
        {
            lock (_clients) foreach (var c in _clients) c.GetStream().Write(data, 0, data.Length);
        }

        public bool WaitClient(int ms = 3000)
        {
            for (int i = 0; i < ms / 20; i++) { lock (_clients) if (_clients.Count > 0) return true; Thread.Sleep(20); }
            return false;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var c = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(c);
                    new Thread(() => { try { var s = c.GetStream(); while (_serve(s)) { } } catch { } }) { IsBackground = true }.Start();
                }
            }
            catch { }
        }

        private static byte[] ReadN(Stream s, int n)
        {
            var b = new byte[n];
            for (int o = 0; o < n;)
            {
                int r = s.Read(b, o, n - o);
                if (r <= 0) throw new IOException("closed");
                o += r;
            }
            return b;
        }

        public void SetFloat(int reg, float v)
        {
            var u = BitConverter.ToUInt32(BitConverter.GetBytes(v), 0);
            Regs[reg] = (ushort)(u >> 16);
            Regs[reg + 1] = (ushort)u;
        }

        public float GetFloat(int reg) => BitConverter.ToSingle(BitConverter.GetBytes(((uint)Regs[reg] << 16) | Regs[reg + 1]), 0);

        public void SetUInt32(int reg, uint v)
        {
            Regs[reg] = (ushort)(v >> 16);
            Regs[reg + 1] = (ushort)v;
        }

        public void SetString(int reg, string s, int bytes)
        {
            var b = new byte[bytes];
            Encoding.ASCII.GetBytes(s).CopyTo(b, 0);
            for (int i = 0; i < bytes / 2; i++) Regs[reg + i] = (ushort)((b[2 * i] << 8) | b[2 * i + 1]);
        }

        // One Modbus request -> one reply. PDU handling shared by TCP (MBAP) and RTU (CRC) framing.
        private Func<Stream, bool> ServeModbus(bool rtu) => s =>
        {
            byte[] head, pdu;
            if (rtu)
            {
                head = ReadN(s, 2);
                var fc = head[1];
                int more = fc == 0x10 ? 5 : 4;
                var rest = ReadN(s, more);
                if (fc == 0x10) rest = rest.Concat(ReadN(s, rest[4])).ToArray();
                ReadN(s, 2); // CRC
                pdu = new[] { fc }.Concat(rest).ToArray();
            }
            else
            {
                head = ReadN(s, 7);
                pdu = ReadN(s, ((head[4] << 8) | head[5]) - 1);
            }
            var reply = Handle(pdu);
            byte[] frame;
            if (rtu)
            {
                frame = new[] { head[0] }.Concat(reply).ToArray();
                var crc = ModbusCrc.CalcModbusCRC(frame);
                frame = frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
            }
            else
            {
                frame = new byte[] { head[0], head[1], 0, 0, (byte)((reply.Length + 1) >> 8), (byte)(reply.Length + 1), head[6] }.Concat(reply).ToArray();
            }
            s.Write(frame, 0, frame.Length);
            return true;
        };

        private byte[] Handle(byte[] pdu)
        {
            int fc = pdu[0], reg = (pdu[1] << 8) | pdu[2], n = (pdu[3] << 8) | pdu[4];
            if (ExceptionRegs.Contains(reg)) return new byte[] { (byte)(fc | 0x80), 2 };
            switch (fc)
            {
                case 3:
                case 4:
                    var r = new List<byte> { (byte)fc, (byte)(2 * n) };
                    for (int i = 0; i < n; i++) { r.Add((byte)(Regs[reg + i] >> 8)); r.Add((byte)Regs[reg + i]); }
                    return r.ToArray();
                case 6:
                    Regs[reg] = (ushort)n;
                    Written.Enqueue(reg);
                    return pdu.Take(5).ToArray();
                case 0x10:
                    for (int i = 0; i < n; i++) Regs[reg + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                    Written.Enqueue(reg);
                    return pdu.Take(5).ToArray();
                default:
                    return new byte[] { (byte)(fc | 0x80), 1 };
            }
        }

        private bool ServeLine(Stream s, Func<string, string> reply)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int c = s.ReadByte();
                if (c < 0) return false;
                if (c == '\r' || c == '\n')
                {
                    if (sb.Length == 0) continue;
                    break;
                }
                sb.Append((char)c);
            }
            var line = sb.ToString();
            Received.Enqueue(line);
            var answer = reply(line);
            if (answer != null)
            {
                var b = Encoding.ASCII.GetBytes(answer);
                s.Write(b, 0, b.Length);
            }
            return true;
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) foreach (var c in _clients) c.Close();
        }
    }

    public static class Drive
    {
        /// <summary>Settings as the web API's AddDevice and DeviceService build them (pull list from the descriptor).</summary>
        public static DeviceSettings Settings(DeviceDescripter desc, int port, int endPoint = 1)
        {
            var s = new DeviceSettings
            {
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = port, EndPointAddress = endPoint, CommandTimeout = 2000 },
                Family = desc.Family,
                Model = desc.Model,
                DeviceName = desc.Model,
                Credential = new DeviceCredential { User = "admin", Password = "" },
            };
            s.DevicePullDefs.RegisterRequestList = ObjectUtilClone(desc.RegisterDescripters);
            return s;
        }

        private static List<RegisterDescripter> ObjectUtilClone(List<RegisterDescripter> l) => l.Select(RegisterDescripter.Clone).ToList();

        public static DeviceDescripter Find(DeviceMetaProvider p, string model) => p.DeviceDescripters.First(d => d.Model == model);

        /// <summary>Device instance as the factory makes it: Type from the descriptor, (settings, proxy, meta) ctor.</summary>
        public static Device Create(DeviceMetaProvider p, string model, int port, int endPoint = 1)
        {
            var d = Find(p, model);
            var t = p.GetType().Assembly.GetType(d.Type, true);
            Assert(d.AssemblyName == t.Assembly.GetName().Name, "AssemblyName " + d.AssemblyName);
            var dev = (Device)Activator.CreateInstance(t, Settings(d, port, endPoint), null, d);
            return dev;
        }

        public static Dictionary<string, List<MeasuredValue>> Measure(Device dev)
        {
            var m = typeof(Device).GetMethod("GetMeasurements", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Dictionary<string, List<MeasuredValue>>)m.Invoke(dev, null);
        }

        public static object Call(Device dev, string method)
        {
            return dev.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(dev, null);
        }

        public static object Prop(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        public static void Assert(bool ok, string what)
        {
            if (!ok) throw new Exception(what);
        }
    }
}
