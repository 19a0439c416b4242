// Stand-in for a Modbus slave device (iServer2, OM-DAQ-XL, Platinum, Smart Sensor, CN6xx, ZW-REC, generic Modbus):
// Modbus TCP (MBAP) and Modbus RTU (CRC-16/MODBUS) with function codes 03, 04, 06 and 16 on a RegisterTable.
using System;
using System.Collections.Generic;
using System.IO;

namespace Peldenor.DeviceStandIn
{
    /// <summary>
    /// Answers Modbus function codes 3, 4, 6 and 16 against the register table. Other codes get
    /// exception 1, and short or out-of-range requests get exception 3. Over TCP, each MBAP
    /// header's length field sizes the PDU, and the reply copies the header's ids and unit. Over
    /// RTU, frames are found by length and CRC, and other bytes are skipped. Only requests for the
    /// table's unit are answered, or requests for any unit when that unit is 0.
    /// </summary>
    public class ModbusPeer : Peer
    {
        public ModbusPeer(RegisterTable table) : base(table) { }

        /// <summary>Answers one request PDU (function code + data, no unit id) with a response PDU.</summary>
        public byte[] Handle(byte[] pdu)
        {
            int fc = pdu[0];
            if (fc != 3 && fc != 4 && fc != 6 && fc != 16) return Error(fc, 1);
            if (pdu.Length < 5) return Error(fc, 3);
            int address = pdu[1] << 8 | pdu[2], n = pdu[3] << 8 | pdu[4], code;
            if (fc == 6)
            {
                code = Table.Write(address, new[] { (ushort)n });
                return code != 0 ? Error(fc, code) : new[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
            }
            if (n < 1 || n > 125 || (fc == 16 && pdu.Length < 6 + 2 * n)) return Error(fc, 3);
            var words = new ushort[n];
            if (fc == 16)
            {
                for (int i = 0; i < n; i++) words[i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                code = Table.Write(address, words);
                return code != 0 ? Error(fc, code) : new[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
            }
            code = Table.Read(address, words);
            if (code != 0) return Error(fc, code);
            var r = new byte[2 + 2 * n];
            r[0] = (byte)fc;
            r[1] = (byte)(2 * n);
            for (int i = 0; i < n; i++) { r[2 + 2 * i] = (byte)(words[i] >> 8); r[3 + 2 * i] = (byte)words[i]; }
            return r;
        }

        private static byte[] Error(int fc, int code) => new[] { (byte)(fc | 0x80), (byte)code };

        public static ushort Crc(IList<byte> b, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        protected override void Serve(Stream s, bool tcp)
        {
            if (tcp) ServeTcp(s); else ServeRtu(s);
        }

        private void ServeTcp(Stream s)
        {
            var h = new byte[7];
            while (ReadExactly(s, h, 0, 7))
            {
                var pdu = new byte[Math.Max((h[4] << 8 | h[5]) - 1, 0)];
                if (!ReadExactly(s, pdu, 0, pdu.Length)) return;
                var r = pdu.Length == 0 ? Error(0, 3) : Handle(pdu);
                var frame = new byte[7 + r.Length];
                Array.Copy(h, frame, 4);
                frame[4] = (byte)((r.Length + 1) >> 8);
                frame[5] = (byte)(r.Length + 1);
                frame[6] = h[6];
                Array.Copy(r, 0, frame, 7, r.Length);
                s.Write(frame, 0, frame.Length);
            }
        }

        // Frames are found by their length (from the function code) and CRC; bytes that make no frame are skipped.
        private void ServeRtu(Stream s)
        {
            var buf = new List<byte>();
            var chunk = new byte[256];
            int n;
            while ((n = s.Read(chunk, 0, chunk.Length)) > 0)
            {
                for (int i = 0; i < n; i++) buf.Add(chunk[i]);
                while (buf.Count >= 2)
                {
                    int fc = buf[1], len = fc == 3 || fc == 4 || fc == 6 ? 8 : fc == 16 ? (buf.Count >= 7 ? 9 + buf[6] : int.MaxValue) : 0;
                    if (len == 0) { buf.RemoveAt(0); continue; }
                    if (buf.Count < len) break;
                    ushort crc = Crc(buf, len - 2);
                    if (buf[len - 2] != (byte)crc || buf[len - 1] != (byte)(crc >> 8)) { buf.RemoveAt(0); continue; }
                    int unit = buf[0];
                    var pdu = buf.GetRange(1, len - 3).ToArray();
                    buf.RemoveRange(0, len);
                    if (unit != Table.Unit && Table.Unit != 0) continue;
                    var frame = new List<byte> { (byte)unit };
                    frame.AddRange(Handle(pdu));
                    crc = Crc(frame, frame.Count);
                    frame.Add((byte)crc);
                    frame.Add((byte)(crc >> 8));
                    s.Write(frame.ToArray(), 0, frame.Count);
                    s.Flush();
                }
            }
        }
    }
}
