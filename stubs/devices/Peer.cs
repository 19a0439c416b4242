// Stand-in for a field device's link: a TCP server on 127.0.0.1 and/or one end of a socat pty pair
// whose other end is the serial port the driver opens.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Peldenor.DeviceStandIn
{
    public abstract class Peer
    {
        public RegisterTable Table { get; }
        /// <summary>TCP port bound by Start (the free port chosen when Start was given 0).</summary>
        public int Port { get; private set; }
        /// <summary>Serial port name for the driver (the pty made by StartPty); the stand-in listens on PtyPath + ".peer".</summary>
        public string PtyPath { get; private set; }

        private TcpListener _listener;
        private Process _socat;
        private readonly List<Stream> _streams = new List<Stream>();

        protected Peer(RegisterTable table)
        {
            Table = table;
        }

        protected abstract void Serve(Stream stream, bool tcp);

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Run(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    client.NoDelay = true;
                    var s = client.GetStream();
                    lock (_streams) _streams.Add(s);
                    Run(() => { using (client) Serve(s, true); });
                }
            });
        }

        /// <summary>Makes the pty pair path (driver end) and path.peer (stand-in end) with socat and serves the peer end.</summary>
        public void StartPty(string path)
        {
            PtyPath = path;
            var peer = path + ".peer";
            File.Delete(path);
            File.Delete(peer);
            // sh ends socat when its stdin closes: on Stop, or when this process dies.
            _socat = Process.Start(new ProcessStartInfo("sh", $"-c \"socat pty,raw,echo=0,link={path} pty,raw,echo=0,link={peer} & read x; kill $!\"")
            { UseShellExecute = false, RedirectStandardInput = true });
            for (int i = 0; i < 100 && !(File.Exists(path) && File.Exists(peer)); i++) Thread.Sleep(50);
            var s = new FileStream(peer, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            lock (_streams) _streams.Add(s);
            Run(() => Serve(s, false));
        }

        public void Stop()
        {
            _listener?.Stop();
            if (_socat != null)
            {
                _socat.StandardInput.Close();
                _socat.WaitForExit(2000);
            }
            lock (_streams) _streams.ForEach(s => s.Dispose());
        }

        private static void Run(Action a)
        {
            new Thread(() => { try { a(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        protected static bool ReadExactly(Stream s, byte[] b, int offset, int count)
        {
            while (count > 0)
            {
                int n = s.Read(b, offset, count);
                if (n <= 0) return false;
                offset += n;
                count -= n;
            }
            return true;
        }
    }
}
