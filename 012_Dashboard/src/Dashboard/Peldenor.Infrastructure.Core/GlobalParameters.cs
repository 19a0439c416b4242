/*
 * Holds gateway-wide settings as one process-wide object, created lazily from a JSON file in the
 * executable's directory. The first read of Instance runs Load under a lock, and every later read
 * returns that same object. Changes made through the setters are therefore seen by all callers,
 * but they reach disk only when Save writes the whole object back. Load falls back to defaults
 * when the file is missing, unreadable or deserializes to null. Properties absent from the file
 * keep their initializer values, because Json.NET fills a freshly constructed object.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Peldenor.Logger;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// Gateway-wide settings, kept in globalparameters.json beside the exe.
    /// </summary>
    public class GlobalParameters
    {
        /// <summary>
        /// Null until the first read of Instance and never reset here, so edits made to the file
        /// after that first load are not picked up.
        /// </summary>
        private static GlobalParameters _instance;
        private static readonly object _lock = new object();

        public static GlobalParameters Instance
        {
            get
            {
                // The lock is taken on every read, not only the first, so two threads reading
                // concurrently at startup still get a single instance.
                lock (_lock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        public string PassiveReceiverPort { get; set; } = "5001";

        public string PassiveReceiverProtocol { get; set; } = "UDP";

        public string FirmwareUpdatePort { get; set; } = "9001";

        /// <summary>
        /// Base URL of the main web UI and API.
        /// </summary>
        public string GatewayURL { get; set; } = "http://127.0.0.1:8080/";

        /// <summary>
        /// Base URL of the WCF web contracts (IServicesManager).
        /// </summary>
        public string ServicesURL { get; set; } = "http://127.0.0.1:8081/";

        public string DBConnectionString { get; set; } = "mongodb://127.0.0.1:27017";

        public string DBName { get; set; } = "Peldenor";

        public string EmailURL { get; set; } = "http://127.0.0.1:8025/email";

        public bool EnableMqtt { get; set; }

        public MQTTSettings MQTTSettings { get; set; } = new MQTTSettings();

        public bool BundleReading { get; set; }

        /// <summary>
        /// Evaluated when each object is constructed, so it applies both to defaults and to files
        /// that omit InstanceID.
        /// </summary>
        public string InstanceID { get; set; } = Environment.MachineName;

        public bool EnableLocalAlarmPopup { get; set; }

        public string FlexActivationID { get; set; }

        /// <summary>
        /// The account that the web API's Authenticate accepts.
        /// </summary>
        public string AdminUserName { get; set; } = "admin";

        public string AdminPassword { get; set; } = "secret";

        public static string FilePath
        {
            // Recomputed on each access from the executable's directory.
            get { return Path.Combine(EnvUtil.GetCurrentExePath(), "globalparameters.json"); }
        }

        private static GlobalParameters Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // The null-coalescing fallback covers a file whose whole content is the JSON
                    // literal null.
                    return JsonConvert.DeserializeObject<GlobalParameters>(File.ReadAllText(FilePath)) ?? new GlobalParameters();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and any failure yields a default object; the next
                // Save then overwrites the unreadable file with those defaults.
                PeldenorLogger.Instance.Error(ex.Message);
            }
            return new GlobalParameters();
        }

        public void Save()
        {
            // Writes every public property, indented, over the existing file; unlike Load,
            // exceptions here reach the caller.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
