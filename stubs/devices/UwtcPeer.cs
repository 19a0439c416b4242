// Stand-in for a UWTC-REC12 wireless receiver as 030's UWTCRec12 driver reads it: the driver connects and the receiver
// pushes one XBee API frame (0x7E, length, API id 0x81 receive packet) per end device every interval, from the table's
// "uwtc" section: source address, RSSI, model character, then the words of the listed registers (reading, ambient
// temperature in 0.1 degF, battery mV), and the XBee checksum.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Peldenor.DeviceStandIn
{
    public class UwtcDevice
    {
        public object Id { get; set; }
        public string Model { get; set; } = "6";
        public int Rssi { get; set; } = 40;
        public List<string> Registers { get; set; } = new List<string>();
    }

    public class UwtcTable
    {
        public int Interval { get; set; } = 1000;   // ms between rounds
        public List<UwtcDevice> Devices { get; set; } = new List<UwtcDevice>();
    }

    public class UwtcPeer : Peer
    {
        public UwtcPeer(RegisterTable table) : base(table) { }

        private byte[] Frame(UwtcDevice d)
        {
            int id = RegisterTable.Num(d.Id);
            var data = new List<byte> { 0x81, (byte)(id >> 8), (byte)id, (byte)d.Rssi, 0, (byte)d.Model[0] };
            foreach (var w in d.Registers.SelectMany(Table.Words)) { data.Add((byte)(w >> 8)); data.Add((byte)w); }
            var frame = new List<byte> { 0x7E, (byte)(data.Count >> 8), (byte)data.Count };
            frame.AddRange(data);
            frame.Add((byte)(0xFF - data.Sum(b => b)));
            return frame.ToArray();
        }

        protected override void Serve(Stream s, bool tcp)
        {
            while (true)
            {
                var t = Table.Uwtc ?? new UwtcTable();
                foreach (var d in t.Devices)
                {
                    var f = Frame(d);
                    s.Write(f, 0, f.Length);
                }
                s.Flush();
                Thread.Sleep(t.Interval);
            }
        }
    }
}
