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
            float pv = 123.5f;
            using (var peer = Peer.Ascii(cmd =>
            {
                switch (cmd)
                {
                    case "*01X01": return "01X01" + pv.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r";
                    case "*01U03": return "VER 2.4\r";
                    case "*01R01": return "2003E8\r";        // +100.0 (one decimal)
                    case "*01R02": return "bad reply\r";     // not hex: the encoder's decode error
                    case "*01SRTF": return "72.5\r";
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
                Assert.False(r.ContainsKey("SetPoint2"));
                Assert.Equal((int)DecodeError.GENERIC_ERROR, dev.Read<int, float>(4, out float sp2));
                pv = -7.25f;
                Assert.Equal(-7.25f, Drive.Measure(dev)["ProcessValue"][0].Value);
                var ith = Drive.Create(iSeries.iSeriesDeviceMetaProvider.Instance, "ith", peer.Port);
                Assert.Equal(22.5f, Drive.Measure(ith)["Temperature"][0].Value);   // 72.5 F in standard units
            }
        }
    }
}
