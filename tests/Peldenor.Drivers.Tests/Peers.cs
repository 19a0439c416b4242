/*
 * Test-side helpers for the driver tests. Peer is a loopback TCP server that reads CR- or
 * LF-terminated commands, writes back whatever its reply function returns, and can push raw bytes
 * to connected clients. Drive builds a driver the way the device factory does and reaches its
 * measurements and other members by reflection.
 */
using System;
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
    /// In-test device peer on 127.0.0.1: an ASCII line server answering through a reply function (Modbus: DevicePeer).
    /// </summary>
    public class Peer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Func<string, string> _reply;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        public int Port { get; }

        private Peer(Func<string, string> reply)
        {
            // Port 0 lets the OS choose a free port; the real one is read back from LocalEndpoint.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _reply = reply;
            // Background threads let the test process exit even if a connection is still blocked
            // in a read.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static Peer Ascii(Func<string, string> reply) => new Peer(reply);

        /// <summary>Writes unsolicited bytes to every connected client (push devices).</summary>
        public void Push(byte[] data)
        {
            // Only clients already accepted receive the data; see WaitClient.
            lock (_clients) foreach (var c in _clients) c.GetStream().Write(data, 0, data.Length);
        }

        public bool WaitClient(int ms = 3000)
        {
            // Checks every 20 ms, ms / 20 times: the default 3000 gives 150 checks.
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
                    // One thread per connection serves lines until the stream ends; errors from a
                    // closed socket end it silently.
                    new Thread(() => { try { var s = c.GetStream(); while (ServeLine(s)) { } } catch { } }) { IsBackground = true }.Start();
                }
            }
            catch { }
        }

        private bool ServeLine(Stream s)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int c = s.ReadByte();
                if (c < 0) return false;
                // Either CR or LF ends a command and empty lines are skipped, so "CMD\r\n" is
                // served once, not twice.
                if (c == '\r' || c == '\n')
                {
                    if (sb.Length == 0) continue;
                    break;
                }
                // Each byte is taken as one character, which suits the ASCII commands.
                sb.Append((char)c);
            }
            var answer = _reply(sb.ToString());
            // A null reply writes nothing, for devices that never answer.
            if (answer != null)
            {
                var b = Encoding.ASCII.GetBytes(answer);
                s.Write(b, 0, b.Length);
            }
            return true;
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw, ending the accept thread; closing
            // the clients ends their line loops.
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
            // Each device gets a new list with each descriptor passed through
            // RegisterDescripter.Clone, not the provider's own list.
            s.DevicePullDefs.RegisterRequestList = ObjectUtilClone(desc.RegisterDescripters);
            return s;
        }

        private static List<RegisterDescripter> ObjectUtilClone(List<RegisterDescripter> l) => l.Select(RegisterDescripter.Clone).ToList();

        /// <summary>
        /// First throws when no descriptor has that model.
        /// </summary>
        public static DeviceDescripter Find(DeviceMetaProvider p, string model) => p.DeviceDescripters.First(d => d.Model == model);

        /// <summary>Device instance as the factory makes it: Type from the descriptor, (settings, proxy, meta) ctor.</summary>
        public static Device Create(DeviceMetaProvider p, string model, int port, int endPoint = 1)
        {
            var d = Find(p, model);
            // The true argument makes a missing type throw instead of returning null.
            var t = p.GetType().Assembly.GetType(d.Type, true);
            Assert(d.AssemblyName == t.Assembly.GetName().Name, "AssemblyName " + d.AssemblyName);
            // The constructor is chosen by the arguments: settings, a null communication proxy,
            // and the descriptor.
            var dev = (Device)Activator.CreateInstance(t, Settings(d, port, endPoint), null, d);
            return dev;
        }

        public static Dictionary<string, List<MeasuredValue>> Measure(Device dev)
        {
            // GetMeasurements is non-public on Device, so it is invoked by reflection; its
            // exceptions arrive wrapped in TargetInvocationException.
            var m = typeof(Device).GetMethod("GetMeasurements", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Dictionary<string, List<MeasuredValue>>)m.Invoke(dev, null);
        }

        public static object Call(Device dev, string method)
        {
            // Passes no arguments, so only parameterless methods can be called.
            return dev.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(dev, null);
        }

        public static object Prop(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        public static void Assert(bool ok, string what)
        {
            if (!ok) throw new Exception(what);
        }
    }
}
