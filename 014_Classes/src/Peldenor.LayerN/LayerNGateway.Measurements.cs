/*
 * Polls a Layer N gateway over its HTTP JSON API, turns the returned readings and device status
 * into measured values and measurement points, and manages login state and runtime polling
 * settings. GetMeasurements and QueryConnectedDevicesMeta both post a signed request, treat any
 * result other than "R0" as no data, and mark the comm channels disconnected on a connection
 * failure. Measurement points built in HandleReadingLocal are kept in _measurementPoints and
 * refreshed with alarm and conversion settings by GetMeasurePoints. Both queries return null until
 * CheckDeviceAuthentication or SetRuntimeParams has logged in.
 */
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Text;
using Peldenor.LicensePack;
using Newtonsoft.Json;

namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            if(!_isAuthenticated)
            {
                return null;
            }

            HttpClient httpClient = new HttpClient();
            // SecurityProtocol is process-wide, so this affects every ServicePointManager
            // connection in the process, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                   SecurityProtocolType.Tls11 |
                                   SecurityProtocolType.Tls12;

            string port = (Settings.CommParams as
                TCPCommParams).Port.ToString();
            string url = _urlheader + "://" + Settings.CommParams.DeviceAddress +
                ":" + port + "/omegawebapi";
            var reqBody = new { FAPIVER = "1.0.0", FAPIMSG = "getallreading", FAUTH = "", Reserved = "" };
            // Without this, the client would send an Expect: 100-continue header and wait for the
            // gateway to answer it before sending the body.
            httpClient.DefaultRequestHeaders.ExpectContinue = false;
            httpClient.DefaultRequestHeaders.Add("FAPI", "getallreading");
            // The request is signed through headers: FAUTH comes from the message name and
            // _privateKey, while the FAUTH field in the body stays empty.
            httpClient.DefaultRequestHeaders.Add("FAUTH", Utils.GetFitiAuth("getallreading", _privateKey));
            httpClient.DefaultRequestHeaders.Add("SessionIdentity", _cookie);
            bool hasHandled = false;
            Dictionary<string, List<MeasuredValue>> readings = null;
            try
            {
                // Blocking on .Result wraps any transport failure in an AggregateException, which
                // the first catch handles.
                string res = httpClient.PostAsJsonAsync(url, reqBody).Result.Content.ReadAsStringAsync().Result;
                dynamic readingRes = Newtonsoft.Json.JsonConvert.DeserializeObject(res);
                if (readingRes.result.ToString() != "R0") return null;
                PeldenorDeviceLogger.Instance.Debug("GetMeasurements\r\n"+res);
                readings = this.DecodeReadings(readingRes.data);
                hasHandled = true;
            }
            catch (AggregateException ex)
            {
                // On .NET Framework, a refused connection arrives as an AggregateException holding
                // an HttpRequestException, which holds a WebException with ConnectFailure.
                // Clearing IsConnected also makes later login attempts count as offline, because
                // _authenticatedOnline is derived from it.
                if((ex.InnerException?.InnerException as WebException)?.Status == WebExceptionStatus.ConnectFailure)
                {
                    _commProxy.CommChannel.IsConnected = false;
                    Proxy.CommChannel.IsConnected = false;
                }

                throw new Exception($"AggregateException - {ex.Message}\r\n {ex.StackTrace}\r\n" +
                    $"{ex.InnerException?.Message}", ex.InnerException);
            }
            catch (Exception ex)
            {
                throw new Exception($"Decoding Exception - {ex.Message}\r\n {ex.StackTrace}", ex.InnerException);
            }

            if (!hasHandled)
            {
                return null;
            }

            try
            {
                // The keys are copied first because the loop below removes and re-adds entries,
                // and changing a Dictionary while enumerating its own Keys throws.
                var keys = new List<string>();
                foreach(var k in readings.Keys)
                {
                    keys.Add(k);
                }

                foreach(var k in keys)
                {
                    var vals = readings[k];
                    string popsu = string.Empty;
                    string name = k;
                    if (!string.IsNullOrEmpty(popsu))
                    {
                        name = String.Format("{0}-{1}", k, popsu);
                    }
                    else
                    {
                        name = k;
                    }

                    for(int i = 0; i < vals.Count; i ++)
                    {
                        // The conversion id uses dashes, for example ID "G1", key "S3", index 0
                        // gives "G1-S3-0". HandleReadingLocal builds the point id as "G1.S3.0"
                        // instead.
                        string pid = $"{ID}-{name}-{i}";
                        MeasuredValue dv = vals[i];
                        // ConvertValue receives dv by ref and may replace it, so the result is
                        // written back into the list.
                        ConvertValue(pid, ref dv);
                        vals[i] = dv;
                    }
                    
                    readings.Remove(k);
                    readings.Add(name,vals);
                }

                HandleReadingLocal(readings);
            }
            catch (Exception ex)
            {
                throw new Exception($"Data preparing Exception - {ex.Message}\r\n {ex.StackTrace}", ex.InnerException);
            }

            return readings;
        }

        public override void ReadDeviceMeta()
        {
            // The base metadata is read first so these description attributes overwrite whatever
            // it set.
            base.ReadDeviceMeta();
            
            this.Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            this.Meta.UpdateDescAttr("Family", "Layer N");
            this.Meta.UpdateDescAttr("Model", Settings.Model);
        }

        protected override Dictionary<string, Dictionary<string, string>> QueryConnectedDevicesMeta()
        {
            if (!_isAuthenticated) return null;
            HttpClient httpClient = new HttpClient();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                   SecurityProtocolType.Tls11 |
                                   SecurityProtocolType.Tls12;
            string port = (Settings.CommParams as
               TCPCommParams).Port.ToString();
            string url = _urlheader + "://" + Settings.CommParams.DeviceAddress +
                ":" + port + "/omegawebapi";

            var reqBody = new { FAPIVER = "1.0.0", FAPIMSG = "getalldevice", FAUTH = "", Reserved = "" };
            httpClient.DefaultRequestHeaders.ExpectContinue = false;
            httpClient.DefaultRequestHeaders.Add("FAPI", "getalldevice");
            httpClient.DefaultRequestHeaders.Add("FAUTH", Utils.GetFitiAuth("getalldevice", _privateKey));
            httpClient.DefaultRequestHeaders.Add("SessionIdentity", _cookie);

            try
            {
                byte[] byteData = httpClient.PostAsJsonAsync(url, reqBody).Result.Content.ReadAsByteArrayAsync().Result;
                // ISO-8859-1 maps every byte to exactly one character, so decoding never fails on
                // byte sequences that are not valid UTF-8.
                string encodedString = Encoding.GetEncoding("iso-8859-1").GetString(byteData);
                
                dynamic readingRes = Newtonsoft.Json.JsonConvert.DeserializeObject(encodedString);
                if (readingRes.result.ToString() != "R0") return null;
                PeldenorDeviceLogger.Instance.Debug("QueryConnectedDevicesMeta\r\n" + encodedString);
                this.DecodeDeviceStatus(readingRes.data);
            }
            catch (AggregateException ex)
            { 
                if ((ex?.InnerException?.InnerException as WebException)?.Status == WebExceptionStatus.ConnectFailure)
                {
                    _commProxy.CommChannel.IsConnected = false;
                    Proxy.CommChannel.IsConnected = false;
                }

                throw new Exception($"AggregateException - {ex.Message}\r\n {ex.StackTrace}", ex.InnerException);
            }
            catch (Exception ex)
            { 
                throw new Exception(ex.Message, ex.InnerException);
            }

            // Returns the per-device attribute map as it stands after DecodeDeviceStatus.
            // HandleReadingLocal also reads its "Status" entries.
            return _internalEndDeviceMeta;
        }

        /// <summary>
        /// Builds or replaces one MeasurePointExt per reading, keyed "{ID}.{source}.{index}", and
        /// records the channel count. It does nothing on null input.
        /// </summary>
        protected void HandleReadingLocal(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (readings == null) {
                return;
            }
            // This counts source keys, not individual channels. Two sources with three values each
            // give 2.
            _deviceStates.ConnectedDeviceChannels = readings.Count;
            foreach (var key in readings.Keys) {
                for (int i = 0; i < readings[key].Count; i++) {
                    MeasuredValue mp = readings[key][i];
                    if(mp.Meta.IsGlobalDefinedMeasurement)
                    {
                        mp.Value = Peldenor.Sensor.Utils.MeasurementUtil.Instance.ConvertToStandard(mp.Value, mp.Meta.Type, mp.Meta.Units, true);
                    }

                    // Sources with no status entry count as online. A status of "0", or a missing
                    // "Status" attribute (FirstOrDefault then yields a null Value), turns the
                    // value into NaN.
                    string mstate = "1";
                    if(_internalEndDeviceMeta.ContainsKey(key))
                    {
                        mstate = _internalEndDeviceMeta[key].FirstOrDefault(o => o.Key == "Status").Value;
                    }

                    if(mstate == "0" || mstate == null)
                    {
                        mp.Value = float.NaN;
                    }
                    var m_id = $"{ID}.{key}.{i}";
                    string sid = key;
                    string chName = string.Empty;
                    // Configured channel names override the default, so index 2 without a
                    // configured name becomes "Channel2".
                    if(_channelNames.ContainsKey(sid) &&
                        _channelNames[sid].ContainsKey(i))
                    {
                        chName = _channelNames[sid][i];
                    }
                    else
                    {
                        chName = string.Format("Channel{0}", i);
                    }

                    var measurementObj = new MeasurePointExt
                    {
                        Device = ID,
                        Alias = chName,
                        Source = sid,
                        Channel = i.ToString(),
                        Enabled = true,
                        AllowTypeUpdate = false,
                        Unit = readings[key][i].Meta.Units,
                        Type = readings[key][i].Meta.Type,
                        Alarmed = false,
                        AllowSelect = false
                    };
                    
                    if(Settings.AlarmSettings.AlarmDefs != null && 
                        Settings.AlarmSettings.AlarmDefs.ContainsKey(m_id))
                    {
                        measurementObj.Alarmed = true;
                    }

                    // Existing points are replaced outright, so any Type or Unit that
                    // GetMeasurePoints applied from a conversion is reset to the device's own
                    // until the next GetMeasurePoints call.
                    if (!_measurementPoints.ContainsKey(m_id))
                    {
                        _measurementPoints.Add(m_id, measurementObj);
                    }
                    else
                    {
                        _measurementPoints[m_id] = measurementObj;
                    }
                }
            }
        }

        public override List<MeasurePointExt> GetMeasurePoints()
        {
            // Alarmed is cleared and then recomputed on every call, so removing an alarm
            // definition takes effect here without a new reading.
            foreach (var key in _measurementPoints.Keys) {
                _measurementPoints[key].Alarmed = false;
                if(Settings.AlarmSettings.AlarmDefs != null && 
                    Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                {
                    _measurementPoints[key].Alarmed = true;
                    var alarmKey = _measurementPoints[key].ToSensorAlarmKeyString();
                    // AlarmStatus is the value of the first Alarms entry whose key matches the
                    // point's alarm key string, or null when nothing matches or Alarms is null.
                    _measurementPoints[key].AlarmStatus = Alarms?.Where(
                        qq => qq.Key.Equals(alarmKey)).Select(
                        ss => ss.Value).FirstOrDefault();
                }

                //Check for alias and other conversion settings
                ValueConversion conversion =
                       GetValueConversion(_measurementPoints[key].Device,
                       _measurementPoints[key].Source,
                       _measurementPoints[key].Channel);
                  
                // Only an enabled conversion overrides the reported Type and Unit. A disabled one
                // leaves the device values in place.
                if (conversion != null && conversion.Enabled)
                {
                    _measurementPoints[key].Type = conversion.Type;
                        
                    _measurementPoints[key].Unit = conversion.Unit;
                    
                }
            }
            return _measurementPoints.Values.ToList(); ;
        }

        public override bool CheckDeviceAuthentication()
        {
            if (_isAuthenticated) return true;
            // After _tryCount passes 3, no further automatic login is attempted. A successful call
            // returns early and does not change the count.
            if (_tryCount > 3) return false;
            if(_deviceStates.Locked)
            {
                return false;
            }
            _isAuthenticated = Login();
            // Online means the login succeeded and the channel is connected. Anything else sets
            // Locked, which blocks the automatic retries above until SetRuntimeParams logs in with
            // new credentials.
            _authenticatedOnline = _commProxy.CommChannel.IsConnected && _isAuthenticated;
            _deviceStates.Locked = !_authenticatedOnline;
            _tryCount += 1;
            return _isAuthenticated;
        }

        public override bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            // New credentials are only used while not authenticated online. Otherwise the call
            // falls through to interval handling, and the credentials are ignored.
            if(!_authenticatedOnline && !string.IsNullOrEmpty(param.DeviceUserName)
                && !string.IsNullOrEmpty(param.DevicePassword))
            {
                Settings.Credential.User = param.DeviceUserName;
                _password = param.DevicePassword;
                _isAuthenticated = Login();
                _authenticatedOnline = _commProxy.CommChannel.IsConnected && _isAuthenticated;
                _deviceStates.Locked = !_authenticatedOnline;
                if (_isAuthenticated)
                {
                    // Only a successful login persists the credentials. The password is stored
                    // encrypted with PasswordKey, and the plain copy is then cleared.
                    Settings.Credential.Password = PeldenorLicenseManager.EncryptString(_password, PasswordKey);
                    Settings.Save();
                    _password = string.Empty;
                    return true;
                }
                // The user name was already written to Settings, but Save is not called here.
                return false;
            }
            else
            {
                // Intervals are floored at 5, and then MetaInterval is forced to equal
                // PullInterval. For example, PullInterval 3 sets both to 5, and PullInterval 10
                // with MetaInterval 60 gives MetaInterval 10.
                if(param.PullInterval < 5)
                {
                    param.PullInterval = param.MetaInterval = 5;
                }

                // If not matching pull interval, get some slower
                if (param.PullInterval != param.MetaInterval)
                    param.MetaInterval = param.PullInterval;

                return base.SetRuntimeParams(param);
            }
        }
    }
}
