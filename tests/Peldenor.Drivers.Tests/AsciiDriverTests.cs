/*
 * Drives several ASCII-protocol drivers against a scripted peer. Each lambda maps a command string
 * sent by the driver to the reply text, and Drive.Create and Drive.Measure build the device on the
 * peer's port and run one measurement pass keyed by channel name. Captured locals such as pv, temp
 * and conf are changed between passes to prove values are read again rather than cached. The tests
 * cover decode errors, conversion to standard units, a configuration write that a fresh device
 * reads back, offline end devices, and binary frames pushed unasked and split across reads.
 */
using System.Linq;
using Peldenor.Sensor;
using Xunit;

namespace Peldenor.Drivers.Tests
{
    public class AsciiDriverTests
    {
        [Fact]
        public void iSeriesReadsValuesFirmwareAndRejectsMalformedReply()
        {
            // Captured by the reply lambda, so assigning it again further down changes the next
            // X01 reply.
            float pv = 123.5f;
            using (var peer = Peer.Ascii(cmd =>
            {
                switch (cmd)
                {
                    // Invariant culture keeps the decimal separator '.' whatever the test
                    // machine's culture is.
                    case "*01X01": return "01X01" + pv.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r";
                    case "*01U03": return "VER 2.4\r";
                    case "*01R01": return "2003E8\r";        // +100.0 (one decimal)
                    case "*01R02": return "bad reply\r";     // not hex: the encoder's decode error
                    case "*01SRTF": return "72.5\r";
                    // Any command not scripted gets a "?" reply.
                    default: return "?\r";
                }
            }))
            {
                var dev = Drive.Create(iSeries.iSeriesDeviceMetaProvider.Instance, "iseries", peer.Port);
                dev.ReadDeviceMeta();
                Assert.Equal("VER 2.4", dev.Meta.DescriptiveAttr["Firmware"]);
                var r = Drive.Measure(dev);
                Assert.Equal(123.5f, r["ProcessValue"][0].Value);
                Assert.Equal(100f, r["SetPoint1"][0].Value);
                // The undecodable SetPoint2 reply drops only that channel from the result; the
                // rest of the measurement still succeeds.
                Assert.False(r.ContainsKey("SetPoint2"));
                // A direct Read reports the decoder's GENERIC_ERROR as its int return code instead
                // of throwing.
                Assert.Equal((int)DecodeError.GENERIC_ERROR, dev.Read<int, float>(4, out float sp2));
                pv = -7.25f;
                Assert.Equal(-7.25f, Drive.Measure(dev)["ProcessValue"][0].Value);
                // A second device model on the same peer uses the SRTF command, and its Fahrenheit
                // reply is returned converted.
                var ith = Drive.Create(iSeries.iSeriesDeviceMetaProvider.Instance, "ith", peer.Port);
                Assert.Equal(22.5f, Drive.Measure(ith)["Temperature"][0].Value);   // 72.5 F in standard units
            }
        }
    
        [Fact]
        public void PressureReadsValueMetaAndRoundTripsConfig()
        {
            // conf is the peer's live settings store, and label holds the prefix each reply echoes
            // before the value.
            var conf = new System.Collections.Generic.Dictionary<string, string> { { "IFILTER", "3" }, { "MFILTER", "2" }, { "RATE", "10" }, { "AVG", "4" }, { "UADR", "0" }, { "TERM", "1" }, { "ANAEN", "0" } };
            var label = new System.Collections.Generic.Dictionary<string, string> { { "IFILTER", "I = " }, { "MFILTER", "M = " }, { "RATE", "RATE =" }, { "AVG", "AVG = " }, { "UADR", "UADR = " }, { "TERM", "TERM = " }, { "ANAEN", "ANAEN = " } };
            using (var peer = Peer.Ascii(cmd =>
            {
                // Commands are either "NAME" to query or "NAME value" to set, so a[0] is always
                // the setting key.
                var a = cmd.Split(' ');
                if (cmd == "ENQ") return "SN12345\r\nFW 1.07\r\nOK 0 1 PSI\r\n";
                if (cmd == "P") return "14.696 PSI\r\n";
                if (!conf.ContainsKey(a[0])) return "ERR\r\n";
                // Set commands update conf, so later queries and newly created devices see the
                // written value.
                if (a.Length > 1) conf[a[0]] = a[1];
                return label[a[0]] + conf[a[0]] + "\r\n";
            }))
            {
                var dev = Drive.Create(Pressure.PressureMetaProvider.Instance, "generic", peer.Port, endPoint: 0);
                // IIRFilter carries the IFILTER value 3 from conf, read from the peer when the
                // config is requested.
                Assert.Contains("\"IIRFilter\":3", dev.GetAdditionalDeviceConfig());
                dev.ReadDeviceMeta();
                Assert.Equal("FW 1.07", dev.GetDeviceState().Firmware);
                var reading = Drive.Measure(dev)["Reading"][0];
                Assert.Equal("Pa", reading.Meta.Units);          // psi reported by ENQ, converted to the standard unit
                // 14.696 psi × about 6894.76 Pa/psi ≈ 101325 Pa, inside the asserted range.
                Assert.InRange(reading.Value, 101000f, 101700f);
                Assert.True(dev.SetAdditionalDeviceConfig("{\"IIRFilter\":5,\"MVGFilter\":2,\"TransducerUpdateRate\":20,\"AVGPoints\":4,\"DeviceID\":0,\"EnableAnalog\":false,\"EnableTerminator\":true}"));
                Assert.Equal("5", conf["IFILTER"]);
                // A brand-new device reads the config again, proving the write reached the peer
                // and not only a cached copy.
                var again = Drive.Create(Pressure.PressureMetaProvider.Instance, "generic", peer.Port, endPoint: 0);
                Assert.Contains("\"IIRFilter\":5", again.GetAdditionalDeviceConfig());
                Assert.Contains("\"TransducerUpdateRate\":20", again.GetAdditionalDeviceConfig());
            }
        }

        [Fact]
        public void ZWRecReadsEndDevicesStatesAndOfflineDevice()
        {
            string temp = "23.5";
            using (var peer = Peer.Ascii(cmd =>
            {
                switch (cmd)
                {
                    // ED02 reports "Lost" where ED01 reports a temperature.
                    case "ERDGALL": return "ED01 12 0 " + temp + " C 45.0 %RH\r\nED02 7 0 Lost C\r\n\r\n";
                    case "EQNGALL": return "ED01 Kitchen 0 00 1.2.3\r\nED02 Garage 0 10 1.2.0\r\n\r\n";
                    case "EQPGALL": return "ED01 60 3000 -40 98 1234 0\r\nED02 60 2900 -80 50 1235 0\r\n\r\n";
                    default: return "ERR\r\n";
                }
            }))
            {
                var dev = Drive.Create(ZWRec.ZWRECMetaProvider.Instance, "zwrec", peer.Port);
                Assert.NotNull(Drive.Call(dev, "QueryConnectedDevicesMeta"));
                var r = Drive.Measure(dev);
                Assert.Equal(new[] { 23.5f, 45f }, r["ED01"].Select(m => m.Value).ToArray());
                // The "Lost" reading surfaces as NaN rather than removing the channel.
                Assert.True(float.IsNaN(r["ED02"][0].Value));
                // The first twin entry is skipped; each remaining one exposes Name and DState,
                // read here by reflection.
                var twin = ((System.Collections.Generic.List<object>)dev.GetDeviceTwinData()).Skip(1).ToDictionary(o => (string)Drive.Prop(o, "Name"), o => (DeviceStates)Drive.Prop(o, "DState"));
                Assert.Equal("Online", twin["ED01"].Status);
                Assert.Equal("Kitchen", twin["ED01"].DeviceName);
                Assert.Equal(3f, twin["ED01"].BatteryLevel);
                Assert.Equal("Offline", twin["ED02"].Status);
                // The next ERDGALL reply carries 24.0, so the second measure must query again.
                temp = "24.0";
                Assert.Equal(24f, Drive.Measure(dev)["ED01"][0].Value);
            }
        }

        [Fact]
        public void UWTCRec12DecodesPushedRadioFrames()
        {
            // A null reply means the peer never answers commands, so data arrives only through
            // Push.
            using (var peer = Peer.Ascii(_ => null))
            {
                var dev = Drive.Create(UWTCRec12MetaProvider.Instance, "uwtc_rec12", peer.Port);
                // Waits for the driver to connect before pushing, or the bytes would have no
                // receiver.
                Assert.True(peer.WaitClient());
                // 7E len(12) 81 src(0x1234) rssi opt type='6' M1=750 M2=770 (77.0 F ambient) batt=3000 mV, checksum
                var frame = new byte[] { 0x7E, 0, 12, 0x81, 0x12, 0x34, 0x28, 0, (byte)'6', 0x02, 0xEE, 0x03, 0x02, 0x0B, 0xB8, 0 };
                // The first 7 bytes go out, then the rest after 50 ms, so the driver must
                // reassemble one frame from two reads.
                peer.Push(frame.Take(7).ToArray());
                System.Threading.Thread.Sleep(50);
                peer.Push(frame.Skip(7).ToArray());                      // a frame split over two reads
                System.Collections.Generic.List<MeasuredValue> ms = null;
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> meta = null;
                // Polls up to 250 × 20 ms, about 5 s, until both the measurement and the meta for
                // source 0x1234 (4660 decimal) appear.
                for (int i = 0; i < 250 && (ms == null || !meta.ContainsKey("4660")); i++)
                {
                    System.Threading.Thread.Sleep(20);
                    Drive.Measure(dev).TryGetValue("4660", out ms);
                    meta = (System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>)Drive.Call(dev, "QueryConnectedDevicesMeta");
                }
                Assert.NotNull(ms);
                // 77.0 F converts to (77 − 32) × 5/9 = 25 C, compared to 3 decimal places.
                Assert.Equal(25f, ms[0].Value, 3);
                Assert.Equal(750f, ms[1].Value);
                Assert.Equal("3", meta["4660"]["BatteryLevel"]);
                Assert.Equal("UWTC_MWTC", meta["4660"]["Model"]);
                // The unit change is saved to devices/<device id>.json under the executable's
                // directory; the directory is created first so the write can succeed.
                var saved = System.IO.Path.Combine(Peldenor.Sensor.Utils.EnvUtil.GetCurrentExePath(), "devices", dev.Settings.GetDeviceID() + ".json");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saved));
                Assert.True(dev.SetMeasureUnit("4660", "M1", "Fahrenheit"));
                Assert.True(dev.SetMeasureUnit("4660", "M1", "Kelvin"));   // a unit change of a kept entry is saved too
                Assert.Contains("Kelvin", System.IO.File.ReadAllText(saved));
                // Removed so later runs start without a saved unit.
                System.IO.File.Delete(saved);
            }
        }
}
}
