/*
 * Holds a license as a plain object and converts it to and from the pipe-separated text that
 * PeldenorLicenseManager encrypts and decrypts. ToString writes eight fields in a fixed order, and
 * FromString reads them back, leaving the later fields at their defaults when a shorter string is
 * given.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Globalization;


namespace Peldenor.LicensePack
{
    public class PeldenorLicense
    {
        public enum ENUM_LicenseEdition
        {
            Basic = 0, 
            Historian,
            Productivity, 
            Connectivity,
            Enterprise,
            Professional
        }

        /// <summary>
        /// A fixed en-US culture makes the dates written by ToString parse back the same way
        /// whatever the machine's regional settings are.
        /// </summary>
        static CultureInfo LOCAL_CULTURE_INFO = new CultureInfo("en-US");
        /// <summary>
        /// Sentinel for "not set": a license with this value as its expiration or last-used date
        /// gets real values in RegisterLicense.
        /// </summary>
        public static DateTime EPOCTime = new DateTime(1970, 1, 1, 0, 0, 0);
        
        public string MacAddress { get; set; }
        public DateTime ExpirationDate { get; set; }
        public ENUM_LicenseEdition LicType { get; set; }
        public string Software { get; set; }
        public string Version { get; set; }
        public DateTime LastUsedDate = EPOCTime;
        public int NumberOfUsers = -1;
        public int Random = 0;

        public override string ToString()
        {
            // Field order is MAC, edition name, expiration, software, version, Random, last-used
            // date and user count; the edition is written by name and parsed back with Enum.Parse.
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", 
                MacAddress, LicType, ExpirationDate.ToString(LOCAL_CULTURE_INFO), Software, Version, Random, LastUsedDate.ToString(LOCAL_CULTURE_INFO), NumberOfUsers);
        }

        public static PeldenorLicense FromString(string licstr)
        {
            // No field may contain '|', or every later field shifts position and parsing fails or
            // reads the wrong value.
            string[] licArr = licstr.Split(new char[] { '|' }, StringSplitOptions.None);
            PeldenorLicense license = new PeldenorLicense();
            try
            {
                license.MacAddress = licArr[0];
                license.ExpirationDate = DateTime.Parse(licArr[2], LOCAL_CULTURE_INFO);
                license.LicType = (PeldenorLicense.ENUM_LicenseEdition)Enum.Parse(typeof(PeldenorLicense.ENUM_LicenseEdition), licArr[1]);
                license.Software = licArr[3];
                license.Version = licArr[4];
                // Random and LastUsedDate are read only when there are at least seven fields, and
                // NumberOfUsers only when there are exactly eight; fewer than five fields throws
                // on indexing.
                if (licArr.Length > 6)
                {
                    license.Random = int.Parse(licArr[5]);
                    license.LastUsedDate = DateTime.Parse(licArr[6], LOCAL_CULTURE_INFO);
                }
                if (licArr.Length == 8) {
                    license.NumberOfUsers = int.Parse(licArr[7]);
                }
                return license;
            }
            catch
            {
                // Any index, date, enum or integer parse failure yields null rather than an
                // exception, and callers treat that as an invalid license.
                return null;
            }
        }
    }
}
