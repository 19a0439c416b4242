/*
 * Polls a sensor device over a communication proxy on a timer and turns register reads into
 * measurement, meta, status, alarm and exception events. The settings constructor clones the
 * settings, builds the proxy and encoder, sets the initial state and fills the pull table and
 * sensor defaults. Start reads register meta once, publishes measurement meta, runs one pull and
 * starts the timer; each Elapsed tick then runs PullDeviceData. A pull checks the connection,
 * locks a shared proxy, now and then queries end-device meta, reads registers, raises events,
 * tests alarms and stores the readings. Active alarms live in _alarmTracker under
 * "ID+source+channel" keys, while their definitions sit in Settings under "ID.source.channel"; the
 * setter methods change Settings and then call Settings.Save.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    [DataContract]
    public partial class Device : IDevice, IReadWrite, IDisposable
    {
        /// <summary>
        /// Drives the polling loop: each Elapsed event runs PullDeviceData. The interval is in
        /// milliseconds and is set from PullInterval seconds times 1000.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Counts pull cycles since the last meta publish. PullDeviceData uses it to decide when to
        /// query end-device meta, and resets it to 0 once MetaInterval seconds have passed.
        /// </summary>
        private int _timerTriggeredCount = 0;
        /// <summary>
        /// Held by GetMeasurements and by UpdateRegisterDescripter and RemoveRegisterDescripter, so
        /// those two edits of the pull table wait for a read in progress to finish.
        /// </summary>
        private readonly object _syncObj = new object();
        /// <summary>
        /// PullDeviceData holds this around its GetMeasurements call.
        /// </summary>
        private readonly object _readingObj = new object();
        private readonly object _deviceAliasRuntimeObj = new object();
        /// <summary>
        /// A list of device events can be used to track what's going on inside of the device
        /// </summary>
        protected List<IPeldenorEvent> _deviceEvents;

        /// <summary>
        /// Status snapshot returned by GetDeviceState and serialized into status events. SetState
        /// compares its Status string with the new status, so an unchanged status raises no event.
        /// </summary>
        protected DeviceStates _deviceStates;

        /// <summary>
        /// Per-endpoint meta from the previous QueryConnectedDevicesMeta call.
        /// TriggerEndDeviceStatusEvent compares each endpoint's "Status" against it, and SetState
        /// replays it when the device status changes.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _endDeviceMeta;


        /// <summary>
        /// Descriptive attributes of the device. The settings constructor stores an
        /// ObjectUtil.Clone of the meta it is given, and InitMeta writes the Model and Family
        /// attributes into it.
        /// </summary>
        public DeviceDescripter Meta { get; set; }

        /// <summary>
        /// Serialized configuration: pull definitions, alarm definitions, runtime parameters, value
        /// conversions and sensors. Most setters below change it and then call Settings.Save.
        /// </summary>
        [DataMember]
        public DeviceSettings Settings { get; set; }

        /// <summary>
        /// Reading keys seen so far. TriggerMeasurementEvent appends to it, but only while a
        /// measurement handler is attached and that handler did not throw.
        /// </summary>
        [DataMember]
        public List<string> ConnectedDeviceIDs { get; set; }

        /// <summary>
        /// Values read per minute, computed at the end of each pull that returned readings.
        /// </summary>
        private float _measureRate;

        /// <summary>
        /// Passes through to the proxy's LoggingHandler, so the proxy must be assigned before this
        /// property is read or written.
        /// </summary>
        public TransactionLoggingHandler LoggingHandler
        {
            get { return _commProxy.LoggingHandler; }
            set
            {
                _commProxy.LoggingHandler = value;
            }

        }

        protected CommunicationProxy _commProxy { get; set; }

        /// <summary>
        /// Handlers run on whichever thread calls PullDeviceData; for timer ticks that is a
        /// System.Timers thread-pool thread. Most raise sites catch and log handler exceptions.
        /// </summary>
        public event MeasurementHandler OnMeasurementsReceived;
        public event MetaDataHandler OnMetaDataUpdated;
        public event DeviceEventHandler OnDeviceEventReceived;
        public event MeasurementMetaHandler OnMeasurementMetaUpdate;
        public event DeviceAliasHandler OnDeviceAliasChanged;

        /// <summary>
        /// Keyed "ID+source+channel" for readings and "ID.endpoint.Battery" for battery alarms.
        /// Category Alarm marks an active alarm; TestAlarms uses it to choose between the raise
        /// test and the clear test.
        /// </summary>
        private ConcurrentDictionary<string, AlarmStatus> _alarmTracker;
        /// <summary>
        /// Seconds left before a breaching value may raise an alarm, keyed like _alarmTracker.
        /// Alarm seeds it with DelayAlarmSec and subtracts PullInterval on each breaching cycle.
        /// The entry is removed after an alarm or a disalarm.
        /// </summary>
        private ConcurrentDictionary<string, int> _alarmDelayTracker;

        /// <summary>
        /// Copy of the most recent non-empty readings. It is used to detect a change in the set of
        /// keys and by FindLastValue.
        /// </summary>
        public Dictionary<string, List<MeasuredValue>> LastMeasurements { get; set; }
        public float MeasureRate { get { return _measureRate; } }

        private string _id;
        private string _source;
        /// <summary>
        /// Derived from GetDeviceID the first time it is read while empty, then cached. For
        /// example, DeviceAddress "dev" and EndPointAddress 3 give "dev_3". A later change to
        /// CommParams leaves the cached value as it is.
        /// </summary>
        public string ID
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    _id = this.GetDeviceID();
                }
                return _id;
            }

            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// Derived from GetDeviceSource, the endpoint address as text, the first time it is read
        /// while empty. It is cached in the same way as ID.
        /// </summary>
        public string Source
        {
            get
            {
                if (string.IsNullOrEmpty(_source))
                {
                    _source = this.GetDeviceSource();
                }
                return _source;
            }

            set
            {
                _source = value;
            }
        }
        /// <summary>
        /// Reads DeviceName from Settings and falls back to ID when Settings is null. The setter
        /// writes both Settings and the state snapshot, so status events carry the new name.
        /// </summary>
        public string Name
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.DeviceName;
                }
                return ID;
            }

            set
            {
                if (Settings != null)
                {
                    Settings.DeviceName = value;
                }

                if (_deviceStates != null)
                {
                    _deviceStates.DeviceName = value;
                }
            }
        }

        public CommunicationProxy Proxy { get => _commProxy; set => _commProxy = value; }
        public ConcurrentDictionary<string, AlarmStatus> Alarms { get { return this._alarmTracker; } }

        public DeviceMetaProvider MetaProvider { get; set; }

        public IDevice Parent { get; set; }

        /// <summary>
        /// Number of times during general POLL loop Meta should be pulled
        /// </summary>
        public int MetaPullCount
        {
            get
            {
                if (Settings != null)
                {
                    return (int)Math.Floor((decimal)(Settings.RuntimeParams.MetaInterval / Settings.RuntimeParams.PullInterval));
                }
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Set once Start has read register meta. InitDevice moves the state to Ready only while
        /// this is still false.
        /// </summary>
        private bool _metaRead = false;

        /// <summary>
        /// Builds an empty device with no proxy, so Proxy must be assigned before anything that
        /// uses the connection. The timer keeps its default interval until StartTimer sets it.
        /// </summary>
        public Device()
        {
            ConnectedDeviceIDs = new List<string>();
            _deviceStates = new DeviceStates();
            _alarmTracker = new ConcurrentDictionary<string, AlarmStatus>();
            _alarmDelayTracker = new ConcurrentDictionary<string, int>();
            Meta = new DeviceDescripter();
            Settings = new DeviceSettings();
            _timer = new Timer();
            _timer.Elapsed += PullDeviceData;
            _deviceStates.ConnectedTime = DateTime.UtcNow.ToString("o");
        }

        /// <summary>
        /// Wires the device in a fixed order: meta and trackers, then the timer, cloned Settings,
        /// the state snapshot, the proxy, InitDevice and InitMeta. After that it fills a missing
        /// pull table and default sensor entries.
        /// </summary>
        public Device(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
        {
            try
            {
                if (meta == null)
                {
                    this.Meta = new DeviceDescripter();
                }
                else
                {
                    this.Meta = ObjectUtil.Clone(meta);
                }
                _alarmTracker = new ConcurrentDictionary<string, AlarmStatus>();
                _alarmDelayTracker = new ConcurrentDictionary<string, int>();
                _timer = new Timer();
                // Only a positive interval is applied here. A zero interval is replaced by 5
                // seconds later, in StartTimer.
                if (settings.RuntimeParams.PullInterval > 0)
                    _timer.Interval = settings.RuntimeParams.PullInterval * 1000;
                _timer.Elapsed += PullDeviceData;
                ConnectedDeviceIDs = new List<string>();
                Settings = ObjectUtil.Clone(settings);
                // Settings is assigned first because this.ID calls GetDeviceID, which reads
                // Settings.CommParams and throws when they are missing.
                _deviceStates = new DeviceStates()
                {
                    DeviceID = this.ID,
                    DeviceName = settings.DeviceName,
                    Model = settings.Model,
                    IPAddress = settings.CommParams.DeviceAddress
                };

                // InitProxy must run after _deviceStates exists, because it writes the protocol
                // label there. InitDevice then sets Ready or Offline from the proxy's connection
                // state.
                InitProxy(settings, proxy);
                InitDevice();
                InitMeta();
                _deviceStates.ConnectedTime = DateTime.UtcNow.ToString("o");
                // An empty pull table is filled first from the encoder's register descriptors. If
                // that is still empty, it is filled from GetAvailablePullTable, and as a last
                // resort with an empty list.
                if (Settings.DevicePullDefs.RegisterRequestList == null || Settings.DevicePullDefs.RegisterRequestList.Count == 0)
                {
                    if (this.Proxy.Encoder != null)
                    {
                        Settings.DevicePullDefs.RegisterRequestList = ObjectUtil.Clone(this.Proxy.Encoder.GetRegiserDescripters());
                    }
                    if (Settings.DevicePullDefs.RegisterRequestList == null || Settings.DevicePullDefs.RegisterRequestList.Count == 0)
                    {
                        var pullTable = GetAvailablePullTable();
                        Settings.DevicePullDefs.RegisterRequestList = pullTable == null ? new List<RegisterDescripter>() : ObjectUtil.Clone(pullTable);
                    }
                }
                if (Settings.Sensors == null)
                {
                    Settings.Sensors = new Dictionary<string, SensorConfiguration>();
                }
                // Adds a default sensor entry for every register name not already present: ID is
                // the name, SubType is the register unit, Offset and Scale are 0 and Type is "0".
                // Existing entries are kept.
                foreach (var reg in Settings.DevicePullDefs.RegisterRequestList)
                {
                    if (!Settings.Sensors.ContainsKey(reg.Name))
                        Settings.Sensors.Add(reg.Name, new SensorConfiguration()
                        {
                            ID = reg.Name,
                            Offset = 0,
                            Scale = 0,
                            SubType = reg.Unit,
                            Type = "0"
                        });
                }
            }
            catch (Exception ex)
            {
                // Any failure raises an exception event, is logged with its stack trace, and is
                // rethrown as a new Exception that carries only the message.
                TriggerExceptionHandler($"OSD constructor {ex.Message }  \r\n {ex.StackTrace}");
                SDKLogger.Instance.Error($"OSD constructor {ex.Message }  \r\n {ex.StackTrace}");
                throw new Exception($"OSD constructor {ex.Message}");
            }
        }

        /// <summary>
        /// Uses the given proxy or builds one from CommParams. It then runs the encoder and
        /// frame-assembler hooks that subclasses override, and passes the model to the encoder.
        /// </summary>
        public virtual void InitProxy(DeviceSettings settings, CommunicationProxy proxy = null)
        {
            if (proxy != null)
            {
                _commProxy = proxy;
            }
            else
            {
                _commProxy = new CommunicationProxy(settings.CommParams);
            }
            if (_commProxy == null)
                return;
            SetCommandEncoder();
            SetFrameAssembler();
            if (this._commProxy.Encoder != null)
                this._commProxy.Encoder.SetModel(settings.Model);

            // Maps the encoder protocol to a label in the state snapshot. GetMeasurements checks
            // for the "ASCII" label before setting the encoder ValueOffset. A missing encoder
            // falls to "Private".
            switch (this._commProxy.Encoder?.Protocol)
            {
                case ProtocolType.iSeries:
                case ProtocolType.iServerEIT:
                case ProtocolType.iServer:
                case ProtocolType.ASCIICommand:
                    _deviceStates.Protocol = "ASCII";
                    break;
                case ProtocolType.Modbus_ASCII:
                case ProtocolType.Modbus_RTU:
                case ProtocolType.Modbus_TCP:
                case ProtocolType.OM_DAQ_XL:
                    _deviceStates.Protocol = "Modbus";
                    break;
                default:
                    _deviceStates.Protocol = "Private";
                    break;
            }
        }
       
        /// <summary>
        /// Writes the manufacturer, model and family descriptive attributes into Meta.
        /// </summary>
        public virtual void InitMeta()
        {
            this.Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Model", Settings.Model);
            Meta.UpdateDescAttr("Family", Settings.Family);
        }
        /// <summary>
        /// Releases the communication proxy when one is set.
        /// </summary>
        public virtual void Dispose()
        {
            if (_commProxy != null)
            {
                _commProxy.Dispose();
            }

        }

        /// <summary>
        /// For each reading key and value index, looks up the alarm definition under "ID.key.idx"
        /// and tracks its state under "ID+key+idx". While an alarm is active it tests the clear
        /// condition, which includes the deadband; otherwise it tests the raise condition. Example
        /// with Above, ValueHigh 50 and Deadband 2: 51 raises an alarm (after the delay), 49 keeps
        /// it active, and 47.9 clears it.
        /// </summary>
        protected virtual void TestAlarms(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (Settings == null)
            {
                return;
            }
            // Alarm tests run only when AlarmSettings exists and EnableAlarm is on. A definition
            // whose type has no case below is never raised or cleared here.
            if (Settings.AlarmSettings != null && Settings.RuntimeParams.EnableAlarm)
            {
                foreach (var key in readings.Keys)
                {
                    for (int idx = 0; idx < readings[key].Count; idx++)
                    {
                        // NaN values, including the sentinel readings that GetUniformedValue maps
                        // to NaN, neither raise nor clear an alarm.
                        if (float.IsNaN(readings[key][idx].Value))
                        {
                            continue;
                        }

                        var defkey = $"{this.ID}.{key}.{idx}";
                        if (!Settings.AlarmSettings.AlarmDefs.ContainsKey(defkey))
                        {
                            continue;
                        }
                        var def = Settings.AlarmSettings.AlarmDefs[defkey];

                        string statusKey = string.Format("{0}+{1}+{2}", ID, key, idx.ToString());

                        var val = readings[key][idx].Value;

                        // An active alarm switches this value to the clear test, so a value
                        // hovering near the threshold cannot raise a second alarm.
                        if (_alarmTracker.ContainsKey(statusKey) && _alarmTracker[statusKey]?.AlarmCategory == AlarmCategory.Alarm)
                        {
                            switch (def.AlarmType)
                            {
                                case AlarmType.Above:
                                    EvalDisAlarm((o, b) => { return b < o.ValueHigh - o.Deadband; }, def, key, idx.ToString(), val);
                                    break;
                                case AlarmType.Below:
                                    EvalDisAlarm((o, b) => { return b > o.ValueLow + o.Deadband; }, def, key, idx.ToString(), val);
                                    break;
                                case AlarmType.OutofRange:
                                    // Clearing an OutofRange alarm requires the value to lie
                                    // strictly inside ValueLow+Deadband and ValueHigh-Deadband.
                                    // For example, with a range of 10 to 20 and a deadband of 1,
                                    // the value must be above 11 and below 19.
                                    EvalDisAlarm((o, b) => { return b > o.ValueLow + o.Deadband && b < o.ValueHigh - o.Deadband; }, def, key, idx.ToString(), val);
                                    break;
                            }
                        }
                        else
                        {

                            // The raise tests compare against the bare thresholds with no
                            // deadband. For OutofRange, a value equal to ValueLow or ValueHigh
                            // does not raise an alarm.
                            switch (def.AlarmType)
                            {
                                case AlarmType.Above:
                                    EvalAlarm((o, b) =>
                                    {
                                        return b > o.ValueHigh;
                                    }, def, key, idx.ToString(), val);
                                    break;
                                case AlarmType.Below:
                                    EvalAlarm((o, b) =>
                                    {
                                        return b < o.ValueLow;
                                    }, def, key, idx.ToString(), val);
                                    break;
                                case AlarmType.OutofRange:
                                    EvalAlarm((o, b) =>
                                    {
                                        return b < o.ValueLow || b > o.ValueHigh;
                                    }, def, key, idx.ToString(), val);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a copy of the definition. When the measurement's unit maps to a known type and
        /// is not that type's standard unit, ValueHigh and ValueLow are converted to the standard
        /// unit. The deadband and the alarm type are copied unchanged.
        /// </summary>
        private static AlarmDef AlarmDefStandardConverted(MeasurementMeta mp, float readingValue, AlarmDef alarmDef)
        {
            var alarmDefConverted = new AlarmDef
            {
                AlarmType = alarmDef.AlarmType,
                ValueHigh = alarmDef.ValueHigh,
                ValueLow = alarmDef.ValueLow,
                Deadband = alarmDef.Deadband
            };

            if (mp != null)
            {
                var mtype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(mp.Units, MeasurementUtil.Instance.GetStandardMeasurementType(mp.Type));
                if (!string.IsNullOrEmpty(mtype)
                    && !MeasurementUtil.Instance.GetStandardUnit(mtype, mp.Units).Equals(mp.Units))
                {
                    alarmDefConverted.ValueHigh = MeasurementUtil.Instance.ConvertToStandard(
                                           alarmDefConverted.ValueHigh, mtype, mp.Units);
                    alarmDefConverted.ValueLow = MeasurementUtil.Instance.ConvertToStandard(
                        alarmDefConverted.ValueLow,
                        mtype,
                        mp.Units);
                }
            }

            return alarmDefConverted;
        }

        /// <summary>
        /// Returns the previous value at the same key and index, or NaN when there is no earlier
        /// reading, no such key, or too few values.
        /// </summary>
        private float FindLastValue(string key, int idx)
        {
            if (LastMeasurements == null || !LastMeasurements.ContainsKey(key) || LastMeasurements[key].Count <= idx)
            {
                return float.NaN;
            }
            return LastMeasurements[key][idx].Value;
        }


        /// <summary>
        /// Calls DisAlarm when the predicate holds. Exceptions from the predicate or from DisAlarm
        /// are discarded, so TestAlarms moves on to the next value.
        /// </summary>
        private void EvalDisAlarm(Func<AlarmDef, float, bool> disalarmfunc, AlarmDef def, string source, string channel, float value)
        {

            try
            {
                if (disalarmfunc(def, value))
                {
                    DisAlarm(def, source, channel, value);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Calls Alarm when the predicate holds. Exceptions are discarded in the same way, so one
        /// failing definition does not stop the others.
        /// </summary>
        private void EvalAlarm(Func<AlarmDef, float, bool> alarmfunc, AlarmDef def, string source, string channel, float value)
        {
            try
            {
                if (alarmfunc(def, value))
                {
                    Alarm(def, source, channel, value);
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// Wraps the event's JSON message as {"AlarmSource":"&lt;id&gt;","Alarm":&lt;message&gt;},
        /// where id is "DeviceID.Source.Channel". A device that is not a coordinator first converts
        /// that id with KeysUtil.ConvertDeviceKeyToMQTTID.
        /// </summary>
        private string GetAlarmMessageWithID(MeasurementAlarmEvent evt)
        {
            string id = $"{evt.DeviceID}.{evt.Source}.{evt.Channel}";

            if (!Meta.IsCoordinator)
            {
                id = KeysUtil.ConvertDeviceKeyToMQTTID(this.ID, id);
            }

            return "{\"AlarmSource\":\"" + id +
                                        "\", \"Alarm\":" + evt.Message + "}";
        }

        /// <summary>
        /// Raises an alarm once the breach has lasted long enough. With DelayAlarmSec 30 and
        /// PullInterval 10, the countdown goes 20, then 10, then 0, so the third breaching cycle
        /// fires. With DelayAlarmSec 0, the first breach fires (0-10 = -10). The breaching cycles
        /// need not be consecutive, because nothing on this path resets the countdown when the
        /// value returns in range.
        /// </summary>
        private void Alarm(AlarmDef alarmDef, string source, string channel, float value)
        {

            string key = string.Format("{0}+{1}+{2}", ID, source, channel);

            if (!_alarmDelayTracker.ContainsKey(key))
            {
                _alarmDelayTracker.GetOrAdd(key, Settings.RuntimeParams.DelayAlarmSec);
            }
            _alarmDelayTracker[key] = _alarmDelayTracker[key] - Settings.RuntimeParams.PullInterval;

            if (_alarmDelayTracker[key] > 0)
            {
                return;
            }

            // An alarm that is already active raises no second event.
            if (_alarmTracker.ContainsKey(key))
            {
                if (_alarmTracker[key]?.AlarmCategory == AlarmCategory.Alarm)
                {
                    return;
                }
            }
            Alarm alarmInstance = new Alarm()
            {
                Value = value,
                AlarmThreshold = alarmDef,
                Time = DateTime.UtcNow.ToString("o"),
                Category = AlarmCategory.Alarm
            };

            // The measure point is looked up only for display. The value is converted to the unit
            // chosen in the global settings. The thresholds are converted only when
            // IsUnitsJsonLookupMeasurementUnit holds; otherwise they are shown as stored.
            var mp = GetMeasurePoints().FirstOrDefault(o => o.Device == this.ID && o.Source == source && o.Channel == channel);
            var valConverted = value;
            var high = alarmDef.ValueHigh;
            var low = alarmDef.ValueLow;
            var alarmUnit = string.Empty;
            if (mp != null)
            {
                var mmm = MeasurementUtil.Instance.FindMeasurementTypeByUnit(mp.Unit, MeasurementUtil.Instance.GetStandardMeasurementType(mp.Type));
                if (!string.IsNullOrEmpty(mmm))
                {

                    var unit = PeldenorSFGlobalSettings.Instance.UnitSelections[mmm];
                    valConverted = MeasurementUtil.Instance.ConvertToSpecified(valConverted, 3, mp.Type, unit);
                    if (MeasurementUtil.Instance.IsUnitsJsonLookupMeasurementUnit(mp.Type, mp.Unit))
                    {
                        high = MeasurementUtil.Instance.ConvertToSpecified(high, 3, mp.Type, unit);
                        low = MeasurementUtil.Instance.ConvertToSpecified(low, 3, mp.Type, unit);
                    }

                    alarmUnit = unit;
                }
                else
                {
                    // A unit with no known measurement type is shown as the measure point's own
                    // unit, with no conversion.
                    alarmUnit = mp.Unit;
                }
            }

            // Without a measure point the message starts with "Measurement Abnormal: " and carries
            // no unit.
            var typename = (mp == null? "Measurement Abnormal: " : mp.Type);
            // Fahrenheit and Celsius units get a degree sign, as in "Temperature 72.5°F is above
            // threshold 70°F".
            if(alarmUnit == "F" || alarmUnit == "C")
            {
                alarmUnit = "°"+alarmUnit;
            }
            switch (alarmDef.AlarmType)
            {
                case AlarmType.Above:
                    alarmInstance.Message = $"{typename} {valConverted}{alarmUnit} is above threshold {high}{alarmUnit}";
                    break;
                case AlarmType.Below:
                    alarmInstance.Message = $"{typename} {valConverted}{alarmUnit} is below threshold {low}{alarmUnit}";
                    break;
                case AlarmType.OutofRange:
                    alarmInstance.Message = $"{typename} {valConverted}{alarmUnit} is out of {low}{alarmUnit} and {high}{alarmUnit}";
                    break;
            }

            var oda = new MeasurementAlarmEvent()
            {
                DeviceID = this.ID,
                Source = source,
                Channel = channel,
                Timestamp = DateTime.UtcNow.Ticks,
                Message = alarmInstance.ToJsonString(),
                Event = "Alarm",
                HumanMessage = alarmInstance.Message,
                AlarmType = alarmDef.AlarmType.ToString()
            };
            // The JSON message is replaced with the wrapped form that adds AlarmSource.
            oda.Message = GetAlarmMessageWithID(oda);

            // The tracker is set to Alarm before the event is raised, so a handler that reads
            // Alarms or GetMeasurePoints already sees the active status.
            if (!_alarmTracker.ContainsKey(key))
            {
                _alarmTracker.GetOrAdd(key, new AlarmStatus()
                {
                    AlarmType = alarmDef.AlarmType,
                    AlarmCategory = AlarmCategory.Alarm
                });
            }
            else
            {
                _alarmTracker[key] = new AlarmStatus()
                {
                    AlarmType = alarmDef.AlarmType,
                    AlarmCategory = AlarmCategory.Alarm
                };
            }

            TriggerAlarmEvent(oda);

            // Removing the delay record makes the next breach after this alarm count down from
            // DelayAlarmSec again.
            RemoveAlarmDelayTrackerRecord(key);
        }

        /// <summary>
        /// Clears an active alarm on request, without any value test. It does nothing unless the
        /// tracker holds an Alarm entry for this source and channel. The tracker entry becomes
        /// Diabled/Disalarm, and the event carries Value 0 and an empty threshold.
        /// </summary>
        private void ManualDisalarm(string source, string channel)
        {
            string key = string.Format("{0}+{1}+{2}", ID, source, channel);

            if (_alarmTracker.ContainsKey(key))
            {
                if (_alarmTracker[key]?.AlarmCategory != AlarmCategory.Alarm)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            Alarm alarmInstance = new Alarm()
            {
                Value = 0,
                AlarmThreshold = new AlarmDef { },
                Message = $"Manual disalarmed",
                Time = DateTime.UtcNow.ToString("o"),
                Category = AlarmCategory.Disalarm
            };

            var oda = new MeasurementAlarmEvent()
            {
                DeviceID = this.ID,
                Source = source,
                Channel = channel,
                Timestamp = DateTime.UtcNow.Ticks,
                Message = alarmInstance.ToJsonString(),
                Event = "Disalarm",
                HumanMessage = alarmInstance.Message
            };
            oda.Message = GetAlarmMessageWithID(oda);
            _alarmTracker[key] = new AlarmStatus()
            {
                AlarmType = AlarmType.Diabled,
                AlarmCategory = AlarmCategory.Disalarm
            };

            TriggerAlarmEvent(oda);
            RemoveAlarmDelayTrackerRecord(key);
        }


        /// <summary>
        /// Clears an active alarm and raises a "Disalarm" event whose message reads "&lt;type&gt;
        /// is back to normal at &lt;value&gt;&lt;unit&gt;.", with the value converted to the
        /// globally selected unit when that unit is known. It does nothing unless an Alarm entry
        /// exists for the key.
        /// </summary>
        private void DisAlarm(AlarmDef alarmDef, string source, string channel, float value)
        {
            string key = string.Format("{0}+{1}+{2}", ID, source, channel);

            if (_alarmTracker.ContainsKey(key))
            {
                if (_alarmTracker[key]?.AlarmCategory != AlarmCategory.Alarm)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            var mp = GetMeasurePoints().FirstOrDefault(o => o.Device == this.ID && o.Source == source && o.Channel == channel);

            var valConverted = value;
            var mmm = mp == null ? null : MeasurementUtil.Instance.FindMeasurementTypeByUnit(mp.Unit, MeasurementUtil.Instance.GetStandardMeasurementType(mp.Type));
            if (mp != null && !string.IsNullOrEmpty(mmm))
            {
                var unit1 = PeldenorSFGlobalSettings.Instance.UnitSelections[mmm];
                valConverted = MeasurementUtil.Instance.ConvertToSpecified(valConverted, 3, mp.Type, unit1);
            }

            // The unit is empty without a measure point, the measure point's own unit when its
            // type is unknown, and otherwise the global unit selection.
            var unit = mp == null ? "" : string.IsNullOrEmpty(mmm) ? mp.Unit : PeldenorSFGlobalSettings.Instance.UnitSelections[mmm];
            var typename = mp == null ? "Measurement" : mp.Type;
            if (unit == "F" || unit == "C")
            {
                unit = "°" + unit;
            }

            Alarm alarmInstance = new Alarm()
            {
                Value = value,
                AlarmThreshold = alarmDef,
                Message = $"{typename} is back to normal at {valConverted}{unit}.",
                Time = DateTime.UtcNow.ToString("o"),
                Category = AlarmCategory.Disalarm
            };

            var oda = new MeasurementAlarmEvent()
            {
                DeviceID = this.ID,
                Source = source,
                Channel = channel,
                Timestamp = DateTime.UtcNow.Ticks,
                Message = alarmInstance.ToJsonString(),
                HumanMessage = alarmInstance.ToHumanString(),
                Event = "Disalarm",
                AlarmType = alarmDef.AlarmType.ToString()
            };
            oda.Message = GetAlarmMessageWithID(oda);

            // The alarm type is kept and the category becomes Disalarm, so the next TestAlarms
            // pass goes back to testing the raise condition.
            _alarmTracker[key] = new AlarmStatus()
            {
                AlarmType = alarmDef.AlarmType,
                AlarmCategory = AlarmCategory.Disalarm
            };

            TriggerAlarmEvent(oda);
            RemoveAlarmDelayTrackerRecord(key);
        }

        /// <summary>
        /// TryRemove discards the removed countdown value.
        /// </summary>
        private void RemoveAlarmDelayTrackerRecord(string key)
        {
            if (_alarmDelayTracker.ContainsKey(key))
            {
                var val = 0;
                _alarmDelayTracker.TryRemove(key, out val);
            }
        }

        /// <summary>
        /// Exceptions from handlers are logged and not propagated, so the alarm and tracker updates
        /// already made stay in place.
        /// </summary>
        private void TriggerAlarmEvent(MeasurementAlarmEvent oda)
        {
            if (OnDeviceEventReceived != null)
            {
                try
                {
                    OnDeviceEventReceived(this, oda);
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error($"OSD TriggerAlarmEvent {ex.Message }  \r\n {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Returning false skips the rest of the pull cycle; overrides can use this to gate
        /// polling.
        /// </summary>
        public virtual bool CheckDeviceAuthentication()
        {
            return true;
        }
        
        /// <summary>
        /// Tries to reconnect when the proxy is not connected. The third consecutive failed attempt
        /// sets Offline: the counter reads 0, 1, 2 and the state changes when it equals 2. A
        /// successful reconnect, or an existing connection, sets Running and resets the counter.
        /// </summary>
        public virtual void CheckDeviceConnectionAndTryReconnect()
        {
            if (!this.Proxy.IsConnected)
            {
                if (!this.Connect())//Try to re-establish device connection
                {
                    if (_offlineCheckCounter == 2)
                    {
                        SetState(DeviceStatus.Offline);
                    }
                    _offlineCheckCounter++;
                    return;
                }
                else
                {
                    SetState(DeviceStatus.Running);
                    _offlineCheckCounter = 0;
                }
            }
            else
            {
                SetState(DeviceStatus.Running);
            }
        }

        //Do not allow PollDeviceData to be called overlappedly.
        private bool _isBusy = false;

        /// <summary>
        /// Counts Connect attempts since the last success; connection errors are logged only for
        /// the first five attempts.
        /// </summary>
        private int _retryConnectionCount = 0;
        private int _offlineCheckCounter = 0;
        /// <summary>
        /// Runs one polling cycle. It checks the connection, checks authentication, takes the
        /// shared-proxy lock, queries meta when due, reads registers, then raises events, tests
        /// alarms and records the rate. Start also calls it directly with null arguments.
        /// </summary>
        private void PullDeviceData(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives while a cycle is still running returns at once, so cycles never
            // overlap through this flag.
            if (_isBusy)
                return;

            _isBusy = true;

            try
            {
                CheckDeviceConnectionAndTryReconnect();
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error($"OSD PullDeviceData reconnect check {ex.Message }  \r\n {ex.StackTrace}");
            }

            // The reconnect check may have failed; with no connection the cycle ends here and
            // clears the busy flag.
            if (this.Proxy == null || !this.Proxy.IsConnected)
            {
                _isBusy = false;
                return;
            }

            if (!CheckDeviceAuthentication())
            {
                SDKLogger.Instance.Info(string.Format("CheckDeviceAuthentication"));
                _isBusy = false;
                return;
            }

            // For a shared proxy, the timer is paused while waiting for the lock, so that ticks do
            // not arrive during the wait. It is restarted whether or not the lock was obtained.
            if (Proxy.Shared)
            {
                _timer.Stop();
                if (!Proxy.Lock(60000))
                {
                    _timer.Start();
                    _isBusy = false;
                    return;
                }
                _timer.Start();
            }

            // True only while this cycle holds the shared-proxy lock. Every release path sets it
            // to false, so later finally blocks do not release the lock a second time.
            bool lockHeld = Proxy.Shared;
            try
            {
                if (Proxy.ThrottleTraffic) System.Threading.Thread.Sleep(1000);
                Dictionary<string, List<MeasuredValue>> readings;

                try
                {
                    // Meta is queried every 5th cycle when MetaInterval is exactly 300, and every
                    // 10th cycle when it is 60 or less, counting from cycle 0. Any other
                    // MetaInterval never queries meta on this path.
                    bool isMetaReadingTime = false;
                    if (Settings.RuntimeParams.MetaInterval == 300 && _timerTriggeredCount % 5 == 0)
                    {
                        isMetaReadingTime = true; // Meta reading every 5 pulling if interval is 300 seconds
                    }
                    else if (Settings.RuntimeParams.MetaInterval <= 60 && _timerTriggeredCount % 10 == 0)
                    {
                        isMetaReadingTime = true; // Meta reading every 10 pulling if interval is 60 seconds
                    }
                    if (isMetaReadingTime)
                    {
                        Dictionary<string, Dictionary<string, string>> meta = null;
                        meta = QueryConnectedDevicesMeta();
                        if (meta != null)
                        {
                            TriggerEndDeviceStatusEvent(meta);
                            _endDeviceMeta = ObjectUtil.Clone(meta);
                        }


                        // Meta is published on the first cycle, or once the cycle count times the
                        // interval in seconds exceeds MetaInterval. For example, with PullInterval
                        // 10 and MetaInterval 300, count 30 gives 300 (not yet) and count 35 gives
                        // 350, which publishes and resets the count.
                        if (_timerTriggeredCount == 0 || (_timerTriggeredCount * (_timer.Interval / 1000.0)) > Settings.RuntimeParams.MetaInterval)
                        {
                            this._timerTriggeredCount = 0;
                            TriggerMetaUpdatedEvent(meta);

                            // In direct read or read/write meta modes, the alias read from the
                            // device is published together with the meta.
                            if (Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadOnly
                                || Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite)
                            {
                                var alias = AliasPopulatedFromDeviceAtRuntime(this.Settings);
                                OnDeviceAliasChanged?.Invoke(this, alias);
                            }
                        }
                        if (meta != null)
                            TestBattery(meta);
                    }
                    // The counter advances on every cycle that reaches this point, whether or not
                    // meta was due.
                    this._timerTriggeredCount++;
                }
                catch (Exception ex)
                {
                    // A failure in the meta stage is reported, but the cycle still goes on to read
                    // measurements.
                    TriggerExceptionHandler($"OSD PullDeviceData try to get meta {ex.Message }  \r\n {ex.StackTrace}");
                    SDKLogger.Instance.Error($"OSD PullDeviceData try to get meta {ex.Message }  \r\n {ex.StackTrace}");
                }

                try
                {
                    lock (_readingObj)
                    {
                        readings = GetMeasurements();
                    }
                    // An empty read ends the cycle with no events, no state change and no update
                    // of LastMeasurements or the rate.
                    if (readings == null || readings.Count == 0)
                    {
                        _isBusy = false;
                        if (lockHeld)
                        { Proxy.Release(); lockHeld = false; }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    TriggerExceptionHandler($"OSD PullDeviceData try to get readings {ex.Message }  \r\n {ex.StackTrace}");
                    SDKLogger.Instance.Error($"OSD PullDeviceData try to get readings {ex.Message }  \r\n {ex.StackTrace}");
                    if (lockHeld)
                    { Proxy.Release(); lockHeld = false; }
                    _isBusy = false;
                    return;
                }
                finally
                {
                    // The shared lock is released as soon as reading ends, before events and alarm
                    // tests run, so other users of the proxy are not held up by handlers.
                    if (lockHeld)
                    { Proxy.Release(); lockHeld = false; }
                    _isBusy = false;
                }
                // Writes a progress line to the console for each completed read.
                Console.Write(string.Format("{0}:  {1} complete cycle.\r\n", DateTime.Now.ToLongTimeString(), this.Settings.CommParams.EndPointAddress));

                this._deviceStates.ConnectedDeviceChannels = readings.Count;
                if(_deviceStates.Status != DeviceStatus.Running.ToString())
                    SetState(DeviceStatus.Running);

                // Coordinators publish fresh measurement meta when the number of reading keys
                // differs from the last cycle.
                var measurementMetaUpdateRequired = UpdateMeasurementMetaRequired(readings);
                if (measurementMetaUpdateRequired)
                {
                    var mmeta = GetMeasurementMetaFromReadings(readings);
                    TriggerMeasurementMetaUpdate(mmeta);
                }

                TriggerMeasurementEvent(readings);
                // Alarm tests run only when the global alarm schedule check passes.
                if (PeldenorSFGlobalSettings.Instance.CheckAlarmSchedule())
                {
                    this.TestAlarms(readings);
                }


                //All the alarmed are cleared, change DeviceState.AlarmCleared
                this._deviceStates.AlarmCleared = this._alarmTracker?.Where(qq => qq.Value.AlarmCategory == AlarmCategory.Alarm)?.Select(ss => ss.Key)?.Count() == 0;


                // The copy becomes the baseline for the next cycle's key-count comparison and for
                // FindLastValue.
                this.LastMeasurements = ObjectUtil.Clone(readings);
                int count = 0;
                foreach (var key in LastMeasurements.Keys)
                {
                    count += LastMeasurements[key].Count;
                }
                // Rate in values per minute since the last successful read. For example, 4 values
                // over 10,000 ms give 4*60*1000/10000 = 24.
                var elapsed = DateTime.UtcNow - DateTime.Parse(_deviceStates.LastReadTime);
                _measureRate = (float)(count * 60 * 1000 / (double)elapsed.TotalMilliseconds);

                this._deviceStates.LastReadTime = DateTime.UtcNow.ToString("o");

                // Closes the channel but leaves the timer running, so the next cycle reconnects
                // through CheckDeviceConnectionAndTryReconnect.
                if (Settings.DisconnectAfterRead)
                {
                    DisconnectWithoutStop();
                }

            }
            catch
            {
            }
            finally
            {
                // The final release covers exceptions thrown after reading, and the busy flag is
                // cleared on every exit path.
                if (lockHeld)
                { Proxy.Release(); lockHeld = false; }

                _isBusy = false;
            }
        }

        /// <summary>
        /// Tests battery levels from the end-device meta. It uses only Below-type definitions under
        /// "ID.endpoint.Battery" and endpoints that report "BatteryLevel". The tracker key is this
        /// same dotted key. For example, ValueLow 3.0 and "2.8" raise "Battery is low at 2.8v."
        /// once; a later "3.1" removes the tracker entry without raising any event.
        /// </summary>
        protected void TestBattery(Dictionary<string, Dictionary<string, string>> meta)
        {
            foreach (var endpointReadings in meta.Keys)
            {
                var key = $"{this.ID}.{endpointReadings}.Battery";

                // AlarmSettings must be non-null here; this method reads AlarmDefs without
                // checking.
                if (Settings.AlarmSettings.AlarmDefs.ContainsKey(key)
                    && meta[endpointReadings].ContainsKey("BatteryLevel")
                    && Settings.AlarmSettings.AlarmDefs[key].AlarmType == AlarmType.Below)
                {
                    // float.Parse throws on a non-numeric level; the catch in PullDeviceData's
                    // meta stage reports it.
                    var val = float.Parse(meta[endpointReadings]["BatteryLevel"]);
                    if (Settings.AlarmSettings.AlarmDefs[key].ValueLow > val)
                    {
                        // An endpoint already in the tracker is skipped, so a low battery raises
                        // one alarm until the level recovers.
                        if (!_alarmTracker.ContainsKey(key))
                        {
                            Alarm alarmInstance = new Alarm()
                            {
                                Value = val,
                                AlarmThreshold = Settings.AlarmSettings.AlarmDefs[key],
                                Time = DateTime.UtcNow.ToString("o"),
                                Category = AlarmCategory.Alarm,
                                Message = $"Battery is low at {val}v."
                            };

                            var oda = new MeasurementAlarmEvent()
                            {
                                DeviceID = this.ID,
                                Source = endpointReadings,
                                Channel = "Battery",
                                Timestamp = DateTime.UtcNow.Ticks,
                                Message = alarmInstance.ToJsonString(),
                                Event = "Alarm",
                                HumanMessage = alarmInstance.ToHumanString(),
                                AlarmType = Settings.AlarmSettings.AlarmDefs[key].AlarmType.ToString()
                            };
                            oda.Message = GetAlarmMessageWithID(oda);

                            if (!_alarmTracker.ContainsKey(key))
                            {
                                _alarmTracker.GetOrAdd(key, new AlarmStatus()
                                {
                                    AlarmType = AlarmType.Below,
                                    AlarmCategory = AlarmCategory.Alarm
                                });
                            }
                            else
                            {
                                _alarmTracker[key] = new AlarmStatus()
                                {
                                    AlarmType = AlarmType.Below,
                                    AlarmCategory = AlarmCategory.Alarm
                                };
                            }

                            TriggerAlarmEvent(oda);
                        }
                    }
                    else
                    {
                        AlarmStatus stat;
                        _alarmTracker.TryRemove(key, out stat);
                    }

                }
            }
        }

        /// <summary>
        /// Returns null when there are no registers. Otherwise it returns a single entry keyed by
        /// ID that lists each enabled register as channel "0". Type and Unit default to "Unknown",
        /// and the unit is normalized to the standard unit when the unit's measurement type matches
        /// the register's standard type.
        /// </summary>
        protected Dictionary<string, List<MeasurementMetaExt>> GetMeasurementMeta()
        {
            if (Settings.DevicePullDefs.RegisterRequestList == null
                        || Settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                return null;
            }

            Dictionary<string, List<MeasurementMetaExt>> meta = new Dictionary<string, List<MeasurementMetaExt>>();
            List<MeasurementMetaExt> dmeta = new List<MeasurementMetaExt>();
            foreach (var pull in Settings.DevicePullDefs.RegisterRequestList)
            {
                if (pull.Enabled)
                {
                    var mm = new MeasurementMetaExt
                    {
                        DeviceID = this.ID,
                        Source = pull.Name,
                        Channel = "0",
                        Name = pull.Name,
                        Type = string.IsNullOrEmpty(pull.Type) ? "Unknown" : pull.Type,
                        Unit = string.IsNullOrEmpty(pull.Unit) ? "Unknown" : pull.Unit
                    };

                    var stdType = MeasurementUtil.Instance.GetStandardMeasurementType(pull.Type);
                    var mtype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(pull.Unit, stdType);
                    if (!string.IsNullOrEmpty(mtype)
                        && stdType.Equals(mtype))
                    {
                        mm.Unit = MeasurementUtil.Instance.GetStandardUnit(mtype, pull.Unit);
                    }
                    dmeta.Add(mm);

                }
            }
            meta.Add(this.ID, dmeta);
            return meta;
        }


        /// <summary>
        /// A device that is not a coordinator gets one entry under ID per reading key, built from
        /// that key's first value. A coordinator gets one entry per reading key, with one item per
        /// value index named type plus index, such as "Temperature0". An empty unit falls back to
        /// the global unit selection for the type.
        /// </summary>
        protected Dictionary<string, List<MeasurementMetaExt>> GetMeasurementMetaFromReadings(Dictionary<string, List<MeasuredValue>> measurements)
        {
            Dictionary<string, List<MeasurementMetaExt>> meta = new Dictionary<string, List<MeasurementMetaExt>>();
            if (!Meta.IsCoordinator)
            {
                List<MeasurementMetaExt> dmeta = new List<MeasurementMetaExt>();
                foreach (var key in measurements.Keys)
                {
                    var mm = new MeasurementMetaExt
                    {
                        DeviceID = this.ID,
                        Source = key,
                        Channel = "0",
                        Name = key,
                        Type = measurements[key][0].Meta.Type,
                        Unit = string.IsNullOrEmpty(measurements[key][0].Meta.Units) ? PeldenorSFGlobalSettings.Instance.UnitSelections[measurements[key][0].Meta.Type] : measurements[key][0].Meta.Units
                    };

                    dmeta.Add(mm);
                }

                meta.Add(this.ID, dmeta);
            }
            else
            {
                foreach (var key in measurements.Keys)
                {
                    int idx = 0;
                    var ims = new List<MeasurementMetaExt>();
                    foreach (var im in measurements[key])
                    {
                        var mm = new MeasurementMetaExt
                        {
                            DeviceID = this.ID,
                            Source = key,
                            Channel = idx.ToString(),
                            Name = im.Meta.Type + idx.ToString(),
                            Type = im.Meta.Type,
                            Unit = string.IsNullOrEmpty(im.Meta.Units) ? PeldenorSFGlobalSettings.Instance.UnitSelections[im.Meta.Type] : im.Meta.Units
                        };

                        ims.Add(mm);
                        idx++;
                    }

                    meta.Add(key, ims);
                }
            }
            return meta;
        }

        
        /// <summary>
        /// Raises a runtime-update event with ID as both DeviceID and Source; handler exceptions
        /// are logged.
        /// </summary>
        private void TriggerDeviceRuntimeEvent(string name, string msg)
        {
            try
            {
                var alarm = new DeviceRuntimeUpdateEvent()
                {
                    DeviceID = ID,
                    Source = this.ID,
                    Event = name,
                    Message = msg
                };

                OnDeviceEventReceived?.Invoke(this, alarm);
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error($"OSD TriggerDeviceRuntimeEvent {ex.Message }  \r\n {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Raises a status event for each endpoint whose status changed. The source is the endpoint
        /// key, plus "-Name" when a name is present. With no previous meta, every endpoint counts
        /// as changed. An endpoint missing from the previous meta is reported only when
        /// stateChanged forces it. PullDeviceData stores the new meta after this call, so the
        /// comparison is always against the previous query.
        /// </summary>
        private void TriggerEndDeviceStatusEvent(Dictionary<string, Dictionary<string, string>> meta, bool stateChanged = false)
        {
            try
            {
                foreach (var endpointkey in meta.Keys)
                {
                    var stateMeta = DeviceStates.GetDeviceStates(endpointkey, meta[endpointkey]);
                    var src = endpointkey;
                    if (meta[endpointkey].ContainsKey("Name"))
                    {
                        src += "-" + meta[endpointkey]["Name"];
                    }

                    bool stateIsChanged = _endDeviceMeta == null;
                    if (_endDeviceMeta != null)
                    {
                        if (_endDeviceMeta.ContainsKey(endpointkey))
                        {
                            // Both the previous and the new meta must carry a "Status" entry for a
                            // known endpoint; otherwise the catch below logs the failure.
                            stateIsChanged = _endDeviceMeta[endpointkey]["Status"] != meta[endpointkey]["Status"];
                        }
                    }


                    if (stateIsChanged || stateChanged)
                    {
                        var evt = new DeviceStatusUpdateEvent()
                        {
                            DeviceID = this.ID,
                            Source = src,
                            Event = stateMeta.Status,
                            Message = stateMeta.ToJsonString(),
                            HumanMessage = stateMeta.ToHumanString()
                        };

                        OnDeviceEventReceived?.Invoke(this, evt);
                    }
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error($"OSD TriggerEndDeviceStatusEvent {ex.Message }  \r\n {ex.StackTrace}");
            }
        }

        /// <summary>
        /// The handler runs first. A handler exception skips the recording of new keys in
        /// ConnectedDeviceIDs for this cycle.
        /// </summary>
        protected void TriggerMeasurementEvent(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (OnMeasurementsReceived != null)
            {
                try
                {
                    this.OnMeasurementsReceived(this, readings);

                    foreach (var key in readings.Keys)
                    {
                        if (!ConnectedDeviceIDs.Contains(key))
                        {
                            ConnectedDeviceIDs.Add(key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error($"OSD TriggerMeasurementEvent {ex.Message }  \r\n {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Null or empty meta, or no subscriber, raises nothing.
        /// </summary>
        protected void TriggerMeasurementMetaUpdate(Dictionary<string, List<MeasurementMetaExt>> mmeta)
        {
            if (OnMeasurementMetaUpdate != null && mmeta != null && mmeta.Count > 0)
            {
                try
                {
                    OnMeasurementMetaUpdate(this, mmeta);
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error($"OSD TriggerMeasurementMetaUpdate {ex.Message }  \r\n {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// A null meta raises nothing, so a device without end-device meta publishes no meta
        /// updates from PullDeviceData.
        /// </summary>
        protected void TriggerMetaUpdatedEvent(Dictionary<string, Dictionary<string, string>> meta)
        {
            if (meta != null && OnMetaDataUpdated != null)
            {
                try
                {
                    OnMetaDataUpdated(this, meta);
                }
                catch (Exception ex)
                {
                    SDKLogger.Instance.Error($"OSD TriggerMetaUpdatedEvent {ex.Message }  \r\n {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Reads every enabled register with RegisterType 0, using the read type named by
        /// ValueType. Every value in the cycle shares one timestamp. Only a read that returns 0 is
        /// kept; an unknown ValueType yields nothing, and a register with no value is left out of
        /// the result.
        /// </summary>
        protected virtual Dictionary<string, List<MeasuredValue>> GetMeasurements()
        {
            lock (this._syncObj)
            {
                Dictionary<string, List<MeasuredValue>> readings
                    = new Dictionary<string, List<MeasuredValue>>();

                var dt = DateTime.UtcNow;

                var ctr = 0;
                foreach (var reg in Settings.DevicePullDefs.RegisterRequestList)
                {
                    // Wait some time to prevent MODBUS exception
                    if (this.Proxy.ThrottleTraffic && ctr > 0) { System.Threading.Thread.Sleep(2000); }
                    ctr++;
                    if (reg.RegisterType == 0 && reg.Enabled)
                    {
                        try
                        {
                            List<MeasuredValue> readingValues = new List<MeasuredValue>();
                            switch (reg.ValueType)
                            {
                                case "float":
                                    // For the ASCII protocol, the register's Offset is passed to
                                    // the encoder before each float read.
                                    if (this._commProxy.Encoder != null && this._deviceStates.Protocol == "ASCII")
                                    {
                                        this._commProxy.Encoder.ValueOffset = reg.Offset;
                                    }

                                    float floatVal = 0;
                                    if (this.Read<int, float>(reg.Register, out floatVal) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, floatVal, dt.Ticks));
                                    }
                                    break;
                                case "UInt32":
                                    uint intVal = 0;
                                    if (this.Read<int, UInt32>(reg.Register, out intVal) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, intVal, dt.Ticks));
                                    }
                                    break;
                                case "Int32":
                                    int intValInt = 0;
                                    if (this.Read<int, int>(reg.Register, out intValInt) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, intValInt, dt.Ticks));
                                    }
                                    break;
                                case "UInt16":
                                    UInt16 shortVal = 0;
                                    if (this.Read<int, ushort>(reg.Register, out shortVal) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, shortVal, dt.Ticks));
                                    }
                                    break;
                                case "Int16":
                                    Int16 sshortVal = 0;
                                    if (this.Read<int, Int16>(reg.Register, out sshortVal) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, sshortVal, dt.Ticks));
                                    }
                                    break;
                                case "Byte":
                                    byte tinyVal = 0;
                                    if (this.Read<int, byte>(reg.Register, out tinyVal) == 0)
                                    {
                                        readingValues.Add(GetUniformedValue(reg, tinyVal, dt.Ticks));
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // A second register with the same Name makes Add throw, and the catch
                            // below reports that as an exception event.
                            if (readingValues.Count > 0)
                                readings.Add(reg.Name, readingValues);
                        }
                        catch (Exception ex)
                        {
                            TriggerExceptionHandler($"OSD GetMeasurements {ex.Message }  \r\n {ex.StackTrace}");
                            SDKLogger.Instance.Error($"OSD GetMeasurements {ex.Message }  \r\n {ex.StackTrace}");
                        }
                        // Wait some time to prevent MODBUS exception
                        if (this.Proxy.ThrottleTraffic) { System.Threading.Thread.Sleep(2000); }
                    }
                }
                this._deviceStates.ConnectedDeviceChannels = readings.Count;

                return readings;
            }
        }

        /// <summary>
        /// Applies the value conversion stored under vckey when it is enabled. A recognized unit is
        /// converted to standard, then to the globally selected unit, and type and unit are
        /// relabelled from the conversion. The result is always value*Scale+Offset; for example,
        /// Scale 2 and Offset 1 turn 10 into 21.
        /// </summary>
        protected void ConvertValue(string vckey, ref MeasuredValue mv)
        {
            if (Settings.ValueConversionSetting.ValueConversions != null
                && Settings.ValueConversionSetting.ValueConversions.ContainsKey(vckey)
                && Settings.ValueConversionSetting.ValueConversions[vckey].Enabled)
            {
                float offset = Settings.ValueConversionSetting.ValueConversions[vckey].Offset;
                float val = mv.Value;
                var mtype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(mv.Meta.Units, MeasurementUtil.Instance.GetStandardMeasurementType(mv.Meta.Type));
                if (!string.IsNullOrEmpty(mtype))
                {
                    //Convert to standard double.
                    val = MeasurementUtil.Instance.ConvertToStandard(val, mtype, mv.Meta.Units);

                    //Convert to specified double
                    val = MeasurementUtil.Instance.ConvertToSpecified(val, 5, mtype, PeldenorSFGlobalSettings.Instance.UnitSelections[mtype]);

                    mv.Meta.Type = Settings.ValueConversionSetting.ValueConversions[vckey].Type;
                    mv.Meta.Units = Settings.ValueConversionSetting.ValueConversions[vckey].Unit;
                }
                mv.Value = val * Settings.ValueConversionSetting.ValueConversions[vckey].Scale + offset;
            }
        }

        /// <summary>
        /// Turns a raw register value into a MeasuredValue. It parses the value's text, applies the
        /// value conversion keyed "ID-name-0", then converts to the standard unit when the unit is
        /// recognized.
        /// </summary>
        protected MeasuredValue GetUniformedValue(RegisterDescripter reg, object val, long ticks)
        {
            MeasuredValue mv = new MeasuredValue();
            mv.Timestamp = ticks;

            mv.Meta = new MeasurementMeta()
            {
                Type = reg.Type == null ? "Unknown" : reg.Type,
                Units = reg.Unit == null ? "Unknown" : reg.Unit
            };

            mv.Value = float.Parse(val.ToString());
            var key = this.ID + "-" + reg.Name + "-" + "0";
            this.ConvertValue(key, ref mv);
            if (!string.IsNullOrEmpty(MeasurementUtil.Instance.FindMeasurementTypeByUnit(mv.Meta.Units,
                MeasurementUtil.Instance.GetStandardMeasurementType(mv.Meta.Type))))
            {
                MeasurementUtil.Instance.ConvertToStandard(ref mv);
            }

            try
            {
                var flv = Convert.ToSingle(val);
                // The test uses the raw value, not the converted one. A raw 9998, 9999, -999 or
                // -9999 becomes NaN, which TestAlarms skips.
                if (flv == 9998 || flv == -999
                    || flv == -9999 || flv == 9999)
                {
                    mv.Value = float.NaN;
                }
            }
            catch
            {
            }
            return mv;
        }

        /// <summary>
        /// Converts an existing value to the standard unit when its unit maps to a known
        /// measurement type.
        /// </summary>
        protected void GetUniformedValue(ref MeasuredValue mv)
        {
            if (!string.IsNullOrEmpty(MeasurementUtil.Instance.FindMeasurementTypeByUnit(mv.Meta.Units,
                MeasurementUtil.Instance.GetStandardMeasurementType(mv.Meta.Type))))
            {
                MeasurementUtil.Instance.ConvertToStandard(ref mv);
            }
        }

        /// <summary>
        /// True only for a coordinator, when there is no previous reading or the number of keys
        /// differs.
        /// </summary>
        private bool UpdateMeasurementMetaRequired(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (Meta.IsCoordinator)
            {
                if (LastMeasurements == null ||
                LastMeasurements.Keys.Count != readings.Keys.Count)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only in direct read or read/write meta modes, when a key present in both readings
        /// has a first value whose Type and Units both differ from last time. It is false when
        /// there is no previous reading.
        /// </summary>
        private bool IsProbeInternalDirectMeasurementMetaChanged(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (LastMeasurements == null)
            {
                return false;
            }

            if (Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite
                || Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadOnly)
            {
                if (LastMeasurements?.Values?.Count <= 0 || readings?.Values?.Count <= 0)
                {
                    return false;
                }
            }

            var diffs = from rd in readings join lm in LastMeasurements
                        on rd.Key equals lm.Key
                        where !rd.Value[0].Meta.Type.Equals(lm.Value[0].Meta.Type) &&
                              !rd.Value[0].Meta.Units.Equals(lm.Value[0].Meta.Units)
                        select new { lm = lm.Value[0].Meta, rd = rd.Value[0].Meta };

            if (Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadWrite
                || Meta.SensorDeviceMetaDirectReadWrite == SensorDeviceMetaDirectReadWrite.ReadOnly)
            {
                if (diffs.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records the status and raises a device status event; an unchanged status returns at
        /// once. Saved end-device meta is then replayed with the flag forced. When the device goes
        /// Offline, every endpoint in a copy is marked Offline, so _endDeviceMeta keeps the
        /// statuses last read.
        /// </summary>
        protected void SetState(DeviceStatus status)
        {
            if (_deviceStates.Status == status.ToString())
            {
                return;
            }

            this._deviceStates.Status = status.ToString();
            DeviceStatusUpdateEvent evt = null;
            if (this.OnDeviceEventReceived != null)
            {
                evt = new DeviceStatusUpdateEvent
                {
                    DeviceID = this.ID,
                    Source = this.ID,
                    Event = this._deviceStates.Status,
                    Message = this._deviceStates.ToJsonString(),
                    HumanMessage = this._deviceStates.ToHumanString()
                };

                OnDeviceEventReceived(this, evt);
            }

            if (_endDeviceMeta != null && _endDeviceMeta.Count > 0)
            {
                var endMeta = ObjectUtil.Clone(_endDeviceMeta);

                if (this._deviceStates.Status == "Offline")
                {
                    foreach (var key in endMeta.Keys)
                    {
                        endMeta[key]["Status"] = this._deviceStates.Status;
                    }
                }
                TriggerEndDeviceStatusEvent(endMeta, true);
            }
        }

        /// <summary>
        /// Wraps the escaped text as {"Exception":"..."}; nothing is raised when there is no
        /// subscriber.
        /// </summary>
        private void TriggerExceptionHandler(string msg)
        {
            if (OnDeviceEventReceived != null)
            {
                PeldenorDeviceExceptionEvent evt = new PeldenorDeviceExceptionEvent
                {
                    DeviceID = this.ID,
                    Source = this.ID,
                    Event = "Exception",
                    Message = "{" + $"\"Exception\":\"{EscapeJson(msg)}\"" + "}"
                };
                OnDeviceEventReceived(this, evt);
            }
        }

        private static string EscapeJson(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in s ?? "")
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns false, without starting, when there are no pull definitions. A PullInterval of 0
        /// is saved back as 5 seconds. Running is set only when the proxy is already connected.
        /// </summary>
        private bool StartTimer()
        {
            if (this.Settings.DevicePullDefs == null)
            {
                return false;
            }

            if (this.Settings.RuntimeParams.PullInterval == 0)
            {
                this.Settings.RuntimeParams.PullInterval = 5;
            }
            this._timer.Interval = this.Settings.RuntimeParams.PullInterval * 1000;
            this._timer.Start();

            if (Proxy != null)
            {
                if (_commProxy.IsConnected)
                {
                    SetState(DeviceStatus.Running);
                }
            }
            return true;
        }

        /// <summary>
        /// Stops polling and reports Stopped; the connection is left open.
        /// </summary>
        public virtual bool Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            SetState(DeviceStatus.Stopped);

            return true;
        }
        /// <summary>
        /// On the first call it reads register meta and publishes Meta's descriptive attributes
        /// under ID. It then publishes measurement meta, runs one pull at once and starts the
        /// timer. Exceptions before the timer starts are discarded; the result comes from
        /// StartTimer alone.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (!_metaRead)
                {
                    this.ReadDeviceMeta();
                    _metaRead = true;
                    var meta = new Dictionary<string, Dictionary<string, string>>();
                    meta.Add(this.ID, this.Meta.DescriptiveAttr);
                    TriggerMetaUpdatedEvent(meta);
                }


                var measurementMeta = GetMeasurementMeta();
                TriggerMeasurementMetaUpdate(measurementMeta);


                PullDeviceData(this, null);
            }
            catch
            {

            }

            return StartTimer();
        }

        /// <summary>
        /// Builds a new channel from CommParams on each call. A null channel or an exception
        /// returns false. On success the encoder and assembler hooks run again, InitDevice runs
        /// when connected, and the retry counter resets.
        /// </summary>
        public virtual bool Connect()
        {

            try
            {
                _retryConnectionCount++;
                _commProxy.CommChannel = CommChannelFactory.CreateCommunicationChannel(Settings.CommParams);
                if (_commProxy.CommChannel == null)
                {
                    if (_retryConnectionCount <= 5)
                        SDKLogger.Instance.Error($"Device {this.ID} failed to connect.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (_retryConnectionCount <= 5)
                    SDKLogger.Instance.Error($"OSD Connect ({_commProxy.GetID()}) {ex.Message } \r\n {ex.StackTrace}");
                return false;
            }
            SetCommandEncoder();
            SetFrameAssembler();
            if (this.Proxy.IsConnected)
                this.InitDevice();
            _retryConnectionCount = 0;

            SDKLogger.Instance.Info($"Device {this.ID} is connected.");
            return true;
        }

        /// <summary>
        /// Reports Offline before stopping the timer and closing the channel.
        /// </summary>
        public virtual bool Disconnect()
        {
            SetState(DeviceStatus.Offline);
            this._timer.Stop();
            _commProxy.CommChannel.Close();
            return true;
        }

        /// <summary>
        /// Closes the channel and leaves the timer and state as they are, for the
        /// DisconnectAfterRead mode.
        /// </summary>
        protected bool DisconnectWithoutStop()
        {
            _commProxy.CommChannel.Close();
            return true;
        }

        /// <summary>
        /// Refreshes the state snapshot from Settings. When connected and meta is not yet read, it
        /// moves to Ready; when not connected, it marks Offline and sets ConnectedTime to "--".
        /// </summary>
        protected virtual void InitDevice()
        {
            _deviceStates.DeviceName = Settings.DeviceName;
            _deviceStates.DeviceID = Settings.GetDeviceID();
            _deviceStates.Model = Settings.Model;
            _deviceStates.Family = Settings.Family;
            _deviceStates.Battery = false;
            if (_commProxy != null && _commProxy.IsConnected)
            {
                if (_metaRead == false)
                {
                    _deviceStates.ConnectedTime = DateTime.UtcNow.ToString("o");
                    _deviceStates.Status = DeviceStatus.Ready.ToString();
                    SetState(DeviceStatus.Ready);
                }
            }
            else
            {
                _deviceStates.Status = DeviceStatus.Offline.ToString();
                SetState(DeviceStatus.Offline);
                _deviceStates.ConnectedTime = "--";
            }
        }
        public virtual void SetEndPointAddr(int busAddr)
        {
            this.Settings.CommParams.EndPointAddress = busAddr;
        }

        /// <summary>
        /// The bus address is set from Settings before each read, because the proxy may serve
        /// several endpoints. The return code comes from the proxy, and callers treat 0 as success.
        /// </summary>
        public virtual int Read<S, T>(S addr, out T value, int length = 0, int offset = 0)
        {
            this._commProxy.BusAddress = Settings.CommParams.EndPointAddress;
            return this._commProxy.Read<S, T>(addr, out value, length, offset);
        }

        public virtual int Write<S, T>(S addr, T value, int offset = 0)
        {
            this._commProxy.BusAddress = Settings.CommParams.EndPointAddress;
            return this._commProxy.Write<S, T>(addr, value, offset);
        }

        /// <summary>
        /// The base device supports no parameter writes and returns false.
        /// </summary>
        public virtual bool WriteDeviceParams<T>(string source, string channel, T value)
        {
            return false;
        }

        /// <summary>
        /// Matches each register by Register number and writes only those whose InitValue differs.
        /// The first write that returns nonzero ends the method with false. Unknown registers are
        /// skipped, and a parse failure is discarded and that register skipped. Int32 and Int16
        /// types are not written.
        /// </summary>
        public virtual bool UpdateRegisterValues(List<RegisterDescripter> regs, string deviceID = null)
        {
            foreach (var reg in regs)
            {
                try
                {
                    var orgReg = this.Settings.DevicePullDefs.RegisterRequestList.Find(o => o.Register == reg.Register);
                    if (orgReg == null)
                    {
                        continue;
                    }
                    if (reg.InitValue != orgReg.InitValue)
                    {
                        switch (reg.ValueType)
                        {
                            case "float":
                                if (this.Write<int, float>(reg.Register, float.Parse(reg.InitValue)) != 0)
                                {
                                    return false;
                                }
                                break;
                            case "UInt32":
                                if (this.Write<int, UInt32>(reg.Register, UInt32.Parse(reg.InitValue)) != 0)
                                {
                                    return false;
                                }
                                break;
                            case "UInt16":
                                if (this.Write<int, ushort>(reg.Register, ushort.Parse(reg.InitValue)) != 0)
                                {
                                    return false;
                                }
                                break;
                            case "Byte":

                                if (this.Write<int, byte>(reg.Register, byte.Parse(reg.InitValue)) != 0)
                                {
                                    return false;
                                }
                                break;
                            case "String":
                                if (this.Write<int, string>(reg.Register, reg.InitValue) != 0)
                                {
                                    return false;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                }
                catch
                {

                }
            }
            return true;
        }

        /// <summary>
        /// Throws when CommParams are missing. The ID format is "DeviceAddress_EndPointAddress".
        /// </summary>
        protected virtual string GetDeviceID()
        {
            if ((this.Settings == null) || (this.Settings.CommParams == null))
            {
                throw new Exception("Communication Parameter is unknow, not able to get device id");
            }
            return $"{this.Settings.CommParams.DeviceAddress}_{this.Settings.CommParams.EndPointAddress}";
        }

        protected virtual string GetDeviceSource()
        {
            if ((this.Settings == null) || (this.Settings.CommParams == null))
            {
                throw new Exception("Communication Parameter is unknow, not able to get device id");
            }

            return this.Settings.CommParams.EndPointAddress.ToString();
        }
        /// <summary>
        /// The base device has no end devices and returns null; overrides supply per-endpoint meta
        /// keyed by endpoint.
        /// </summary>
        protected virtual Dictionary<string, Dictionary<string, string>> QueryConnectedDevicesMeta()
        {
            return null;
        }

        /// <summary>
        /// With no proxy, any status other than Active becomes Offline, without an event. A
        /// disconnected proxy reports Offline through SetState, unless DisconnectAfterRead makes
        /// disconnection expected.
        /// </summary>
        public virtual DeviceStates GetDeviceState()
        {
            if (this.Proxy == null)
            {
                if (this._deviceStates.Status != DeviceStatus.Active.ToString())
                    this._deviceStates.Status = DeviceStatus.Offline.ToString();
                return this._deviceStates;
            }

            if (!this.Proxy.IsConnected && !this.Settings.DisconnectAfterRead)
            {
                SetState(DeviceStatus.Offline);
                return this._deviceStates;
            }
            return this._deviceStates;
        }

        /// <summary>
        /// Looks up a conversion under "id-source-channel"; returns null when there are no
        /// conversions or no match.
        /// </summary>
        protected ValueConversion GetValueConversion(string id, string source, string channel)
        {
            if (this.Settings.ValueConversionSetting == null || this.Settings.ValueConversionSetting.ValueConversions == null)
            {
                return null;
            }
            var key = $"{id}-{source}-{channel}";
            if (this.Settings.ValueConversionSetting.ValueConversions.ContainsKey(key))
            {
                return this.Settings.ValueConversionSetting.ValueConversions[key];
            }
            return null;
        }

        /// <summary>
        /// Lists each enabled register with RegisterType 0 as channel "0". A matching value
        /// conversion overrides the type and unit. Points with an alarm definition carry the live
        /// tracker status. Returns null when there are no pull definitions.
        /// </summary>
        public virtual List<MeasurePointExt> GetMeasurePoints()
        {

            var points = new List<MeasurePointExt>();
            if (this.Settings.DevicePullDefs != null)
            {
                foreach (RegisterDescripter reg in this.Settings.DevicePullDefs.RegisterRequestList)
                {
                    if (reg.RegisterType == 0 && reg.Enabled)
                    {
                        var vc = GetValueConversion(ID, reg.Name, "0");
                        MeasurePointExt mp = new MeasurePointExt()
                        {
                            Device = ID,
                            Source = reg.Name,
                            Alias = reg.Name,
                            Channel = "0",
                            AllowTypeUpdate = reg.AllowUnitChange,
                            Enabled = reg.Enabled,
                            Alarmed = false,
                            Type = vc == null ? reg.Type : vc.Type,
                            Unit = vc == null ? reg.Unit : vc.Unit
                        };
                        var alarmKey = $"{ID}.{reg.Name}.0";
                        if (this.Settings.AlarmSettings != null
                            && this.Settings.AlarmSettings.AlarmDefs != null
                            && this.Settings.AlarmSettings.AlarmDefs.ContainsKey(alarmKey))
                        {
                            mp.Alarmed = true;
                            mp.AlarmStatus = Alarms?.Where(qq => qq.Key.Equals(ID + "+" + reg.Name + "+" + mp.Channel)).Select(ss => ss.Value).FirstOrDefault();
                        }
                        points.Add(mp);
                    }
                }
                return points;
            }
            return null;
        }

        protected virtual List<RegisterDescripter> GetAvailableRegisters()
        {
            return GetAvailablePullTable();
        }

        protected virtual List<RegisterDescripter> GetAvailablePullTable()
        {
            return new List<RegisterDescripter>();
        }

        public virtual void SetCommandEncoder()
        {
        }

        public virtual void SetFrameAssembler()
        {
        }

        /// <summary>
        /// Returns the definition under "ID.source.channel", or null.
        /// </summary>
        public AlarmDef GetAlarmDef(string source, string channel)
        {
            var key = $"{this.ID}.{source}.{channel}";
            if (this.Settings.AlarmSettings != null
                && this.Settings.AlarmSettings.AlarmDefs != null
                && this.Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
            {
                return this.Settings.AlarmSettings.AlarmDefs[key];
            }
            return null;
        }

        /// <summary>
        /// Returns one entry per measure point; points without a definition get an empty AlarmDef.
        /// </summary>
        public List<SetAlarmDef> GetAlarmDefs()
        {
            var mps = GetMeasurePoints();
            var defs = new List<SetAlarmDef>();

            foreach (var mp in mps)
            {
                var def = GetAlarmDef(mp.Source, mp.Channel);
                if (def == null)
                {
                    defs.Add(new SetAlarmDef()
                    {
                        Channel = mp.Channel,
                        DeviceID = mp.Device,
                        Source = mp.Source,
                        AlarmDef = new AlarmDef() { }
                    });
                }
                else
                {
                    defs.Add(new SetAlarmDef()
                    {
                        Channel = mp.Channel,
                        DeviceID = mp.Device,
                        Source = mp.Source,
                        AlarmDef = def
                    });
                }
            }
            return defs.ToList();
        }
        /// <summary>
        /// Stores each definition under its own DeviceID rather than this device's ID. A Diabled
        /// type also clears an active alarm at once. The Save result is ignored and true is
        /// returned.
        /// </summary>
        public bool SetAlarmDefs(List<SetAlarmDef> defs)
        {
            if (Settings.AlarmSettings.AlarmDefs == null)
            {
                Settings.AlarmSettings.AlarmDefs = new Dictionary<string, AlarmDef>();
            }
            foreach (var def in defs)
            {
                var key = $"{def.DeviceID}.{def.Source}.{def.Channel}";
                if (Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
                {
                    Settings.AlarmSettings.AlarmDefs[key] = def.AlarmDef;
                }
                else
                {
                    Settings.AlarmSettings.AlarmDefs.Add(key, def.AlarmDef);
                }

                if (def.AlarmDef.AlarmType == AlarmType.Diabled)//Manual disalarm
                {
                    ManualDisalarm(def.Source, def.Channel);
                }
            }
            Settings.Save();
            return true;
        }
        /// <summary>
        /// Stores a clone under "ID.source.channel" and raises a runtime event. If Save fails, the
        /// key is removed and false is returned.
        /// </summary>
        public bool SetAlarmDef(SetAlarmDef request)
        {
            var key = $"{this.ID}.{request.Source}.{request.Channel}";

            if (Settings.AlarmSettings == null)
            {
                Settings.AlarmSettings = new DeviceAlarmSetting();
            }

            if (Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
            {
                Settings.AlarmSettings.AlarmDefs[key] = ObjectUtil.Clone(request.AlarmDef);
            }
            else
            {
                Settings.AlarmSettings.AlarmDefs.Add(key, ObjectUtil.Clone(request.AlarmDef));
            }
            TriggerDeviceRuntimeEvent("Alarm", JsonUtil.ToJsonString(request));

            if (Settings.Save())
            {
                return true;
            }
            Settings.AlarmSettings.AlarmDefs.Remove(key);
            return false;
        }

        /// <summary>
        /// Removes one definition but clears every tracked alarm. Missing AlarmSettings counts as
        /// success.
        /// </summary>
        public bool ClearAlarmDef(SetAlarmDef request)
        {
            var key = $"{this.ID}.{request.Source}.{request.Channel}";
            if (Settings.AlarmSettings == null)
            {
                return true;
            }

            if (Settings.AlarmSettings.AlarmDefs.ContainsKey(key))
            {
                Settings.AlarmSettings.AlarmDefs.Remove(key);
            }
            _alarmTracker.Clear();


            TriggerDeviceRuntimeEvent("Clear Alarm", JsonUtil.ToJsonString(request));
            return Settings.Save();
        }

        public virtual DeviceRuntimeParams GetRuntimeParams(string deviceID)
        {
            return Settings.RuntimeParams;
        }

        /// <summary>
        /// Needs a non-empty list of available registers. An enabled point missing from the pull
        /// table is added as a clone of the available register. An enabled point that exists gets
        /// its type and unit, plus offset and register from the available list, or offset = point
        /// index when that has none. A disabled point that exists is removed.
        /// </summary>
        public virtual bool SetMeasurePoints(List<MeasurePointExt> mps)
        {
            var availReg = GetAvailableRegisters();
            if(availReg == null || availReg.Count == 0)
            {
                return false;
            }

            for (int idx = 0; idx < mps.Count; idx++)
            {
                RegisterDescripter reg = Settings.DevicePullDefs.RegisterRequestList.Where(r => r.Name == mps[idx].Source).FirstOrDefault();
                RegisterDescripter preg;
                if (mps[idx].Enabled)
                {
                    preg = availReg.Where(r => r.Name == mps[idx].Source).FirstOrDefault();

                    if (reg == null && preg != null)
                    {
                        reg = ObjectUtil.Clone(preg);
                        reg.Unit = mps[idx].Unit;
                        reg.Type = mps[idx].Type;
                        reg.Offset = preg.Offset;
                        reg.Register = preg.Register;
                        reg.Enabled = mps[idx].Enabled;
                        if (string.IsNullOrEmpty(reg.Type))
                        {
                            reg.Type = "Unknown";
                        }

                        this.Settings.DevicePullDefs.RegisterRequestList.Add(reg);
                    }
                    else
                    {
                        reg.Unit = mps[idx].Unit;
                        reg.Type = mps[idx].Type;
                        if (preg != null)
                        {
                            reg.Offset = preg.Offset;
                            reg.Register = preg.Register;
                        }
                        else
                        {
                            reg.Offset = idx;
                        }
                        if (string.IsNullOrEmpty(reg.Unit) || reg.Unit == "UNKNOWN")
                        {
                            reg.Unit = mps[idx].Unit;
                        }
                    }

                }
                else if (reg != null)
                {
                    this.Settings.DevicePullDefs.RegisterRequestList.Remove(reg);
                }
            }

            this.Settings.Save();
            return true;
        }

        /// <summary>
        /// Replaces the runtime parameters and applies them. A runtime name renames the device,
        /// disabling alarms clears the tracker, and 0 becomes 5 seconds. A changed interval stops
        /// the timer, pauses 900 ms when a proxy exists, and restarts it.
        /// </summary>
        public virtual bool SetRuntimeParams(DeviceRuntimeParams param)
        {
            this.Settings.RuntimeParams = ObjectUtil.Clone(param);



            if (!string.IsNullOrEmpty(this.Settings.RuntimeParams.DeviceRuntimeName))
            {
                this.Settings.DeviceName = this.Settings.RuntimeParams.DeviceRuntimeName;
                _deviceStates.DeviceName = Settings.DeviceName;
            }
            this.Settings.DisconnectAfterRead = param.DisconnectAfterRead;

            if (!this.Settings.RuntimeParams.EnableAlarm)
            {
                this._alarmTracker.Clear();
            }
            if (this.Settings.RuntimeParams.PullInterval == 0)
            {
                this.Settings.RuntimeParams.PullInterval = 5;
            }
            if (_timer.Interval != (Settings.RuntimeParams.PullInterval * 1000))
            {
                _timer.Stop();
                if (Proxy != null)
                {
                    System.Threading.Thread.Sleep(900);
                }
                this._timer.Interval = this.Settings.RuntimeParams.PullInterval * 1000;
                this._timer.Start();
            }

            TriggerDeviceRuntimeEvent("Runtime Update", "");

            return this.Settings.Save();
        }

        /// <summary>
        /// Sets the unit on every register with that name. When none exists, it adds a bare
        /// descriptor holding only the name and unit.
        /// </summary>
        public virtual bool SetMeasureUnit(string name, string channel, string unit)
        {
            bool hasItem = false;
            foreach (var reg in this.Settings.DevicePullDefs.RegisterRequestList)
            {
                if (reg.Name == name)
                {
                    reg.Unit = unit;
                    hasItem = true;
                }
            }

            if (!hasItem)
            {
                RegisterDescripter item = new RegisterDescripter()
                {
                    Unit = unit,
                    Name = name
                };
                this.Settings.DevicePullDefs.RegisterRequestList.Add(item);
            }
            return this.Settings.Save();
        }

        /// <summary>
        /// Null returns false. Empty current sensors are replaced by a clone; otherwise each key is
        /// added or overwritten with a clone. Exceptions are logged and return false.
        /// </summary>
        public virtual bool SetSensorConfig(string nodeID, Dictionary<string, SensorConfiguration> sensors)
        {
            try
            {
                if(sensors == null)
                {
                    return false;
                }
                if (this.Settings.Sensors == null || this.Settings.Sensors.Count() == 0)
                {
                    this.Settings.Sensors = ObjectUtil.Clone(sensors);
                }
                else
                {
                    foreach (var key in sensors.Keys)
                    {
                        if (Settings.Sensors.ContainsKey(key))
                        {
                            Settings.Sensors[key] = ObjectUtil.Clone(sensors[key]);
                        }
                        else
                        {
                            Settings.Sensors.Add(key, ObjectUtil.Clone(sensors[key]));
                        }

                    }
                }


                this.Settings.Save();
                TriggerDeviceRuntimeEvent("Sensor Configure Update", "");

                return true;
            }
            catch (Exception ex)
            {
                SDKLogger.Instance.Error($"OSD SetSensorConfig {ex.Message}");
            }
            return false;
        }
        /// <summary>
        /// Reads each register with RegisterType 1 and appends name and value to UserDefined. Every
        /// call appends again, which is why Start reads only once.
        /// </summary>
        public virtual void ReadDeviceMeta()
        {
            foreach (var reg in this.Settings.DevicePullDefs.RegisterRequestList)
            {
                if (reg.RegisterType == 1)
                {
                    if (reg.ValueType == "float")
                    {
                        float val = 0;
                        if (this.Read<int, float>(reg.Register, out val) == 0)
                        {
                            _deviceStates.UserDefined.Add(new DeviceStates.KeyValue { Name = reg.Name, Value = val.ToString() });
                        }
                    }
                    else if (reg.ValueType == "UInt32")
                    {
                        uint val = 0;
                        if (this.Read<int, UInt32>(reg.Register, out val) == 0)
                        {
                            _deviceStates.UserDefined.Add(new DeviceStates.KeyValue { Name = reg.Name, Value = val.ToString() });
                        }
                    }
                    else if (reg.ValueType == "UInt16")
                    {
                        UInt16 val = 0;
                        if (this.Read<int, UInt16>(reg.Register, out val) == 0)
                        {
                            _deviceStates.UserDefined.Add(new DeviceStates.KeyValue { Name = reg.Name, Value = val.ToString() });
                        }
                    }
                    else if (reg.ValueType == "Byte")
                    {
                        byte val = 0;
                        if (this.Read<int, byte>(reg.Register, out val) == 0)
                        {
                            _deviceStates.UserDefined.Add(new DeviceStates.KeyValue { Name = reg.Name, Value = val.ToString() });
                        }
                    }
                    else if (reg.ValueType == "String")
                    {
                        string val = "";
                        if (this.Read<int, string>(reg.Register, out val) == 0)
                        {
                            _deviceStates.UserDefined.Add(new DeviceStates.KeyValue { Name = reg.Name, Value = val.ToString() });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base device accepts any extra config and ignores it.
        /// </summary>
        public virtual bool SetAdditionalDeviceConfig(string config)
        {
            return true;
        }

        public virtual string GetAdditionalDeviceConfig()
        {
            return "";
        }

        /// <summary>
        /// The base device has no runtime alias, so null is published to alias handlers.
        /// </summary>
        public virtual DeviceAlias AliasPopulatedFromDeviceAtRuntime(DeviceSettings deviceSettings)
        {
            return null;
        }

        /// <summary>
        /// Returns registers with RegisterType 2, or null when the pull table is empty.
        /// </summary>
        public List<RegisterDescripter> GetDeviceAdjustableProperties()
        {
            var qq = Settings.DevicePullDefs.RegisterRequestList;
            if (qq != null && qq.Count > 0)
            {
                var adjProperties = qq.Where(o => o.RegisterType == 2);
                if (adjProperties != null)
                {
                    return adjProperties.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces a register with the same Name, or adds a new one. A new register with Register
        /// 0 and a non-empty list gets one above the highest existing number; for example, 3 and 7
        /// give 8. It then saves and republishes measurement meta.
        /// </summary>
        public bool UpdateRegisterDescripter(RegisterDescripter reg)
        {
            lock (_syncObj)
            {
                var foundIdx = this.Settings.DevicePullDefs.RegisterRequestList.FindIndex(o => o.Name == reg.Name);
                if (foundIdx < 0)
                {
                    if (this.Settings.DevicePullDefs.RegisterRequestList.Count > 0 && reg.Register == 0)
                    {
                        int maxr = 0;
                        foreach (var rr in this.Settings.DevicePullDefs.RegisterRequestList)
                        {
                            if (rr.Register > maxr)
                            {
                                maxr = rr.Register;
                            }
                        }
                        reg.Register = maxr + 1;
                    }
                    this.Settings.DevicePullDefs.RegisterRequestList.Add(reg);
                }
                else
                {
                    this.Settings.DevicePullDefs.RegisterRequestList[foundIdx] = reg;
                }

                Settings.Save();
                var mmeta = this.GetMeasurementMeta();
                this.TriggerMeasurementMetaUpdate(mmeta);

                return true;
            }
        }

        /// <summary>
        /// Removes the first register with the same Register number, then saves and republishes
        /// meta even when nothing matched.
        /// </summary>
        public bool RemoveRegisterDescripter(RegisterDescripter reg)
        {
            lock (_syncObj)
            {
                var foundIdx = this.Settings.DevicePullDefs.RegisterRequestList.FindIndex(o => o.Register == reg.Register);
                if (foundIdx >= 0)
                {
                    this.Settings.DevicePullDefs.RegisterRequestList.RemoveAt(foundIdx);
                }
                Settings.Save();

                var mmeta = this.GetMeasurementMeta();
                this.TriggerMeasurementMetaUpdate(mmeta);

                return true;
            }

        }

        /// <summary>
        /// Collects points, config, runtime parameters, state, alarms and registers into one
        /// anonymous object, returned in a single-element array.
        /// </summary>
        public virtual object GetDeviceTwinData()
        {
            var mps = GetMeasurePoints();
            var adConf = GetAdditionalDeviceConfig();
            var rtParams = GetRuntimeParams(this.ID);
            var state = GetDeviceState();
            var adj = GetDeviceAdjustableProperties();
            var regs = Settings.DevicePullDefs.RegisterRequestList;
            var alarms = GetAlarmDefs();
            var twin = new { name = this.Name, mps, adConf, rtParams, state, alarms, adj, regs };
            return new[] { twin };
        }

        /// <summary>
        /// ConvertValue and GetValueConversion look entries up by "ID-source-channel", so vc.Key
        /// takes effect only in that form.
        /// </summary>
        public bool SetValueConversion(ValueConversion vc)
        {
            if (Settings.ValueConversionSetting.ValueConversions.ContainsKey(vc.Key))
            {
                this.Settings.ValueConversionSetting.ValueConversions[vc.Key] = vc;
            }
            else
            {
                this.Settings.ValueConversionSetting.ValueConversions.Add(vc.Key, vc);
            }
            Settings.Save();
            return true;
        }

        public List<ValueConversion> GetValueConversions()
        {
            return Settings.ValueConversionSetting.ValueConversions.Values.ToList();
        }


        /// <summary>
        /// True when both are non-empty and the unit maps to a known measurement type for the
        /// standard form of measurementType.
        /// </summary>
        public virtual bool  FoundGlobalSensorUnit(string unit, string measurementType)
        {
            if (string.IsNullOrEmpty(unit) || string.IsNullOrEmpty(measurementType))
            {
                return false;
            }
            return !string.IsNullOrEmpty(MeasurementUtil.Instance.FindMeasurementTypeByUnit(unit,
                MeasurementUtil.Instance.GetStandardMeasurementType(measurementType)));
        }
    }
   
}
