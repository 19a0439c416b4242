// Stand-in for a Layer N gateway's web API as 014's LayerNGateway calls it: HTTP POST /omegawebapi on 127.0.0.1 with
// the call named by the FAPI header (login, getalldevice, getallreading, setproperty), answered from the table's
// "layern" section; readings and properties are named registers of the table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldenor.DeviceStandIn
{
    public class LayerNMeasurement
    {
        public string Unit { get; set; }
        public string Type { get; set; }
        public string Channel { get; set; }
        public string Register { get; set; }
    }

    public class LayerNDevice
    {
        public string Id { get; set; }
        public int Status { get; set; } = 1;
        public Dictionary<string, string> Attribute { get; set; } = new Dictionary<string, string>(); // values may hold {reg:NAME}
        public List<LayerNMeasurement> Measurement { get; set; } = new List<LayerNMeasurement>();
        public Dictionary<string, string> Property { get; set; } = new Dictionary<string, string>();  // key -> register name
    }

    public class LayerNTable
    {
        public string User { get; set; }
        public string Password { get; set; }   // null: any password logs in
        public List<LayerNDevice> Devices { get; set; } = new List<LayerNDevice>();
    }

    public class LayerNPeer
    {
        public RegisterTable Table { get; }
        public int Port { get; private set; }

        private readonly HttpListener _http = new HttpListener();
        private string _session, _key;

        public LayerNPeer(RegisterTable table)
        {
            Table = table;
        }

        /// <summary>Listens on http://127.0.0.1:port/ and http://localhost:port/ (a free port when port is 0).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _http.Prefixes.Add($"http://127.0.0.1:{port}/");
            _http.Prefixes.Add($"http://localhost:{port}/");
            _http.Start();
            new Thread(() =>
            {
                try
                {
                    while (_http.IsListening)
                    {
                        var ctx = _http.GetContext();
                        string reply;
                        try { reply = Answer(ctx.Request); }
                        catch (Exception ex) { Console.Error.WriteLine("layern: " + ex.Message); reply = "{\"result\":\"R1\"}"; }
                        var b = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => _http.Close();

        private string Answer(HttpListenerRequest req)
        {
            var api = req.Headers["FAPI"];
            var body = JObject.Parse(new StreamReader(req.InputStream).ReadToEnd());
            var t = Table.LayerN ?? new LayerNTable();
            if (req.Url.AbsolutePath != "/omegawebapi") return Result("R1");
            if (api == "login")
            {
                if ((string)body["User"] != t.User || (t.Password != null && ((string)body["Password"] ?? "") != t.Password)) return Result("R1");
                _session = Guid.NewGuid().ToString("N");
                _key = Guid.NewGuid().ToString("N");
                return Result("R0", new { challenge = Guid.NewGuid().ToString("N"), privatekey = _key, session = _session });
            }
            if (_session == null || req.Headers["SessionIdentity"] != _session || !Signed(api, req.Headers["FAUTH"])) return Result("R1");
            switch (api)
            {
                case "getalldevice":
                    return Result("R0", t.Devices.Select(d => new
                    {
                        id = d.Id,
                        status = d.Status,
                        attribute = d.Attribute.Select(a => new { key = a.Key, value = Table.Fill(a.Value) }),
                        measurement = d.Measurement.Select(m => new { unit = m.Unit, type = m.Type, channel = m.Channel }),
                        property = d.Property.Select(p => new { key = p.Key, value = Convert.ToString(Table.Get(p.Value)) }),
                    }));
                case "getallreading":
                    long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                    return Result("R0", t.Devices.Select(d => new
                    {
                        id = d.Id,
                        data = JsonConvert.SerializeObject(new
                        {
                            BaseTime = now,
                            Values = d.Measurement.Select(m => new { Name = m.Channel, Values = new[] { new { T = 0, V = Table.Get(m.Register) } } }),
                        }),
                    }));
                case "setproperty":
                    var dev = t.Devices.FirstOrDefault(d => d.Id == (string)body["bundle_data"]?["id"]);
                    var changes = body["bundle_data"]?["changes"]?.ToList() ?? new List<JToken>();
                    if (dev == null || changes.Any(c => !dev.Property.ContainsKey((string)c["N"]))) return Result("R1");
                    foreach (var c in changes) Table.Set(dev.Property[(string)c["N"]], (string)c["V"]);
                    return Result("R0");
                default:
                    return Result("R1");
            }
        }

        // FAUTH: HMAC-MD5 (key: base64 of the private key) of the API name and the base64 of the seconds, in hex, then the seconds.
        private bool Signed(string api, string auth)
        {
            var parts = (auth ?? "").Split(' ');
            if (parts.Length != 2) return false;
            using (var h = new HMACMD5(Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(_key)))))
            {
                var data = api + Convert.ToBase64String(Encoding.UTF8.GetBytes(parts[1]));
                return BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "") == parts[0];
            }
        }

        private static string Result(string result, object data = null) =>
            JsonConvert.SerializeObject(data == null ? (object)new { result } : new { result, data });
    }
}
