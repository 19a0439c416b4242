/*
 * Keeps the host-side image of a wireless sensor that reports on its own as text register values,
 * and turns those reports into device state, metadata, saved settings and measurement events.
 * UpdateDevice merges each report into _deviceEntries; every report refreshes state, sequence
 * number 6 also retimes the offline timer and rebuilds meta and settings, and 6 or more publishes
 * readings. Changes requested by the host are not sent directly but queued in
 * _changedDeviceEntries, which GetUpdatedParameters drains into a reply string for the device. A
 * timer on the report period counts missed reports and marks the device Offline, sharing its
 * counter and the status with UpdateMeasurements under _syncObj.
 */
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;

namespace Peldenor.Sensor
{
    public class PassiveDevice : SensingDevice
    {
        /// <summary>
        /// Latest value of each register the device has reported, as raw text; later reports
        /// overwrite earlier values key by key and nothing is removed.
        /// </summary>
        Dictionary<PassiveDeviceRegisters, string> _deviceEntries = null;
        /// <summary>
        /// Register values queued for sending to the device; each key holds only the newest
        /// requested value, and GetUpdatedParameters empties it.
        /// </summary>
        Dictionary<PassiveDeviceRegisters, string> _changedDeviceEntries = null;
        /// <summary>
        /// Created in the constructor but started only when a sequence-6 report carries PERIOD;
        /// each tick stands for one report period without readings.
        /// </summary>
        Timer _timer = null;
        int _offline_attempts = 0;
        /// <summary>
        /// Lock shared by the timer callback and UpdateMeasurements around _offline_attempts and
        /// the status.
        /// </summary>
        object _syncObj = null;
        bool measurementMetaUpdated = false;
        bool _pendingUpdate = false;
        /// <summary>
        /// Number of readings found by the last UpdateMeasurements; UpdateDeviceState runs before
        /// it in UpdateDevice, so it sees the previous report's count.
        /// </summary>
        int _totalReadings = 0;
        /// <summary>
        /// Counts firmware-update requests added by GetUpdatedParameters, which stops adding them
        /// at three.
        /// </summary>
        public int UpgradeAttempts { get; set; }
        public bool Registered { get; set; }
        public Dictionary<PassiveDeviceRegisters, string> DeviceEntries
        {
            get
            {
                return _deviceEntries;
            }
        }
        /// <summary>
        /// True while changes are queued, even if the flag was cleared; the flag alone decides only
        /// when the queue is empty.
        /// </summary>
        public bool PendingUpdate
        {
            get
            {
                if (_changedDeviceEntries != null && _changedDeviceEntries.Count > 0)
                {
                    return true;
                }
                return _pendingUpdate;
            }
            set
            {
                _pendingUpdate = value;
            }
        }
        /// <summary>
        /// Sets placeholder state and settings for a device not yet heard from, so status queries
        /// work before the first report; the timer handler is attached but the timer stays stopped.
        /// </summary>
        public PassiveDevice()
        {
            Meta = new DeviceDescripter();
            _deviceEntries = new Dictionary<PassiveDeviceRegisters, string>();
            Settings = new DeviceSettings();
            Settings.AlarmSettings = new DeviceAlarmSetting();
            Settings.DevicePullDefs = new DevicePullDefinition();
            Settings.CommParams = new CommParams();
            Settings.RuntimeParams = new DeviceRuntimeParams();
            Settings.RuntimeParams.IsPassiveDevice = true;
            Settings.Protocol = ProtocolType.DataReceiver;
            _changedDeviceEntries = new Dictionary<PassiveDeviceRegisters, string>();
            _deviceStates.Family = "Wireless";
            _deviceStates.PassiveDevice = true;
            _deviceStates.Model = "wSeries";
            _deviceStates.Protocol = "DataReceiver";
            _deviceStates.Rssi = "50%";
            _deviceStates.SuccessRate = "100%";
            LastMeasurements = new Dictionary<string, List<MeasuredValue>>();
            UpgradeAttempts = 0;
            Registered = false;
            _syncObj = new object();
            _timer = new Timer();
            _timer.Elapsed += _timer_Elapsed;
        }
        /// <summary>
        /// Runs on a thread-pool thread for each elapsed period; UpdateMeasurements resets the
        /// counter whenever a report with a high enough sequence number arrives.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_syncObj)
            {
                _offline_attempts++;
                // Seconds since the last reset; e.g. with a 30 s period the third tick gives 3 ×
                // 30000 / 1000 = 90.
                int off_time = (int)(_offline_attempts * _timer.Interval / 1000);
                // Both conditions are needed, so a short period needs more than three ticks: a 10
                // s period first qualifies on the sixth tick (60 s). The count restarts after
                // marking Offline, so the status is set again only after another full window.
                if (_offline_attempts >= 3 && off_time >= 60)
                {
                    _deviceStates.Status = DeviceStatus.Offline.ToString();
                    _offline_attempts = 0;
                }
            }
        }
        /// <summary>
        /// Builds one MeasuredValue per READING register present, raises the measurement event,
        /// then replaces LastMeasurements and re-derives meta, channel count and alarms from it.
        /// </summary>
        public void UpdateMeasurements(bool updatePullDefs = false)
        {
            DateTime dateTime = DateTime.UtcNow;
            var measurements = new Dictionary<string, List<MeasuredValue>>();
            // An arriving report proves the device is alive, so the counter and status are reset
            // under the same lock the timer uses.
            lock (_syncObj)
            {
                _offline_attempts = 0;
                _deviceStates.Status = DeviceStatus.Active.ToString();
            }
            var registers = new PassiveDeviceRegisters[]{PassiveDeviceRegisters.READING1,
            PassiveDeviceRegisters.READING2,
            PassiveDeviceRegisters.READING3,
            PassiveDeviceRegisters.READING4};

            _totalReadings = 0;
            for (int i = 0; i < registers.Length; i++)
            {
                // Absent readings are skipped but keep their slot index, so with READING2 missing
                // the keys are "0", "2" and "3".
                if (_deviceEntries.ContainsKey(registers[i]))
                {
                    // A reading is a number, optionally followed by a space and a unit code that
                    // MeasurementUtil turns into type and units.
                    var values = _deviceEntries[registers[i]].Split(new char[] { ' ' });
                    var mesVals = new List<MeasuredValue>();
                    var mesVal = new MeasuredValue();
                    // Parsed with the invariant culture, so a dot is the decimal separator; text
                    // that is not a number throws FormatException to the caller.
                    mesVal.Value = float.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    if (values.Length > 1)
                    {
                        mesVal.Meta = MeasurementUtil.Instance.GetMeasurementMeta(values[1]);
                    }
                    else
                    {
                        mesVal.Meta = new MeasurementMeta { Type = "Unknow", Units = " " };
                    }
                    mesVal.Timestamp = dateTime.Ticks;
                    GetUniformedValue(ref mesVal);
                    mesVals.Add(mesVal);
                    // Keyed by slot index as text, not by register name; GetMeasurePoints and
                    // SetMeasureUnit use these keys as channel names.
                    measurements.Add(i.ToString(), mesVals);
                    _totalReadings++;
                    // Each call with the flag set appends descriptors to the existing request list
                    // without clearing it.
                    if (updatePullDefs)
                    {
                        Settings.DevicePullDefs.RegisterRequestList.Add(new RegisterDescripter() { Name = i.ToString(), Unit = mesVals[0].Meta.Units.ToString() });
                    }
                }
            }

            // The event is skipped when no reading was present, but LastMeasurements is still
            // replaced below, possibly with an empty set.
            if (_totalReadings > 0)
            {
                TriggerMeasurementEvent(measurements);
            }
            LastMeasurements = ObjectUtil.Clone<Dictionary<string, List<MeasuredValue>>>(measurements);
            {
                // Meta update, channel count and alarm test run on every call, even when no
                // reading was found.
                var metas = GetMeasurementMetaFromReadings(LastMeasurements);
                TriggerMeasurementMetaUpdate(metas);
                measurementMetaUpdated = true;

                _deviceStates.ConnectedDeviceChannels = _totalReadings;
                TestAlarms(LastMeasurements);
            }
        }
        /// <summary>
        /// Entry point for each report: merges its registers, then acts by sequence number. Reports
        /// below 6 only refresh state; 6 retimes the offline timer and rebuilds and saves meta and
        /// settings; 6 and above publish readings.
        /// </summary>
        public void UpdateDevice(Dictionary<PassiveDeviceRegisters, string> deviceEntries, bool init)
        {
            // Upsert per key, so registers absent from this report keep their earlier values.
            foreach (var key in deviceEntries.Keys)
            {
                if (_deviceEntries.ContainsKey(key))
                {
                    _deviceEntries[key] = deviceEntries[key];
                }
                else
                {
                    _deviceEntries.Add(key, deviceEntries[key]);
                }
            }

            if (init)
            {
                _deviceStates.ConnectedTime = DateTime.UtcNow.ToString("o");
            }
            // MAC must have been reported at least once or the lookup throws KeyNotFoundException;
            // SEQ_NUM is read from this report itself and must be in it.
            ID = _deviceEntries[PassiveDeviceRegisters.MAC];

            var sequence = int.Parse(deviceEntries[PassiveDeviceRegisters.SEQ_NUM], NumberStyles.Any, CultureInfo.InvariantCulture);
            // State is refreshed on every report, before any sequence check.
            UpdateDeviceState(sequence);
            if (sequence == 6)
            {
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.PERIOD))
                {
                    // PERIOD is in seconds and the timer takes milliseconds; e.g. "30" gives
                    // 30000. This parse uses the current culture, unlike the others.
                    var poll = int.Parse(_deviceEntries[PassiveDeviceRegisters.PERIOD]) * 1000;
                    // The timer restarts only when the period changes, so repeated sequence-6
                    // reports with the same period do not reset its elapsed time.
                    if (poll != _timer.Interval)
                    {
                        if (_timer.Enabled)
                        {
                            _timer.Stop();
                        }
                        _timer.Interval = poll;
                        _timer.Start();
                    }
                }
                // UpdateMeta must run before UpdateDeviceSettings, which copies the Model it sets.
                UpdateMeta();
                UpdateDeviceSettings();
                Settings.Save();
            }
            if (sequence >= 6)
            {
                UpdateMeasurements();
            }
        }
        /// <summary>
        /// Rebuilds descriptive attributes from the entries and raises a meta event; VERSION and
        /// DEVICE_ID must be present or the lookup throws.
        /// </summary>
        void UpdateMeta()
        {
            SetMeta("Family", "Wireless");

            string deviceType = string.Empty;
            if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.DEVICE_TYPE))
            {
                deviceType = _deviceEntries[PassiveDeviceRegisters.DEVICE_TYPE];
            }

            // Unknown or absent device types fall back to "wSeries"; e.g. type "9" gives "wTP".
            if (_wSeriesTypes.ContainsKey(deviceType))
            {
                SetMeta("Model", _wSeriesTypes[deviceType]);
            }
            else
            {
                SetMeta("Model", "wSeries");
            }
            SetMeta("Firmware", _deviceEntries[PassiveDeviceRegisters.VERSION]);
            SetMeta("Manufacturer", "Peldenor");
            SetMeta("Name", _deviceEntries[PassiveDeviceRegisters.DEVICE_ID]);

            // The event carries only this device's attributes, keyed by ID.
            var metas = new Dictionary<string, Dictionary<string, string>>();
            metas.Add(ID, Meta.DescriptiveAttr);
            TriggerMetaUpdatedEvent(metas);
        }
        /// <summary>
        /// Copies the reported configuration into Settings only once a device name is known, from
        /// DEVICE_ID or SetRuntimeParams; until then Settings keep their earlier values.
        /// </summary>
        void UpdateDeviceSettings()
        {
            if (_deviceStates.DeviceName != null)
            {
                // The device's report period becomes the pull interval, in seconds as reported.
                Settings.RuntimeParams.PullInterval = int.Parse(_deviceEntries[PassiveDeviceRegisters.PERIOD], NumberStyles.Any, CultureInfo.InvariantCulture);
                Settings.RuntimeParams.IsPassiveDevice = true;
                Settings.RuntimeParams.DeviceRuntimeName = _deviceStates.DeviceName;

                // Colons become dashes, e.g. "AA:BB:CC" becomes "AA-BB-CC"; GetDeviceID returns
                // this form.
                Settings.CommParams.DeviceAddress = _deviceEntries[PassiveDeviceRegisters.MAC].Replace(':', '-');
                Settings.CommParams.EndPointAddress = 0;
                Settings.DeviceName = _deviceStates.DeviceName;
                Settings.Family = "Wireless";
                Settings.Model = Meta.DescriptiveAttr["Model"];
                Settings.Protocol = ProtocolType.DataReceiver;
                // The whole register set is saved as JSON key/value pairs with the settings.
                Settings.AdditionalSettings = JsonUtil.ToJsonString<List<KeyValuePair<PassiveDeviceRegisters, string>>>(_deviceEntries.ToList());
            }
        }
        /// <summary>
        /// Copies whichever optional registers are present into the published state. Any exception,
        /// such as from an unparsable BATTERY_LEVEL, is swallowed, and the fields after it stay
        /// unchanged for this report.
        /// </summary>
        void UpdateDeviceState(int seq)
        {
            try
            {
                _deviceStates.ConnectedDeviceChannels = _totalReadings;
                _deviceStates.LastReadTime = DateTime.UtcNow.ToString("o");
                _deviceStates.Status = DeviceStatus.Active.ToString();
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.BATTERY_LEVEL))
                {
                    _deviceStates.BatteryLevel = float.Parse(_deviceEntries[PassiveDeviceRegisters.BATTERY_LEVEL], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.RSSI))
                {
                    _deviceStates.Rssi = _deviceEntries[PassiveDeviceRegisters.RSSI];
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.SUCCESS_RATE))
                {
                    _deviceStates.SuccessRate = _deviceEntries[PassiveDeviceRegisters.SUCCESS_RATE];
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.VERSION))
                {
                    _deviceStates.Firmware = _deviceEntries[PassiveDeviceRegisters.VERSION];
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.POWER))
                {
                    // POWER "0" sets Battery to true; any other value sets it false.
                    _deviceStates.Battery = _deviceEntries[PassiveDeviceRegisters.POWER] == "0" ? true : false;
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.MAC))
                {
                    _deviceStates.DeviceID = _deviceEntries[PassiveDeviceRegisters.MAC];
                }
                if (_deviceEntries.ContainsKey(PassiveDeviceRegisters.DEVICE_ID))
                {
                    _deviceStates.DeviceName = _deviceEntries[PassiveDeviceRegisters.DEVICE_ID];
                }
                // Family and Model follow the meta attributes once they exist; until then the
                // constructor defaults stay.
                if (Meta.DescriptiveAttr.ContainsKey("Family"))
                {
                    _deviceStates.Family = Meta.DescriptiveAttr["Family"];

                }
                if (Meta.DescriptiveAttr.ContainsKey("Model"))
                {
                    _deviceStates.Model = Meta.DescriptiveAttr["Model"];
                }

                // On every fifth sequence number (0, 5, 10, …) battery, signal and success rate
                // are pushed into the meta attributes and ReadDeviceMeta is called.
                if (seq % 5 == 0)
                {
                    SetMeta("BatteryLevel", _deviceStates.BatteryLevel.ToString());
                    SetMeta("SignalStrength", _deviceStates.Rssi);
                    SetMeta("SuccessRate", _deviceStates.SuccessRate);
                    ReadDeviceMeta();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Adds or replaces one descriptive attribute, creating Meta first if it is null.
        /// </summary>
        public void SetMeta(string name, string value)
        {
            if (Meta == null)
            {
                Meta = new DeviceDescripter();
            }
            if (Meta.DescriptiveAttr.ContainsKey(name))
            {
                Meta.DescriptiveAttr[name] = value;
            }
            else
            {
                Meta.DescriptiveAttr.Add(name, value);
            }
        }
        /// <summary>
        /// Builds one measure point per LastMeasurements key, all on channel "0", with the slot
        /// index as both alias and source.
        /// </summary>
        public override List<MeasurePointExt> GetMeasurePoints()
        {
            var measurePoints = new List<MeasurePointExt>();
            foreach (var m in LastMeasurements.Keys)
            {
                // UpdateMeasurements puts one value in each list, so this picks that reading.
                var reading = LastMeasurements[m].FirstOrDefault();
                var measurePoint = new MeasurePointExt()
                {
                    Device = ID,
                    Alias = m,
                    Source = m,
                    Channel = "0",
                    AllowTypeUpdate = true,
                    Enabled = true,
                    Alarmed = false,
                    Type = reading.Meta.Type,
                    Unit = reading.Meta.Units
                };

                // Temperature units come from the device's TEMP_UNIT register, not the reading:
                // "0" means Celsius and anything else Fahrenheit; the register must be present or
                // the lookup throws.
                if (reading.Meta.Type == "Temperature")
                {
                    if (_deviceEntries[PassiveDeviceRegisters.TEMP_UNIT] == "0")
                    {
                        measurePoint.Unit = "Celsius";
                    }
                    else
                    {
                        measurePoint.Unit = "Fahrenheit";
                    }
                }
                else
                {
                    measurePoint.Unit = reading.Meta.Units.ToString();
                }

                // Alarm definitions are keyed "ID.source.0", e.g. "dev1.2.0", while the status is
                // looked up in Alarms under "ID+source+channel", e.g. "dev1+2+0".
                string key = String.Format("{0}.{1}.{2}", ID, measurePoint.Source, 0);

                // Alarmed is set only when a definition exists for this point; AlarmStatus stays
                // at its default when Alarms is null or has no matching entry.
                if (Settings.AlarmSettings != null
                    && Settings.AlarmSettings.AlarmDefs != null
                    && Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                {
                    measurePoint.Alarmed = true;
                    measurePoint.AlarmStatus = Alarms?.Where(qq => qq.Key.Equals("" + ID + "+" + measurePoint.Source + "+" + measurePoint.Channel + "")).Select(ss => ss.Value)?.FirstOrDefault();
                }
                measurePoints.Add(measurePoint);
            }
            return measurePoints;
        }

        /// <summary>
        /// Prefers the dashed address stored in CommParams; ID, the MAC as reported, is used when
        /// settings or comm params are null.
        /// </summary>
        protected override string GetDeviceID()
        {
            if (Settings != null && Settings.CommParams != null)
            {
                return Settings.CommParams.DeviceAddress;
            }
            return ID;
        }
        /// <summary>
        /// Queues period and name changes for the device and saves the host-side runtime params;
        /// returns false only for an invalid new name.
        /// </summary>
        public override bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            if (param.PullInterval != Settings.RuntimeParams.PullInterval)
            {
                var pull = param.PullInterval;
                // A zero interval is sent to the device as 5, while Settings keep the value as
                // given.
                pull = pull == 0 ? 5 : pull;
                _changedDeviceEntries[PassiveDeviceRegisters.PERIOD] = pull.ToString();
            }

            if (!string.IsNullOrEmpty(param.DeviceRuntimeName))
            {
                if (param.DeviceRuntimeName != Settings.RuntimeParams.DeviceRuntimeName)
                {
                    // TrimEnd with no characters strips trailing white space before validation.
                    var name = param.DeviceRuntimeName.TrimEnd(new char[] { });
                    // Rejection returns before PullInterval and EnableAlarm are saved, but a
                    // period change queued above stays queued.
                    if (!ValidateDeviceName(name))
                    {
                        return false;
                    }
                    // The device gets the trimmed name, while Settings and state keep the name as
                    // given.
                    _changedDeviceEntries[PassiveDeviceRegisters.DEVICE_ID] = name;
                    Settings.RuntimeParams.DeviceRuntimeName = param.DeviceRuntimeName;
                    _deviceStates.DeviceName = param.DeviceRuntimeName;
                }
            }
            Settings.RuntimeParams.PullInterval = param.PullInterval;
            Settings.RuntimeParams.EnableAlarm = param.EnableAlarm;
            Settings.Save();
            return true;
        }
        /// <summary>
        /// Accepts one or more ASCII letters, digits or hyphens; e.g. "Tank-01" passes, while "Tank
        /// 01" and an empty string fail.
        /// </summary>
        bool ValidateDeviceName(string name)
        {
            var regex = new Regex("^[a-zA-Z0-9-]+$");
            return regex.IsMatch(name);
        }
        /// <summary>
        /// Builds the reply that carries queued changes to the device: "&lt;seq&gt;:COMMAND:"
        /// followed by "name=value&amp;" for each change, using the device's own parameter names.
        /// E.g. seq "7" with a period of 30 queued gives "7:COMMAND:wakeup_period=30&amp;".
        /// </summary>
        public string GetUpdatedParameters(string seq_num, string firmware)
        {
            StringBuilder response = new StringBuilder();
            response.Append(seq_num).Append(":COMMAND:");
            int index = 0;
            foreach (var key in _changedDeviceEntries.Keys)
            {
                // Registers without an explicit name below are sent as their enum name in lower
                // case.
                var value = key.ToString().ToLower();
                switch (key)
                {
                    case PassiveDeviceRegisters.PERIOD:
                        value = "wakeup_period";
                        break;
                    case PassiveDeviceRegisters.DEVICE_ID:
                        value = "deviceID";
                        break;
                    case PassiveDeviceRegisters.OFFSET1:
                        value = "fOffset1";
                        break;
                    case PassiveDeviceRegisters.OFFSET2:
                        value = "fOffset2";
                        break;
                    case PassiveDeviceRegisters.OFFSET3:
                        value = "fOffset3";
                        break;
                    case PassiveDeviceRegisters.OFFSET4:
                        value = "fOffset4";
                        break;
                    case PassiveDeviceRegisters.SCALE1:
                        value = "fScale1";
                        break;
                    case PassiveDeviceRegisters.SCALE2:
                        value = "fScale2";
                        break;
                    case PassiveDeviceRegisters.SCALE3:
                        value = "fScale3";
                        break;
                    case PassiveDeviceRegisters.SCALE4:
                        value = "fScale4";
                        break;
                    case PassiveDeviceRegisters.PASSWORD:
                        value = "passphrase";
                        break;
                    case PassiveDeviceRegisters.POWER_SAVE:
                        value = "powersave";
                        break;
                    case PassiveDeviceRegisters.VI_UNIT1:
                        value = "cVIunit1";
                        break;
                    case PassiveDeviceRegisters.VI_UNIT2:
                        value = "cVIunit2";
                        break;
                    case PassiveDeviceRegisters.VI_UNIT3:
                        value = "cVIunit3";
                        break;
                    case PassiveDeviceRegisters.VI_UNIT4:
                        value = "cVIunit4";
                        break;
                    case PassiveDeviceRegisters.TEMP_UNIT:
                        value = "ucTempUnit";
                        break;
                    case PassiveDeviceRegisters.PRESSURE_UNIT:
                        value = "ucPresUnit";
                        break;
                    // Both pressure-unit registers are sent under the same device name.
                    case PassiveDeviceRegisters.PRESSUREUNIT:
                        value = "ucPresUnit";
                        break;
                    case PassiveDeviceRegisters.TC_TYPE1:
                    case PassiveDeviceRegisters.TC_TYPE2:
                    case PassiveDeviceRegisters.VI_TYPE1:
                    case PassiveDeviceRegisters.VI_TYPE2:
                    case PassiveDeviceRegisters.CJ_COMPENSATION:
                    case PassiveDeviceRegisters.UGF:
                    case PassiveDeviceRegisters.WAKEUP_PERIOD:
                    case PassiveDeviceRegisters.STATIC_IP:
                    case PassiveDeviceRegisters.CHANNEL:
                    case PassiveDeviceRegisters.SSID:
                    case PassiveDeviceRegisters.PROTOCOL:
                    case PassiveDeviceRegisters.SERVER_PORT:
                    case PassiveDeviceRegisters.NETMASK:
                    case PassiveDeviceRegisters.SERVER_IP:
                    default:
                        break;
                }
                index++;
                response.Append(string.Format("{0}={1}&", value, _changedDeviceEntries[key]).Trim());
            }
            // The queue is emptied as soon as it is written out, so each change goes into one
            // reply only.
            _changedDeviceEntries.Clear();
            PendingUpdate = false;

            // A non-empty target firmware that differs from VERSION asks the device to update, at
            // most three times per device object, and the reply is returned even with nothing
            // queued. E.g. with the period queued: "7:COMMAND:wakeup_period=30&&update=1&"; after
            // three attempts the bare "7:COMMAND:" is returned. VERSION must be present when
            // firmware is given.
            if (!string.IsNullOrEmpty(firmware) && firmware != _deviceEntries[PassiveDeviceRegisters.VERSION])
            {
                if (UpgradeAttempts < 3)
                {
                    response.Append("&update=1");
                    response.Append("&");
                    UpgradeAttempts++;
                }
                return response.ToString();
            }

            // null tells the caller there is nothing to send.
            if (index == 0)
            {
                return null;
            }
            return response.ToString();
        }
        internal void SetDeviceState(DeviceStatus deviceStatus)
        {
            _deviceStates.Status = deviceStatus.ToString();    
        }
        /// <summary>
        /// Queues thermocouple type (only for sensors 0 and 1 and sensorType above 0), offset and
        /// scale for one sensor, records the same values through SetSensorConfig, and always
        /// returns true.
        /// </summary>
        public bool SetSensor(int sensorType, int sensorID, float offset, float scale)
        {
            if (sensorType > 0)
            {
                if (sensorID == 0)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.TC_TYPE1] = sensorType.ToString();
                }
                if (sensorID == 1)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.TC_TYPE2] = sensorType.ToString();
                }
            }

            // Registers are chosen by enum arithmetic: sensor 1 uses OFFSET1 + 2 for its offset
            // and OFFSET1 + 3 for its scale.
            var offsetReg = (PassiveDeviceRegisters)(PassiveDeviceRegisters.OFFSET1 + sensorID * 2);
            var scaleReg = (PassiveDeviceRegisters)(PassiveDeviceRegisters.OFFSET1 + sensorID * 2 + 1);

            // Formatted with the current culture.
            _changedDeviceEntries[offsetReg] = offset.ToString();
            _changedDeviceEntries[scaleReg] = scale.ToString();

            var configs = new Dictionary<string, SensorConfiguration>();
            configs.Add(sensorID.ToString(), new SensorConfiguration()
            {
                ID = sensorID.ToString(),
                Offset = offset,
                Scale = scale,
                Type = "0",
                SubType = sensorType.ToString()
            });
            SetSensorConfig(null, configs);

            return true;
        }
        /// <summary>
        /// Reads offset and scale with the same enum arithmetic as SetSensor and returns them with
        /// SENSOR_TC as a hand-built JSON object, e.g. {"offset":"0", "scale":"1", "type":"2"}; a
        /// missing register throws.
        /// </summary>
        public string GetSensor(int sensorID)
        {
            var offset = _deviceEntries[(PassiveDeviceRegisters.OFFSET1 + sensorID * 2)];
            var scale = _deviceEntries[(PassiveDeviceRegisters.OFFSET1 + sensorID * 2 + 1)];
            var type = _deviceEntries[PassiveDeviceRegisters.SENSOR_TC];

            string config = string.Format("\"offset\":\"{0}\", \"scale\":\"{1}\", \"type\":\"{2}\"", offset, scale, type);
            return "{" + config + "}";
        }
        /// <summary>
        /// Parses the JSON config and queues only the fields that differ from what the device
        /// reported.
        /// </summary>
        public override bool SetAdditionalDeviceConfig(string config)
        {
            var settings = JsonUtil.ParseJsonString<WWEDConfigurableSettings>(config);
            return SaveConfig(settings);
        }
        /// <summary>
        /// Returns the reported configuration, as read by GetConfig, as JSON.
        /// </summary>
        public override string GetAdditionalDeviceConfig()
        {
            var settings = GetConfig();
            return JsonUtil.ToJsonString<WWEDConfigurableSettings>(settings);
        }
        /// <summary>
        /// channel is a LastMeasurements key; only temperature channels queue a change, "celsius"
        /// in any case giving "0" and any other unit "1". Unknown channels and other types are
        /// ignored, and true is returned either way.
        /// </summary>
        public override bool SetMeasureUnit(string name, string channel, string unit)
        {
            if (LastMeasurements.ContainsKey(channel))
            {
                var meta = LastMeasurements[channel].First().Meta;
                string units = "0";
                switch (meta.Type)
                {
                    case "Temperature":
                        if (unit.ToLower() == "celsius")
                        {
                            units = "0";
                        }
                        else
                        {
                            units = "1";
                        }
                        _changedDeviceEntries[PassiveDeviceRegisters.TEMP_UNIT] = units;
                        break;
                    case "Pressure":
                    default:
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Compares each setting with the reported register and queues only differences; every
        /// compared register must already be in _deviceEntries or the lookup throws.
        /// </summary>
        bool SaveConfig(WWEDConfigurableSettings settings)
        {
            if (_deviceEntries[PassiveDeviceRegisters.SERVER_PORT] != settings.Port)
            {
                _changedDeviceEntries[PassiveDeviceRegisters.SERVER_PORT] = settings.Port;
            }
            if (_deviceEntries[PassiveDeviceRegisters.PROTOCOL] != settings.Protocol)
            {
                _changedDeviceEntries[PassiveDeviceRegisters.PROTOCOL] = settings.Protocol;
            }
            if (_deviceEntries[PassiveDeviceRegisters.OTA_PORT] != settings.FirmwarePort)
            {
                _changedDeviceEntries[PassiveDeviceRegisters.OTA_PORT] = settings.FirmwarePort;
            }
            if (_deviceEntries[PassiveDeviceRegisters.SERVER_IP] != settings.Server)
            {
                _changedDeviceEntries[PassiveDeviceRegisters.SERVER_IP] = settings.Server;
            }
            // Wi-Fi credentials are queued only when WPS is false.
            if (!settings.WPS)
            {
                if (_deviceEntries[PassiveDeviceRegisters.PASSWORD] != settings.SecurityKey)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.PASSWORD] = settings.SecurityKey;
                }
                if (_deviceEntries[PassiveDeviceRegisters.AUTHENTICATION] != settings.SecurityType.ToString())
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.AUTHENTICATION] = settings.SecurityType.ToString();
                }
                if (_deviceEntries[PassiveDeviceRegisters.SSID] != settings.SSID)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.SSID] = settings.SSID;
                }
            }

            // The device holds DHCP as "1" or "0", so the flag is converted before comparing.
            if (_deviceEntries[PassiveDeviceRegisters.DHCP] != (settings.DHCP == true ? "1" : "0"))
            {
                _changedDeviceEntries[PassiveDeviceRegisters.DHCP] = settings.DHCP == true ? "1" : "0";
            }
            // Static address fields are queued only when DHCP is off.
            if (!settings.DHCP)
            {
                if (_deviceEntries[PassiveDeviceRegisters.GATEWAY] != settings.Gateway)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.GATEWAY] = settings.Gateway;
                }
                if (_deviceEntries[PassiveDeviceRegisters.STATIC_IP] != settings.IPAddress)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.STATIC_IP] = settings.IPAddress;
                }
                if (_deviceEntries[PassiveDeviceRegisters.NETMASK] != settings.Netmask)
                {
                    _changedDeviceEntries[PassiveDeviceRegisters.NETMASK] = settings.Netmask;
                }
            }

            return true;
        }
        /// <summary>
        /// Fills settings from the reported registers in order; the first missing or unparsable one
        /// stops the rest, which keep their defaults, and the exception is ignored.
        /// </summary>
        WWEDConfigurableSettings GetConfig()
        {
            var settings = new WWEDConfigurableSettings();
            try
            {
                settings.DHCP = int.Parse(_deviceEntries[PassiveDeviceRegisters.DHCP]) == 1 ? true : false;
                settings.Gateway = _deviceEntries[PassiveDeviceRegisters.GATEWAY];
                settings.IPAddress = _deviceEntries[PassiveDeviceRegisters.STATIC_IP];
                settings.Netmask = _deviceEntries[PassiveDeviceRegisters.NETMASK];
                settings.Port = _deviceEntries[PassiveDeviceRegisters.SERVER_PORT];
                settings.Protocol = _deviceEntries[PassiveDeviceRegisters.PROTOCOL];
                settings.SecurityKey = "";//it's a write-only field, so cannot get from device
                settings.SecurityType = int.Parse(_deviceEntries[PassiveDeviceRegisters.AUTHENTICATION]);
                settings.Server = _deviceEntries[PassiveDeviceRegisters.SERVER_IP];
                settings.SSID = _deviceEntries[PassiveDeviceRegisters.SSID];
                settings.TempUnit = _deviceEntries[PassiveDeviceRegisters.TEMP_UNIT];
                settings.PresUnit = _deviceEntries[PassiveDeviceRegisters.PRESSURE_UNIT];
                settings.FirmwarePort = _deviceEntries[PassiveDeviceRegisters.OTA_PORT];
            }
            catch
            {
                //ignore
            }
            return settings;
        }

        /// <summary>
        /// Maps DEVICE_TYPE text to a model name for UpdateMeta; unlisted types get "wSeries".
        /// </summary>
        private static Dictionary<string, string> _wSeriesTypes = new Dictionary<string, string>() {
            {"1", "wTC"},
            {"2", "wSeries"},
            {"3", "wSeries"},
            {"4", "wSeries"},
            {"5", "wSeries"},
            {"6", "wSeries"},
            {"7", "wSeries"},
            {"8", "wSeries"},
            {"9", "wTP"},
            {"10", "wSeries"},
            {"11", "wSeries"},
            {"12", "wSeries"},
            {"13", "wSeries"},
            {"14", "wSeries"},
            {"15", "wTH"},
            {"49", "WW-ED"}
        };
    }
}
