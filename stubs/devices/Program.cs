// Stand-in for the field devices the drivers talk to: serves one register table as Modbus TCP/RTU and ASCII peers.
// Usage: mono DeviceStandIn.exe <table.json> [--tcp PORT] [--rtu /tmp/ttyX] [--ascii-tcp PORT] [--ascii-pty /tmp/ttyY]
//        [--layern-http PORT] [--uwtc-tcp PORT] [--uwtc-pty /tmp/ttyZ]
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Peldenor.DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length % 2 == 0)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe <table.json> [--tcp PORT] [--rtu /tmp/ttyX] [--ascii-tcp PORT] [--ascii-pty /tmp/ttyY] [--layern-http PORT] [--uwtc-tcp PORT] [--uwtc-pty /tmp/ttyZ]");
                return 2;
            }
            var path = args[0];
            var table = RegisterTable.Load(path);
            var modbus = new ModbusPeer(table);
            var ascii = new AsciiPeer(table);
            var uwtc = new UwtcPeer(table);
            var layern = new LayerNPeer(table);
            var started = new List<Peer>();
            for (int i = 1; i < args.Length; i += 2)
            {
                if (args[i] == "--layern-http") { layern.Start(int.Parse(args[i + 1])); Console.WriteLine($"{args[i]} listening on http://127.0.0.1:{layern.Port}/omegawebapi"); continue; }
                var peer = args[i].StartsWith("--ascii") ? ascii : args[i].StartsWith("--uwtc") ? uwtc : (Peer)modbus;
                if (args[i].EndsWith("tcp")) { peer.Start(int.Parse(args[i + 1])); Console.WriteLine($"{args[i]} listening on 127.0.0.1:{peer.Port}"); }
                else { peer.StartPty(args[i + 1]); Console.WriteLine($"{args[i]} serving; driver port {peer.PtyPath}"); }
                started.Add(peer);
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            var stamp = File.GetLastWriteTimeUtc(path);
            while (!stop.WaitOne(1000))
            {
                var now = File.GetLastWriteTimeUtc(path);
                if (now == stamp) continue;
                stamp = now;
                try { table.Reload(path); Console.WriteLine("reloaded " + path); }
                catch (Exception ex) { Console.Error.WriteLine("reload failed: " + ex.Message); }
            }
            started.ForEach(p => p.Stop());
            if (layern.Port != 0) layern.Stop();
            return 0;
        }
    }
}
