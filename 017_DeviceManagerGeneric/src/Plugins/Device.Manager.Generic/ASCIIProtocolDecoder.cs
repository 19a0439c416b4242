/*
 * Turns register reads into ASCII text commands and parses the text replies into numbers. Encode
 * looks up the register's command string for the current model, appends a carriage return and
 * remembers it. Decode strips that echoed command from the first reply line before parsing, so
 * Encode must run before Decode in each exchange.
 */
using System;
using System.Text;
using Peldenor.Sensor;

namespace Peldenor.GenericDevice
{
    public class ASCIICommandEncoder : ProtocolEncoder
    {
        public ASCIICommandEncoder() : base()
        {

        }
        private string _lastCmd;

        private byte[] Encode(int register) 
        {
            var regMeta = GenericDeviceMetaProvider.Instance.GetRegisterDescripter(DeviceModel, register);
            if(regMeta == null)
            {
                // An unknown register yields an empty frame instead of an exception.
                return new byte[] { };
            }
            string cmd = regMeta.CmdString;
            string text = string.Empty;
            text = string.Format("{0}\r", cmd);
            _lastCmd = text;
            return Encoding.ASCII.GetBytes(text);
        }

        public override byte[] Encode<T>(int register, T data, int length = 0, int offset = 0)
        {
            return Encode(register);
        }

        public override int Decode<T>(byte[] data, ref T output)
        {
            string text = Encoding.ASCII.GetString(data);
            string[] texts = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if(texts.Length == 0)
            {
                // -2 means the reply held only line breaks or nothing; -1 below means a value that
                // could not be read; 0 means success.
                return -2;
            }
            int result = 0;
            string sentCmd = _lastCmd.TrimEnd('\r', '\n');
            // Example: last command "R1", reply "R1 23.5\r\n"; the first line "R1 23.5" becomes "
            // 23.5" and is parsed as 23.5.
            if (sentCmd.Length > 0 && texts[0].StartsWith(sentCmd))
            {
                texts[0] = texts[0].Substring(sentCmd.Length);
            }
            try
            {
                string txt = texts[0].Trim();
                // The range '+' to '9' admits signs, comma, point, slash and digits; a reply that
                // is only the echo trims to empty, so txt[0] throws and the catch handles it.
                if (txt[0] >= '+' && txt[0] <= '9')
                {
                    output = ConvertUtil.ConvertType<T>(float.Parse(txt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    output = ConvertUtil.ConvertType<T>(float.NaN);
                    result = -1;
                }
            }
            catch
            {
                _failedDecodeError += 1;
                result = -1;
                output = ConvertUtil.ConvertType<T>(float.NaN);
                // Logging stops once the failure counter reaches 20, so repeated bad replies do
                // not flood the log.
                if (_failedDecodeError < 20)
                {
                    SDKLogger.Instance.Error("Generic ASCII protocol failed decoding response message.");
                }
            }
            return result;
        }

        public override bool IsValidPacket(byte[] data)
        {
            return base.IsValidPacket(data);
        }
    }
}
