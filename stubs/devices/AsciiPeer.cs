// Stand-in for a line-based ASCII device (generic ASCII, iSeries/iTH, Pressure, ZW-REC text commands):
// each request line (ended by CR, LF or CR/LF) is answered from the table's "ascii" entries.
using System;
using System.IO;
using System.Text;

namespace Peldenor.DeviceStandIn
{
    public class AsciiPeer : Peer
    {
        public AsciiPeer(RegisterTable table) : base(table) { }

        protected override void Serve(Stream s, bool tcp)
        {
            var line = new StringBuilder();
            var chunk = new byte[256];
            int n;
            while ((n = s.Read(chunk, 0, chunk.Length)) > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    char c = (char)chunk[i];
                    if (c != '\r' && c != '\n') { line.Append(c); continue; }
                    if (line.Length == 0) continue;
                    var reply = Table.Answer(line.ToString());
                    if (reply == null) Console.Error.WriteLine("no reply for: " + line);
                    line.Clear();
                    if (reply == null) continue;
                    var b = Encoding.ASCII.GetBytes(reply + Table.Eol);
                    s.Write(b, 0, b.Length);
                    s.Flush();
                }
            }
        }
    }
}
