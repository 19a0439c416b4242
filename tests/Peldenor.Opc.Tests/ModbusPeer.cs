using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Opc.Tests
{
    /// <summary>
    /// A Modbus TCP device on 127.0.0.1: answers FC03 (read holding registers) with Value as a float in every register pair.
    /// </summary>
    internal sealed class ModbusPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public ModbusPeer(float value)
        {
            Value = value;
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public volatile float Value;

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// A generic Modbus TCP device (generic.json) on this peer, polled every second, added to the device service.
        /// </summary>
        public string AddDevice(DeviceService ds)
        {
            var settings = new DeviceSettings
            {
                DeviceName = "meter",
                Family = "generic",
                Model = "modbus",
                Protocol = Peldenor.Sensor.ProtocolType.Modbus_TCP,
                CommParams = new TCPCommParams { DeviceAddress = "127.0.0.1", Port = Port, EndPointAddress = 1 }
            };
            settings.RuntimeParams.PullInterval = 1;
            ds.AddDevice(settings.GetDeviceID(), settings);
            return settings.GetDeviceID();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var request = new byte[12];
                try
                {
                    while (Read(stream, request))
                    {
                        int count = request[10] << 8 | request[11];
                        var reply = new byte[9 + 2 * count];
                        Array.Copy(request, reply, 4);
                        reply[5] = (byte)(3 + 2 * count);
                        reply[6] = request[6];
                        reply[7] = 3;
                        reply[8] = (byte)(2 * count);
                        uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(Value), 0);
                        for (int i = 0; i < 2 * count; i++)
                        {
                            reply[9 + i] = (byte)(bits >> (24 - 8 * (i % 4)));
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static bool Read(NetworkStream stream, byte[] buffer)
        {
            for (int n = 0, r; n < buffer.Length; n += r)
            {
                if ((r = stream.Read(buffer, n, buffer.Length - n)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
