/*
 * Sets up a coordinator gateway device derived from SensingDevice. The constructors set the meta
 * provider and coordinator flag and create three of the lookup tables. InitProxy attaches or
 * builds the communication proxy, installs the protocol encoder, forces minute-long meta and pull
 * intervals, and sets the password and URL scheme. InitMeta rebuilds all five tables, makes sure a
 * descriptor exists, logs in and locks the device unless it is both connected and authenticated.
 * InitMeta reads _commProxy.CommChannel, so InitProxy must set _commProxy first.
 */
using Newtonsoft.Json;
using Peldenor.Logger;
using Peldenor.Sensor;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.LicensePack;


namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        /// <summary>
        /// The constructors leave this table and _internalEndDeviceMeta null; InitMeta creates
        /// them.
        /// </summary>
        private Dictionary<string, MeasurePointExt> _measurementPoints;
        private Dictionary<string, Dictionary<string, string>> _internalEndDeviceMeta;
        private Dictionary<string, Dictionary<int, string>> _channelNames;
        private Dictionary<string, Dictionary<string, MeasurementMeta>> _measurementMeta;
        private Dictionary<string, List<LayerNKeyValuePair>> _endDeviceProperties;

        private string _password;
        private string _challenge;
        private string _privateKey;
        private string _urlheader;
        private string _cookie;
        bool _isAuthenticated = false;
        bool _authenticatedOnline = false;

        private const int _loginTryMax = 3;
        private int _tryCount = 0;
        private object _objLock = new Object();
        public LayerNGateway() :base()
        {
            MetaProvider = LayerNMetaProvider.Instance;
            _deviceStates.IsCoordinator = true;

            this._channelNames = new Dictionary<string, Dictionary<int, string>>();
            this._measurementMeta = new Dictionary<string, Dictionary<string, MeasurementMeta>>();
            this._endDeviceProperties = new Dictionary<string, List<LayerNKeyValuePair>>();
        }
        public LayerNGateway(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            MetaProvider = LayerNMetaProvider.Instance;
            _deviceStates.IsCoordinator = true;
            // This changes the caller's settings object itself.
            settings.FilterDuplicateReading = true;

            this._channelNames = new Dictionary<string, Dictionary<int, string>>();
            this._measurementMeta = new Dictionary<string, Dictionary<string, MeasurementMeta>>();
            this._endDeviceProperties = new Dictionary<string, List<LayerNKeyValuePair>>();
        }


        public override void InitProxy(DeviceSettings settings, CommunicationProxy proxy = null)
        {
            // A supplied proxy is used as it is; otherwise one is built from settings.CommParams.
            if (proxy != null)
            {
                _commProxy = proxy;
            }
            else
            {
                _commProxy = new CommunicationProxy(settings.CommParams);
            }

            if (_commProxy != null)
            {
                SetCommandEncoder();
                SetFrameAssembler();
                if (_commProxy.Encoder != null)
                {
                    _commProxy.Encoder.SetModel(settings.Model);
                }
                _deviceStates.Protocol = _commProxy.Encoder.Protocol.ToString();

                // These values replace whatever intervals the settings carried.
                settings.RuntimeParams.MetaInterval = 60; //reading meta every minutes
                settings.RuntimeParams.PullInterval = 60; //pull data every minutes
                settings.FilterDuplicateReading = true;

                // The password is decrypted only when one is set; otherwise _password stays
                // unassigned.
                if (!string.IsNullOrEmpty(settings.Credential.Password))
                {
                    _password = DecryptPassword(settings.Credential.Password);
                }

                // The scheme follows SecureConnection: true gives "https", false gives "http".
                _urlheader = settings.SecureConnection ? "https" : "http";
            }
        }

        public override void SetCommandEncoder()
        {
            Proxy.Encoder = new ProtocolEncoder();
        }
        /// <summary>
        /// Left empty, so no frame assembler is installed on the proxy.
        /// </summary>
        public override void SetFrameAssembler()
        {
        }


        public override void InitMeta()
        {
            base.InitMeta();

            // All five tables are replaced, so calling InitMeta again discards everything gathered
            // before.
            this._measurementPoints = new Dictionary<string, MeasurePointExt>();
            this._internalEndDeviceMeta = new Dictionary<string, Dictionary<string, string>>();
            this._channelNames = new Dictionary<string, Dictionary<int, string>>();
            this._measurementMeta = new Dictionary<string, Dictionary<string, MeasurementMeta>>();
            this._endDeviceProperties = new Dictionary<string, List<LayerNKeyValuePair>>();

            if (Meta == null)
                Meta = new DeviceDescripter();

            Meta.IsCoordinator = true;

            Settings.RuntimeParams.IsCoordinator = true;
            // Only the exact pair 5 and 300 is changed: pull 5 with meta 300 becomes pull 60,
            // while pull 5 with meta 60 stays 5.
            if (Settings.RuntimeParams.PullInterval == 5 && Settings.RuntimeParams.MetaInterval == 300)
            {
                Settings.RuntimeParams.PullInterval = 60;
            }
            Settings.FilterDuplicateReading = true;

            _isAuthenticated = Login();
            // Both conditions must hold. A connected channel with a failed login gives false here,
            // so the next line sets Locked to true.
            _authenticatedOnline = (_commProxy.CommChannel.IsConnected && _isAuthenticated);
            _deviceStates.Locked = !_authenticatedOnline;
        }
    }
}
