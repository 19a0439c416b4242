// Stand-in for a field device's memory (Modbus registers and ASCII command table) as the drivers read and write it.
// Loaded from a JSON table (see tables/*.json); tests read and change values in memory with Get/Set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Peldenor.DeviceStandIn
{
    public class RegisterEntry
    {
        public object Address { get; set; }      // number or "0x..." text
        public string Name { get; set; }
        public string Type { get; set; } = "u16"; // u16, i16, u32, i32, f32, string, block
        public int Length { get; set; }           // registers, for string and block
        public object Value { get; set; }
    }

    public class ExceptionRange
    {
        public object From { get; set; }
        public object To { get; set; }
        public int Code { get; set; } = 4;
    }

    public class AsciiEntry
    {
        public string Request { get; set; }
        public string Reply { get; set; }
    }

    public class RegisterTable
    {
        public int Unit { get; set; } = 1;          // RTU unit id; 0 answers any unit
        public string Eol { get; set; } = "\r\n";   // appended to every ASCII reply
        public List<RegisterEntry> Registers { get; set; } = new List<RegisterEntry>();
        public List<ExceptionRange> Exceptions { get; set; } = new List<ExceptionRange>();
        public List<AsciiEntry> Ascii { get; set; } = new List<AsciiEntry>();
        public List<Behaviour> Behaviours { get; set; } = new List<Behaviour>();
        public LayerNTable LayerN { get; set; }
        public UwtcTable Uwtc { get; set; }

        // Keyed by address; a behaviour may add bits above 16 (indexed copies, bootstrap bank).
        private Dictionary<long, ushort> _words = new Dictionary<long, ushort>();
        private static readonly Regex Placeholder = new Regex(@"\{reg:([^:}]+)(?::([^}]*))?\}");

        public static RegisterTable Load(string path) => Parse(File.ReadAllText(path));

        public static RegisterTable Parse(string json)
        {
            var t = JsonConvert.DeserializeObject<RegisterTable>(json);
            foreach (var e in t.Registers)
            {
                t.Encode(e, e.Value);
            }
            return t;
        }

        /// <summary>Replaces the whole table with the file's contents (the file changed while running).</summary>
        public void Reload(string path)
        {
            var t = Load(path);
            lock (this)
            {
                Unit = t.Unit; Eol = t.Eol; Registers = t.Registers; Exceptions = t.Exceptions; Ascii = t.Ascii; _words = t._words;
                Behaviours = t.Behaviours; LayerN = t.LayerN; Uwtc = t.Uwtc;
            }
        }

        public static int Num(object o)
        {
            var s = Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : (int)Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads count words from address into words; returns 0 or a Modbus exception code.</summary>
        public int Read(int address, ushort[] words)
        {
            lock (this)
            {
                int code = Check(address, words.Length);
                for (int i = 0; code == 0 && i < words.Length; i++)
                    words[i] = Behaviours.Any(b => b.Hides(address + i)) ? (ushort)0xFFFF : this[address + i];
                return code;
            }
        }

        public int Write(int address, ushort[] words)
        {
            lock (this)
            {
                int code = Check(address, words.Length);
                if (code != 0) return code;
                var old = new ushort[words.Length];
                for (int i = 0; i < words.Length; i++) { old[i] = this[address + i]; this[address + i] = words[i]; }
                foreach (var b in Behaviours) b.Written(this, address, words, old);
                return 0;
            }
        }

        /// <summary>A register as the device shows it now (the copy its behaviours select); call under lock.</summary>
        internal ushort this[int address]
        {
            get { ushort v; _words.TryGetValue(Key(address), out v); return v; }
            set { _words[Key(address)] = value; }
        }

        private long Key(int address)
        {
            long k = address;
            foreach (var b in Behaviours) k += b.Offset(this, address);
            return k;
        }

        private int Check(int address, int count)
        {
            foreach (var x in Exceptions)
            {
                if (address <= Num(x.To) && address + count - 1 >= Num(x.From)) return x.Code;
            }
            for (int i = 0; i < count; i++)
            {
                if (!_words.ContainsKey(address + i)) return 2;
            }
            return 0;
        }

        public RegisterEntry Entry(string name)
        {
            lock (this)
            {
                return Registers.FirstOrDefault(e => e.Name == name) ?? throw new KeyNotFoundException("no register named " + name);
            }
        }

        /// <summary>Current value of a named entry: ushort, short, uint, int, float or string.</summary>
        public object Get(string name)
        {
            var e = Entry(name);
            lock (this)
            {
                int a = Num(e.Address);
                switch (e.Type)
                {
                    case "u16": return _words[a];
                    case "i16": return (short)_words[a];
                    case "u32": return (uint)(_words[a] << 16 | _words[a + 1]);
                    case "i32": return _words[a] << 16 | _words[a + 1];
                    case "f32": return BitConverter.ToSingle(BitConverter.GetBytes(_words[a] << 16 | _words[a + 1]), 0);
                    default:
                        var b = new byte[Size(e) * 2];
                        for (int i = 0; i < b.Length; i += 2) { b[i] = (byte)(_words[a + i / 2] >> 8); b[i + 1] = (byte)_words[a + i / 2]; }
                        return Encoding.ASCII.GetString(b).TrimEnd('\0');
                }
            }
        }

        /// <summary>The words a named entry holds now, high word first.</summary>
        public ushort[] Words(string name)
        {
            var e = Entry(name);
            lock (this) return Enumerable.Range(Num(e.Address), Size(e)).Select(a => _words[a]).ToArray();
        }

        public void Set(string name, object value)
        {
            var e = Entry(name);
            lock (this) Encode(e, value);
        }

        private static int Size(RegisterEntry e)
        {
            switch (e.Type)
            {
                case "u16": case "i16": return 1;
                case "u32": case "i32": case "f32": return 2;
                default: return e.Length > 0 ? e.Length : (Convert.ToString(e.Value ?? "").Length + 1) / 2;
            }
        }

        private void Encode(RegisterEntry e, object value)
        {
            int a = Num(e.Address), n = Size(e);
            var w = new ushort[n];
            switch (e.Type)
            {
                case "u16": case "i16": w[0] = (ushort)Num(value ?? 0); break;
                case "u32": case "i32":
                    var s = Convert.ToString(value ?? 0, CultureInfo.InvariantCulture);
                    uint u = s.StartsWith("0x") ? uint.Parse(s.Substring(2), NumberStyles.HexNumber) : (uint)(long)Convert.ToDouble(s, CultureInfo.InvariantCulture);
                    w[0] = (ushort)(u >> 16); w[1] = (ushort)u; break;
                case "f32":
                    uint f = BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToSingle(value ?? 0, CultureInfo.InvariantCulture)), 0);
                    w[0] = (ushort)(f >> 16); w[1] = (ushort)f; break;
                case "string":
                    var b = Encoding.ASCII.GetBytes(Convert.ToString(value ?? ""));
                    for (int i = 0; i < b.Length && i < n * 2; i++) w[i / 2] |= (ushort)(i % 2 == 0 ? b[i] << 8 : b[i]);
                    break;
                case "block": for (int i = 0; i < n; i++) w[i] = (ushort)Num(value ?? 0); break;
                default: throw new InvalidDataException("unknown register type " + e.Type);
            }
            for (int i = 0; i < n; i++) _words[a + i] = w[i];
        }

        /// <summary>Reply to one ASCII request line, or null when no entry matches.
        /// Requests match exactly; a {reg:NAME[:format]} in a request captures text into that register,
        /// and in a reply is replaced by the register's current value.</summary>
        public string Answer(string line)
        {
            List<AsciiEntry> entries;
            lock (this) entries = Ascii;
            foreach (var x in entries)
            {
                var names = Placeholder.Matches(x.Request).Cast<Match>().ToList();
                var pattern = new StringBuilder("^");
                int last = 0;
                foreach (var n in names)
                {
                    pattern.Append(Regex.Escape(x.Request.Substring(last, n.Index - last))).Append("(.*?)");
                    last = n.Index + n.Length;
                }
                var m = Regex.Match(line, pattern.Append(Regex.Escape(x.Request.Substring(last))).Append("$").ToString());
                if (!m.Success) continue;
                for (int i = 0; i < names.Count; i++)
                {
                    var fmt = names[i].Groups[2].Value;
                    var text = m.Groups[i + 1].Value.Trim();
                    Set(names[i].Groups[1].Value, fmt.StartsWith("X") ? (object)("0x" + text) : text);
                }
                return Fill(x.Reply);
            }
            return null;
        }

        /// <summary>The text with each {reg:NAME[:format]} replaced by the register's current value.</summary>
        public string Fill(string text) => Placeholder.Replace(text, r => string.Format(CultureInfo.InvariantCulture,
            r.Groups[2].Success ? "{0:" + r.Groups[2].Value + "}" : "{0}", Get(r.Groups[1].Value)));
    }
}
