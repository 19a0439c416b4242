/*
 * Turns register reads and writes into one-line ASCII commands and parses the device's text reply
 * into a typed value. GetCommandWord maps CommandSelector and IsRead to a code from 0 to 3, which
 * the base class exposes as CommandType and Encode turns into a letter. Encode must run before
 * Decode, because Decode strips the command prefix that Encode last remembered.
 */
using Peldenor.Sensor.Utils;
using System;
using System.Linq;
using System.Text;

namespace Peldenor.Sensor
{
    public class PeldenorProtocolEncoder : ProtocolEncoder
    {
        /// <summary>
        /// Prefix of the last command built by Encode, such as "*R12", kept so Decode can strip it
        /// from the reply.
        /// </summary>
        string _cmdsent = string.Empty;
        public PeldenorProtocolEncoder(IDevice device)
            : base(device)
        {
            _protocol = ProtocolType.Peldenor;
        }
        public override int Decode<T>(byte[] data, ref T output)
        {
            if (data == null) return -1;
            var str = Encoding.ASCII.GetString(data);
            // Only the prefix's length is removed, counted from the start of the reply; e.g. reply
            // "*R1223.5" after command "*R12" leaves "23.5".
            if (str.Contains(_cmdsent))
            {
                str = str.Remove(0, _cmdsent.Length);
            }
            output = ConvertUtil.ConvertType<T>(str);
            return 0;
        }
        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            var d = data as Byte[];
            var sb = new StringBuilder();
            sb.Append("*");
            switch (CommandType)
            {
                case 0:
                    sb.Append("G");
                    break;
                case 1:
                    sb.Append("P");
                    break;
                case 2:
                    sb.Append("R");
                    break;
                case 3:
                    sb.Append("W");
                    break;
            }
            sb.Append(register);
            // Captured before any payload is appended, so the stored prefix never includes the
            // data.
            _cmdsent = sb.ToString();
            if (d != null)
            {
                sb.Append(" ");
                // Each byte is written as its decimal number with no separator, so bytes 1 and 23
                // become "123".
                foreach (var b in d)
                {
                    sb.Append(b);
                }
            }

            sb.Append("\r");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        public override bool IsValidPacket(Byte[] data)
        {
            return base.IsValidPacket(data);
        }
        /// <summary>
        /// Selector 0 gives 0 for read or 1 for write, selector 1 gives 2 or 3, and anything else
        /// gives -1, for which Encode adds no letter; e.g. selector 1 with IsRead true gives 2,
        /// sent as "R".
        /// </summary>
        public override int GetCommandWord()
        {
            switch (CommandSelector)
            {
                case 0:
                    return IsRead ? 0 : 1;
                case 1:
                    return IsRead ? 2 : 3;
                default:
                    return -1;
            }
        }
    }
}
