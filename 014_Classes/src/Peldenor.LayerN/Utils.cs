/*
 * Builds a signed authorization string by hashing the api text plus a Base64-encoded timestamp
 * with HMAC-MD5, keyed by the Base64 form of the private key.
 */
using Peldenor.Sensor;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Peldenor.LayerN
{
    class Utils
    {
        public static string GetFitiAuth(string api, string privateKey)
        {
            // A null or empty key returns an empty string without hashing.
            if (String.IsNullOrEmpty(privateKey))
                return "";
            double app = Math.Round(DateTime.Now.ToUnixTimestampMs() / 1000d, 0);
            var r_Key = privateKey.ToBase64();
            // The rounded timestamp is hashed here in Base64 form and appended unencoded after a
            // space, so both carry the same value.
            var r_Temp = app.ToString().ToBase64();
            var auth = Hex_HAMC_MD5(api + r_Temp, r_Key);
            return $"{auth.ToUpper()} {app}";
        }

        public static string Hex_HAMC_MD5(string dataStr, string keyStr)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(dataStr);
            HMACMD5 hmacmd5 = new HMACMD5(Encoding.UTF8.GetBytes(keyStr));
            // Removing the dashes leaves 32 hex characters for the 16-byte digest.
            return BitConverter.ToString(hmacmd5.ComputeHash(dataBytes)).Replace("-", "");
        }
    }
    public static class StringExtension
    {
        public static string ToBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
