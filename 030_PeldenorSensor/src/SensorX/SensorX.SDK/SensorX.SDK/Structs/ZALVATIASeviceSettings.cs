/*
 * Holds settings for a device service: a name and type, plus notification and mail-server settings
 * loaded from a JSON file. Load resolves the file path, reads the file through JsonUtil, and
 * replaces a null result with defaults. It then decrypts a stored server password through the
 * license manager before returning. Any exception during loading or decryption yields a default
 * instance instead of propagating. ResponseCode groups integer results for serial transactions.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

using Peldenor.LicensePack;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class ZALVATIASeviceSettings : IDisposable
    {
        NotificationSettings _ntfSettings;
        NotificationServerSettings _ntfServerSettings;

        public string ServiceName { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// Both sub-settings start non-null, so a default instance can be read without null checks.
        /// </summary>
        public ZALVATIASeviceSettings()
        {
            _ntfServerSettings = new NotificationServerSettings();
            _ntfSettings= new NotificationSettings();
            

        }

        public NotificationSettings NtfSettings
        {
            get
            {
                return _ntfSettings;
            }
            set
            {
                this._ntfSettings = value;
            }
        }

        public NotificationServerSettings NtfServerSettings
        {
            get
            {
                return _ntfServerSettings;
            }
            set
            {
                this._ntfServerSettings = value;
            }
        }

        /// <summary>
        /// A null or empty path selects deviceservice.json in the executable's folder; the returned
        /// settings hold the password in decrypted form.
        /// </summary>
        public static ZALVATIASeviceSettings Load(string path = null)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    path = GetDefaultPath();
                }
                //get and set the password property
                ZALVATIASeviceSettings settings = JsonUtil.LoadFromJsonFile<ZALVATIASeviceSettings>(path);
                if (settings == null)
                {
                    settings = new ZALVATIASeviceSettings();
                }

                // Only a non-empty password is decrypted. If NtfServerSettings itself is null,
                // this access throws and the catch below returns defaults.
                if (!string.IsNullOrEmpty(settings?.NtfServerSettings.Password))
                {
                    settings.NtfServerSettings.Password = PeldenorLicenseManager.DecryptString(settings.NtfServerSettings.Password, "<encryption-key>");
                }

                return settings;
            }
            catch (Exception) 
            {
                
                // The exception is discarded, so callers cannot tell a failed load from a file
                // that held default values.
                return new ZALVATIASeviceSettings();
            }
        }

        private static string GetDefaultPath()
        {
            return Path.Combine(EnvUtil.GetCurrentExePath(), "deviceservice.json");
        }

        public void Dispose()
        {
            GC.Collect();
        }
    }






    public class NotificationServerSettings
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseCloudEmail { get; set; }

        /// <summary>
        /// Defaults are an empty server, port 25, no SSL and cloud email on; UserName and Password
        /// stay null.
        /// </summary>
        public NotificationServerSettings()
        {
            this.Server = string.Empty;
            this.Port = 25;
            this.UseSSL = false;

            this.UseCloudEmail = true;
        }
    }


    public class NotificationSettings
    {
        public bool NotifyAlarm { get; set; }
        public bool NotifyEvent { get; set; }
        public string Recipients {get;set;}

        /// <summary>
        /// By default alarms are notified but other events are not, and the recipients string is
        /// empty rather than null.
        /// </summary>
        public NotificationSettings()
        {
            this.NotifyAlarm = true;
            this.NotifyEvent = false;
            this.Recipients = "";
        }
    }

    /// <summary>
    /// Zero and positive codes report success, negative codes report failures.
    /// </summary>
    public class ResponseCode
    {
        /// <summary>
        /// Represents a success on serial transaction
        /// </summary>
        public const int TRANSACT_SUCCESS = 1;
        /// <summary>
        /// Represents a success on serial transaction
        /// </summary>
        public const int NO_ERROR = 0;
        /// <summary>
        /// Represents a serial response that could not be decoded
        /// </summary>
        public const int FAILED_DECODE_RSP = -1;
        /// <summary>
        /// Represents no serial response at all
        /// </summary>
        public const int NO_RESPONSE = -2;
    }
}
