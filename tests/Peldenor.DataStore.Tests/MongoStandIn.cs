/*
 * Starts the Node MongoDB server script in stubs/mongodb as a child process on a free loopback
 * port and points the DataStore singleton at it. Construction throws InvalidOperationException
 * when the script, its node_modules, the startup line or the connection is missing. Dispose ends
 * the process. Connect sets process-wide GlobalParameters, so all DataStore users in the run share
 * this database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Peldenor.Infrastructure.Core;

namespace Peldenor.DataStore.Tests
{
    /// <summary>
    /// Starts the MongoDB stand-in (node stubs/mongodb/server.js) on a free port and connects DataStore to it.
    /// </summary>
    public sealed class MongoStandIn : IDisposable
    {
        private readonly Process _node;

        public MongoStandIn()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output directory; dir becomes null after the root, which
            // means the script was not found.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "mongodb", "server.js")))
            {
                dir = dir.Parent;
            }
            if (dir == null)
            {
                throw new InvalidOperationException("stubs/mongodb/server.js not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
            var stub = Path.Combine(dir.FullName, "stubs", "mongodb");
            if (!Directory.Exists(Path.Combine(stub, "node_modules")))
            {
                throw new InvalidOperationException("The MongoDB stand-in has no node_modules: run `npm ci --prefix stubs/mongodb` first.");
            }

            // FreePort binds port 0, reads the assigned port and releases it for node to bind.
            Port = FreePort();
            _node = Process.Start(new ProcessStartInfo("node", "server.js --port " + Port)
            {
                WorkingDirectory = stub,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Blocks until the server prints its first line; end of output, or a line without
            // "listening", fails with stderr appended.
            var line = _node.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("The MongoDB stand-in did not start: " + line + _node.StandardError.ReadToEnd());
            }
            Connect(Port);
            if (!Peldenor.Infrastructure.Core.DataStore.Instance.IsConnected)
            {
                throw new InvalidOperationException("DataStore did not connect to the stand-in on port " + Port);
            }
        }

        public int Port { get; private set; }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Connect(int port)
        {
            GlobalParameters.Instance.DBConnectionString = "mongodb://127.0.0.1:" + port;
            // Every test run uses this one database name.
            GlobalParameters.Instance.DBName = "PeldenorTests";
            Peldenor.Infrastructure.Core.DataStore.Instance.Init();
        }

        public void Dispose()
        {
            // Kills only a process that is still running; the handle is released either way.
            if (!_node.HasExited)
            {
                _node.Kill();
            }
            _node.Dispose();
        }
    }
}
