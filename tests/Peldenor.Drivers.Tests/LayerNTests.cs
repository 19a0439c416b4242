/*
 * Tests the LayerN gateway driver against an in-test HTTP JSON server that dispatches on the FAPI
 * request header. The driver logs in first, and the session it receives (s1) goes with its later
 * calls. The test reads end-device meta, readings and twin state, writes a property, and measures
 * again after changing the temperature the server closes over.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Peldenor.Sensor;
using Xunit;

namespace Peldenor.Drivers.Tests
{
    public class LayerNTests
    {
        [Fact]
        public void LayerNLogsInReadsEndDevicesAndSetsProperty()
        {
            // Binding to port 0 gets a free port from the OS; it is released at once so
            // HttpListener can take the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            // Records every request as FAPI name, SessionIdentity header and body, for the
            // setproperty check below.
            var calls = new ConcurrentQueue<string>();
            string temp = "21.5";
            new Thread(() =>
            {
                try
                {
                    while (http.IsListening)
                    {
                        // http.Stop makes GetContext throw, and the empty catch then ends this
                        // background loop.
                        var ctx = http.GetContext();
                        var api = ctx.Request.Headers["FAPI"];
                        var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        calls.Enqueue(api + " " + ctx.Request.Headers["SessionIdentity"] + " " + body);
                        string reply;
                        switch (api)
                        {
                            case "login": reply = "{\"result\":\"R0\",\"data\":{\"challenge\":\"c1\",\"privatekey\":\"k1\",\"session\":\"s1\"}}"; break;
                            case "getalldevice":
                                reply = "{\"result\":\"R0\",\"data\":[{\"id\":\"N1\",\"status\":1,\"attribute\":[{\"key\":\"Name\",\"value\":\"Freezer\"},{\"key\":\"Battery\",\"value\":\"90\"}]," +
                                        "\"measurement\":[{\"unit\":\"C\",\"type\":\"Temperature\",\"channel\":\"Temperature\"}],\"property\":[{\"key\":\"EventInterval\",\"value\":\"300\"}]}]}";
                                break;
                            case "getallreading":
                                // The reading payload is itself a JSON document sent as a string:
                                // JsonConvert.ToString quotes and escapes it, so it decodes in two
                                // steps.
                                var inner = "{\"BaseTime\":1700000000000,\"Values\":[{\"Name\":\"Temperature\",\"Values\":[{\"T\":0,\"V\":" + temp + "}]}]}";
                                reply = "{\"result\":\"R0\",\"data\":[{\"id\":\"N1\",\"data\":" + Newtonsoft.Json.JsonConvert.ToString(inner) + "}]}";
                                break;
                            case "setproperty": reply = "{\"result\":\"R0\"}"; break;
                            default: reply = "{\"result\":\"R9\"}"; break;
                        }
                        var b = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            try
            {
                var dev = Drive.Create(LayerN.LayerNMetaProvider.Instance, "LayerN", port);
                Assert.False(dev.GetDeviceState().Locked);
                Assert.NotNull(Drive.Call(dev, "QueryConnectedDevicesMeta"));
                var r = Drive.Measure(dev);
                Assert.Equal(21.5f, r["N1"][0].Value);
                var twin = (List<object>)dev.GetDeviceTwinData();
                var end = twin.Skip(1).Single();
                Assert.Equal("N1", Drive.Prop(end, "id"));
                var state = (DeviceStates)Drive.Prop(end, "state");
                Assert.Equal("Online", state.Status);
                Assert.Equal("Freezer", state.DeviceName);
                Assert.True(dev.SetAdditionalDeviceConfig("{\"id\":\"N1\",\"property\":[{\"Name\":\"Interval(s)\",\"InitValue\":\"600\"}]}"));
                // The Interval(s) property maps to the EventInterval key from getalldevice's
                // property list, and the request carries the session s1 from the login reply.
                Assert.Contains(calls, c => c.StartsWith("setproperty s1 ") && c.Contains("\"N\":\"EventInterval\",\"V\":\"600\""));
                // Changed after the first read; the second Measure must see −4.25, so readings are
                // fetched on every call.
                temp = "-4.25";
                Assert.Equal(-4.25f, Drive.Measure(dev)["N1"][0].Value);
            }
            finally
            {
                http.Stop();
            }
        }
    }
}
