/*
 * Holds the device service's notification, SMTP, passive data receiver and display unit settings,
 * and stores them as a JSON file. By default the file is deviceservice.json in the folder returned
 * by EnvUtil. Save and Load handle the SMTP password so that it is encrypted only in the file and
 * stays plain text in memory. Load logs any error and returns new default settings instead of the
 * file's contents. Dispose writes the current state to the default path.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.IO;
using Peldenor.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Peldenor.Sensor.Utils;
using Peldenor.LicensePack;

namespace Peldenor.Infrastructure.Core
{
    [DataContractFormat]
    public class DeviceServiceSettings : ServiceSettings, IDisposable
    {
        private NotificationSettings _ntfSettings = null;       //Notification settings
        private NotificationServerSettings _ntfServerSettings = null;   //SMTP settings
        private Peldenor.Sensor.PassiveDataReceiverSettings _pushReserverSettings = null;
        /// <summary>
        /// The constructor does not create it. Load supplies a new one when the file has none, then
        /// parses it.
        /// </summary>
        private DisplayUnits _displayUnits;

        /// <summary>
        /// Both ports are parsed from global parameter strings with invariant culture, and the
        /// connection type is parsed by enum name. A malformed value throws from this constructor,
        /// which Load also calls for its fallback settings.
        /// </summary>
        public DeviceServiceSettings() : base()
        {
            _ntfServerSettings = new NotificationServerSettings();
            _ntfSettings = new NotificationSettings();
            _pushReserverSettings = new Peldenor.Sensor.PassiveDataReceiverSettings();
            _pushReserverSettings.Protocol = Peldenor.Sensor.ProtocolType.DataReceiver;

            _pushReserverSettings.Port = int.Parse(GlobalParameters.Instance.PassiveReceiverPort, System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture);
            _pushReserverSettings.OTA_Port = int.Parse(GlobalParameters.Instance.FirmwareUpdatePort, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            _pushReserverSettings.Type = (Peldenor.Sensor.PassiveConnectionType)Enum.Parse(typeof(Peldenor.Sensor.PassiveConnectionType), GlobalParameters.Instance.PassiveReceiverProtocol);
        }

        public NotificationSettings NtfSettings
        {
            get { return _ntfSettings; }
            set { _ntfSettings = value; }
        }

        public NotificationServerSettings NtfServerSettings
        {
            get { return _ntfServerSettings; }
            set { _ntfServerSettings = value; }
        }

        public Peldenor.Sensor.PassiveDataReceiverSettings DataReceiverSettings
        {
            get { return _pushReserverSettings; }
            set { _pushReserverSettings = value; }
        }

        public DisplayUnits DisplayUnits
        {
            get { return _displayUnits; }
            set { _displayUnits = value; }
        }

		/// <summary>
		/// Save devicemananger settings to file
		/// </summary>
		public virtual bool Save(string path)
        {
            // The plain password is captured first so the finally block can restore it whether or
            // not the write succeeds. The object holds the encrypted form only while it is being
            // serialized.
            string plainPassword = NtfServerSettings != null ? NtfServerSettings.Password : null;
            try
            {
                if (NtfServerSettings != null && !string.IsNullOrEmpty(NtfServerSettings.Password))
                    NtfServerSettings.Password = PeldenorLicenseManager.EncryptString(NtfServerSettings.Password, "ENCRYPTION_KEY_PLACEHOLDER");
                JsonUtil.SaveToJsonFile(this, path);
                return true;
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return false;
            }
            finally
            {
                if (NtfServerSettings != null)
                    NtfServerSettings.Password = plainPassword;
            }
        }

        public virtual bool Save()
        {
            return Save(GetDefaultPath());
        }

		/// <summary>
		/// A null or empty path means the default file. A null result from the JSON loader gives
		/// default settings. The stored password is decrypted, and DisplayUnits is created if it is
		/// missing and always parsed before returning.
		/// </summary>
		public static DeviceServiceSettings Load(string path = null)
		{
			try
			{
				if (string.IsNullOrEmpty(path))
				{
					path = GetDefaultPath();
				}

				DeviceServiceSettings settings = JsonUtil.LoadFromJsonFile<DeviceServiceSettings>(path);

				if (settings == null)
                {
                    settings = new DeviceServiceSettings();
                }

				if (settings.NtfServerSettings != null && !string.IsNullOrEmpty(settings.NtfServerSettings.Password))
                {
                    settings.NtfServerSettings.Password = PeldenorLicenseManager.DecryptString(settings.NtfServerSettings.Password, "ENCRYPTION_KEY_PLACEHOLDER");
                }

                if (settings.DisplayUnits == null)
                {
                    settings.DisplayUnits = new DisplayUnits();
                }

                settings.DisplayUnits.Parse();

				return settings;
			}
			catch (Exception ex)
			{
				PeldenorLogger.Instance.Error(ex.Message);
				return new DeviceServiceSettings();
			}
		}

        private static string GetDefaultPath()
        {
            return Path.Combine(Peldenor.Sensor.Utils.EnvUtil.GetCurrentExePath(), "deviceservice.json");
        }

        /// <summary>
        /// Saves to the default path, even if an earlier Save was given another path.
        /// </summary>
        public void Dispose()
        {
            Save();
        }
    }

    /// <summary>
    /// Notification server (SMTP) settings.
    /// </summary>
    [DataContractFormat]
    public class NotificationServerSettings
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Plain text in memory. DeviceServiceSettings encrypts it only while saving and decrypts
        /// it on load.
        /// </summary>
        public string Password { get; set; }
        public bool UseCloudEmail { get; set; }

        /// <summary>
        /// Defaults are an empty server, port 25 without SSL, and cloud email on. UserName and
        /// Password stay null until set.
        /// </summary>
        public NotificationServerSettings()
        {                                        
            Server = "";
            Port = 25;
            UseSSL = false;
            UseCloudEmail = true;
        }
    }

    /// <summary>
    /// Notification settings, including email.
    /// </summary>
    [DataContractFormat]
    public class NotificationSettings
    {
        /// <summary>
        /// Enable sending email to user on alarm
        /// </summary>
        public bool NotifyAlarm { get; set; }
        /// <summary>
        /// Enable sending email to user on event
        /// </summary>
        public bool NotifyEvent { get; set; }
        /// <summary>
        /// Email recipients
        /// </summary>
        public string Recipients { get; set; }

        /// <summary>
        /// Defaults are alarm notifications on, event notifications off, and no recipients.
        /// </summary>
        public NotificationSettings()
        {
            NotifyAlarm = true;            
            NotifyEvent = false;
            Recipients = "";
        }
    }
}
