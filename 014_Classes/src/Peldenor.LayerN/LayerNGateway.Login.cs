using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Peldenor.LicensePack;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        /// <summary>
        /// Key of the stored device password (the same key the service uses for device credentials).
        /// </summary>
        private const string PasswordKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Measurement name the gateway reports for channels without a type of their own.
        /// </summary>
        private const string GenericMeasurement = "Generic";

        private static string DecryptPassword(string password)
        {
            try
            {
                return PeldenorLicenseManager.DecryptString(password, PasswordKey);
            }
            catch
            {
                return password; // given in plain text (web API AddDevice)
            }
        }

        /// <summary>
        /// Opens a session on the gateway: "login" with the user and password; the reply's data carries the
        /// challenge, the private key that signs the later requests (FAUTH) and the SessionIdentity.
        /// </summary>
        private bool Login()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                if (Settings.CommParams.CommandTimeout > 0)
                {
                    httpClient.Timeout = TimeSpan.FromMilliseconds(Settings.CommParams.CommandTimeout);
                }
                string port = (Settings.CommParams as TCPCommParams).Port.ToString();
                string url = _urlheader + "://" + Settings.CommParams.DeviceAddress + ":" + port + "/omegawebapi";
                var reqBody = new { FAPIVER = "1.0.0", FAPIMSG = "login", FAUTH = "", Reserved = "", User = Settings.Credential?.User, Password = _password };
                httpClient.DefaultRequestHeaders.ExpectContinue = false;
                httpClient.DefaultRequestHeaders.Add("FAPI", "login");

                string res = httpClient.PostAsJsonAsync(url, reqBody).Result.Content.ReadAsStringAsync().Result;
                dynamic loginRes = JsonConvert.DeserializeObject(res);
                if (loginRes.result.ToString() != "R0")
                {
                    return false;
                }
                _challenge = loginRes.data.challenge;
                _privateKey = loginRes.data.privatekey;
                _cookie = loginRes.data.session;
                return true;
            }
            catch (Exception ex)
            {
                PeldenorDeviceLogger.Instance.Debug("Login\r\n" + ex.Message);
                return false;
            }
        }
    }

    public class LayerNKeyValuePair
    {
        public string Name { get; set; }

        public string InitValue { get; set; }
    }

    public class LayerNMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LayerNMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            RegisterFileName = "LayerN.json";
            var list = JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
            list?.ForEach(o => o.IsCoordinator = true);
            return list;
        }

        public override string GetDeviceModel()
        {
            return "LayerN";
        }
    }
}
