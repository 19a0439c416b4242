// Stand-in for the device behaviours a flat register table can't hold (the table's "behaviours" entries):
//   indexed   registers address..+count-1 have one copy per value of the "by" registers (Platinum ramp/soak profiles)
//   lookup    a write of base+n to an "at" register stores hit when n is in values, else miss (ZW-REC paired end devices)
//   clear     a write to an "at" register is stored with bits cleared (Smart Sensor calibration busy bit)
//   setbits   a write to an "at" register sets bits in target (Smart Sensor EXTRACT_VALID after a trigger)
//   records   a write of first/next/clear to the "at" register steps records through address (u32 time, 0xFFFFFFFF
//             after the last) and address+2 (8 data words); first starts at the first record not before start
//   password  address..+count-1 takes a password hash (SHA-256 of secret's UTF-8, first 16 bytes) and reads 0; while a
//             hash is set and not matched, target..+span-1 read 0xFFFF; writing it unlocked sets a new hash; a write
//             of one of values to an "at" register clears it
//   bootstrap a write of 0xFFFFFFFF to address, or of enter bits to an "at" register, swaps address..+count-1 for a
//             bank of its own until leave bits are written to address (Smart Sensor firmware bootstrap)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Peldenor.DeviceStandIn
{
    public class LogRecord
    {
        public object Time { get; set; }
        public List<float> F32 { get; set; } = new List<float>();
        public List<object> U32 { get; set; } = new List<object>();
    }

    public class Behaviour
    {
        public string Kind { get; set; }
        public object Address { get; set; }
        public int Count { get; set; } = 1;
        public List<object> By { get; set; } = new List<object>();
        public List<object> At { get; set; } = new List<object>();
        public List<object> Values { get; set; } = new List<object>();
        public object Base { get; set; }
        public object Hit { get; set; }
        public object Miss { get; set; }
        public object Bits { get; set; }
        public object Target { get; set; }
        public int Span { get; set; } = 1;
        public object Start { get; set; }
        public int First { get; set; } = 1;
        public int Next { get; set; } = 2;
        public int Clear { get; set; } = 3;
        public List<LogRecord> Records { get; set; } = new List<LogRecord>();
        public string Secret { get; set; }
        public object Enter { get; set; }
        public object Leave { get; set; }

        private int _pos;
        private ushort[] _hash;
        private bool _unlocked, _boot, _ready;

        private bool Owns(int address) => Address != null && address >= RegisterTable.Num(Address) && address < RegisterTable.Num(Address) + Count;

        /// <summary>Added to the storage key of address: selects the copy the device shows now.</summary>
        public long Offset(RegisterTable t, int address)
        {
            if (Kind == "indexed" && Owns(address))
            {
                long k = 0;
                for (int i = 0; i < By.Count; i++) k += (long)t[RegisterTable.Num(By[i])] << 16 * (i + 1);
                return k;
            }
            return Kind == "bootstrap" && _boot && Owns(address) ? 1L << 56 : 0;
        }

        /// <summary>True when address reads 0xFFFF (locked by a password).</summary>
        public bool Hides(int address)
        {
            Init();
            return Kind == "password" && _hash != null && !_unlocked
                && address >= RegisterTable.Num(Target) && address < RegisterTable.Num(Target) + Span;
        }

        /// <summary>Called after words were stored at address (old: what they replaced).</summary>
        public void Written(RegisterTable t, int address, ushort[] words, ushort[] old)
        {
            Init();
            ushort v;
            bool Covers(object reg, out ushort value)
            {
                int i = RegisterTable.Num(reg) - address;
                value = i >= 0 && i < words.Length ? words[i] : (ushort)0;
                return i >= 0 && i < words.Length;
            }
            void Restore(int from, int count)
            {
                for (int a = Math.Max(from, address); a < Math.Min(from + count, address + words.Length); a++) t[a] = old[a - address];
            }
            switch (Kind)
            {
                case "lookup":
                    int b = RegisterTable.Num(Base);
                    foreach (var a in At)
                    {
                        if (Covers(a, out v) && v >= b && v < b + 0x100)
                            t[RegisterTable.Num(a)] = (ushort)RegisterTable.Num(Values.Any(x => RegisterTable.Num(x) == v - b) ? Hit : Miss);
                    }
                    break;
                case "clear":
                    foreach (var a in At)
                    {
                        if (Covers(a, out v)) t[RegisterTable.Num(a)] = (ushort)(v & ~RegisterTable.Num(Bits));
                    }
                    break;
                case "setbits":
                    if (At.Any(a => Covers(a, out v))) t[RegisterTable.Num(Target)] |= (ushort)RegisterTable.Num(Bits);
                    break;
                case "records":
                    if (!Covers(At[0], out v) || (v != First && v != Next && v != Clear)) break;
                    int time = RegisterTable.Num(Address);
                    if (v == Clear) Records.Clear();
                    if (v == Next) _pos++;
                    if (v == First)
                    {
                        uint from = Start == null ? 0 : (uint)(t[RegisterTable.Num(Start)] << 16 | t[RegisterTable.Num(Start) + 1]);
                        _pos = Records.FindIndex(r => (U32(r.Time) & 0x7FFFFFFF) >= from);
                    }
                    if (_pos < 0 || _pos > Records.Count) _pos = Records.Count;
                    var rec = _pos < Records.Count ? Records[_pos] : new LogRecord { Time = "0xFFFFFFFF" };
                    var data = rec.F32.Select(f => BitConverter.ToUInt32(BitConverter.GetBytes(f), 0)).Concat(rec.U32.Select(U32)).ToArray();
                    uint stamp = U32(rec.Time);
                    t[time] = (ushort)(stamp >> 16);
                    t[time + 1] = (ushort)stamp;
                    for (int i = 0; i < 4; i++)
                    {
                        t[time + 2 + 2 * i] = (ushort)(i < data.Length ? data[i] >> 16 : 0);
                        t[time + 3 + 2 * i] = (ushort)(i < data.Length ? data[i] : 0);
                    }
                    break;
                case "password":
                    if (At.Any(a => Covers(a, out v) && Values.Any(x => RegisterTable.Num(x) == v))) { _hash = null; _unlocked = false; }
                    int p = RegisterTable.Num(Address);
                    if (address > p || address + words.Length < p + Count) break;
                    var entered = words.Skip(p - address).Take(Count).ToArray();
                    Restore(p, Count);
                    if (_hash == null || _unlocked) { _hash = entered; _unlocked = true; }
                    else _unlocked = entered.SequenceEqual(_hash);
                    break;
                case "bootstrap":
                    int c = RegisterTable.Num(Address);
                    bool was = _boot;
                    if (_boot)
                    {
                        if (Covers(c, out v) && (v & RegisterTable.Num(Leave)) != 0) _boot = false;
                    }
                    else if (Covers(c, out ushort hi) && Covers(c + 1, out ushort lo) && hi == 0xFFFF && lo == 0xFFFF)
                    {
                        Restore(c, 2);
                        _boot = true;
                    }
                    else _boot = At.Any(a => Covers(a, out v) && (v & RegisterTable.Num(Enter)) != 0);
                    if (_boot && !was) t[c] = 0; // the bootstrap starts with no command
                    break;
            }
        }

        private void Init()
        {
            if (_ready) return;
            _ready = true;
            if (Kind != "password" || string.IsNullOrEmpty(Secret)) return;
            using (var sha = SHA256.Create())
            {
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(Secret));
                _hash = Enumerable.Range(0, Count).Select(i => (ushort)(h[2 * i] << 8 | h[2 * i + 1])).ToArray();
            }
        }

        private static uint U32(object o)
        {
            var s = Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(s.Substring(2), NumberStyles.HexNumber) : (uint)Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }
    }
}
