/*
 * Models a wireless coordinator that gathers measurements pushed by other devices rather than
 * polling them. Incoming bytes are decoded into frames keyed by device ID. Each frame replaces
 * that ID's entry in LastMeasurements and in the metadata map, and HandleReadingLocal registers or
 * refreshes one measure point per source and channel. Measurement and meta events are then raised.
 * Units come from the frame, or from register definitions in Settings when the frame reports
 * "Unknown"; SetMeasureUnit writes those definitions. Frames reach the handler only after
 * SetFrameAssembler has run with a proxy channel present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class UWTCRec12 : SensingDevice
    {
        /// <summary>
        /// Keyed "device.source.channel": this device's ID, a key of the readings dictionary, and
        /// the value's index in that key's list.
        /// </summary>
        private Dictionary<string, MeasurePointExt> _measurementPoints;
        /// <summary>
        /// Latest meta per frame device ID, replaced whole on each frame.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _connectedDevicesMeta;
 
        public UWTCRec12()
            : base()
        {
            // Init guarantees Meta and both dictionaries exist before any frame arrives.
            Init();

            // Settings can be null here, so the coordinator flag is set only when it is present.
            if (Settings != null)
                Settings.RuntimeParams.IsCoordinator = true;
        }

        public UWTCRec12(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            Init();

            if (Settings != null)
                Settings.RuntimeParams.IsCoordinator = true;
        }


        private void Init()
        {
            if (Meta == null)
                Meta = new DeviceDescripter();
            Meta.IsCoordinator = true;
            Meta.DescriptiveAttr["Family"] = "Wireless";
            Meta.DescriptiveAttr["Model"] = "UWTC_REC12";
            _measurementPoints = new Dictionary<string, MeasurePointExt>();
            _connectedDevicesMeta = new Dictionary<string, Dictionary<string, string>>();

            this.LastMeasurements = new Dictionary<string, List<MeasuredValue>>();
        }

        protected void HandleReadingLocal(Dictionary<string, List<MeasuredValue>> readings)
        {
            if (readings == null)
                return;

            // Receives the number of keys in readings, not the total number of channels.
            _deviceStates.ConnectedDeviceChannels = readings.Count;
            string device = this.GetDeviceID();

            foreach (string key in readings.Keys)
            {
                for (int i = 0; i < readings[key].Count; i++)
                {
                    MeasuredValue measuredValue = readings[key][i];
                    // Example: this device ID "R1", key "7" and index 2 give combkey "R1.7.2" and
                    // tkey "7.2"; tkey matches the register names SetMeasureUnit creates.
                    string combkey = string.Format("{0}.{1}.{2}", device, key, i);
                    string tkey = string.Format("{0}.{1}", key, i);
                    if (_measurementPoints.ContainsKey(combkey))
                    {
                        // Only values reported as "Unknown" take a unit from settings, and the
                        // first register with a matching name wins.
                        if (measuredValue.Meta.Units == "Unknown")
                        {
                            foreach (RegisterDescripter rd in Settings.DevicePullDefs.RegisterRequestList)
                            {
                                if (tkey == rd.Name)
                                {
                                    _measurementPoints[combkey].Unit = rd.Unit;
                                    measuredValue.Meta.Units = MeasurementUtil.GetUnit(rd.Unit);
                                    measuredValue.Meta.Type = MeasurementUtil.GetType(measuredValue.Meta.Units);
                                    break;
                                }
                            }
                        }
                        // GetUniformedValue runs only for points already registered; the reading
                        // that creates a point skips it.
                        this.GetUniformedValue(ref measuredValue);
                    }
                    else
                    {
                        MeasurePointExt mp = new MeasurePointExt()
                        {
                            Device = device,
                            Source = key,
                            Channel = i.ToString(),
                            Enabled = true,
                            AllowTypeUpdate = true,
                            Unit = measuredValue.Meta.Units.ToString(),
                            Alarmed = false,
                            AllowSelect = false
                        };
                        if (measuredValue.Meta.Units == "Unknown")
                        {
                            foreach (RegisterDescripter rd in Settings.DevicePullDefs.RegisterRequestList)
                            {
                                if (tkey == rd.Name)
                                {
                                    mp.Unit = rd.Unit;
                                    // Unlike the existing-point branch, which sets only Units and
                                    // Type, this replaces the value's whole Meta.
                                    MeasurementMeta meta = MeasurementUtil.Instance.GetMeasurementMeta(mp.Unit);
                                    measuredValue.Meta = meta;
                                    break;
                                }
                            }
                        }
                        // The alarm flag set here is recomputed on each GetMeasurePoints call.
                        if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(combkey))
                        {
                            mp.Alarmed = true;
                        }
                        _measurementPoints.Add(combkey, mp);
                    }
                }
            }
        }

        void CommChannel_OnDataReceivedEvent(object sender, byte[] data)
        {
            object obj = null;
            // Only a Decode result of 1 is handled; any other result drops the bytes.
            if (this.Proxy.Encoder.Decode<object>(data, ref obj) == 1)
            {
                UWTCRec12FrameData frame = obj as UWTCRec12FrameData;
                string id = frame.DeviceID.ToString();
                // A frame replaces that device's earlier measurements entirely, while other
                // devices' entries stay, so the event carries the latest data for every ID seen so
                // far.
                if (!LastMeasurements.ContainsKey(id))
                {
                    LastMeasurements.Add(id, frame.Measurements);
                }
                else
                {
                    LastMeasurements[id] = frame.Measurements;
                }
                // Runs over all of LastMeasurements before the event fires, so unit resolution has
                // already happened when listeners see the values.
                HandleReadingLocal(LastMeasurements);
                this.TriggerMeasurementEvent(LastMeasurements);

                if (!_connectedDevicesMeta.ContainsKey(id))
                {
                    _connectedDevicesMeta.Add(id, frame.Meta);
                }
                else
                {
                    _connectedDevicesMeta[id] = frame.Meta;
                }
                this.TriggerMetaUpdatedEvent(_connectedDevicesMeta);
            }
        }

        /// <summary>
        /// Returns the dictionary the receive handler fills instead of querying the device.
        /// </summary>
        protected override Dictionary<string, List<MeasuredValue>> GetMeasurements()
        { 
            return LastMeasurements;
        }

        public override bool SetMeasurePoints(List<MeasurePointExt> mps)
        {
            return base.SetMeasurePoints(mps);
        }

        /// <summary>
        /// Sets the unit on every register named "name.channel" and adds one if none matches. It
        /// then saves Settings and updates the cached point if one exists. It always returns true.
        /// </summary>
        public override bool SetMeasureUnit(string name, string channel, string unit)
        {
            bool found = false;
            string key = string.Format("{0}.{1}", name, channel);
            foreach (RegisterDescripter rd in Settings.DevicePullDefs.RegisterRequestList)
            {
                if (rd.Name == key)
                {
                    rd.Unit = unit;
                    found = true;
                }
            }

            if (!found)
            {
                RegisterDescripter rd = new RegisterDescripter()
                {
                    Unit = unit,
                    Name = key
                };
                Settings.DevicePullDefs.RegisterRequestList.Add(rd);
            }
            // Saving happens before the point lookup, so the unit is kept even when no point is
            // registered yet, and a later "Unknown" reading picks it up.
            Settings.Save();
            string combkey = string.Format("{0}.{1}.{2}", ID, name, channel);
            if (_measurementPoints.ContainsKey(combkey))
            {
                _measurementPoints[combkey].Unit = unit;
            }

            return true;
        }

        protected override Dictionary<string, Dictionary<string, string>> QueryConnectedDevicesMeta()
        {
            return _connectedDevicesMeta;
        }

        public override List<MeasurePointExt> GetMeasurePoints()
        {
            // Each flag is cleared and then set again from the current AlarmDefs, so a point whose
            // alarm definition was removed reports false.
            foreach (string mp in _measurementPoints.Keys)
            {
                _measurementPoints[mp].Alarmed = false;
                if (Settings.AlarmSettings.AlarmDefs != null && Settings.AlarmSettings.AlarmDefs.ContainsKey(mp))
                {
                    _measurementPoints[mp].Alarmed = true;
                }
            } 
            return _measurementPoints.Values.ToList();
        }

        public override void SetCommandEncoder()
        {
            // Does nothing when Proxy is null.
            Proxy?.SetEncoder(new UWTCRec12CommandEncoder());
        }

        public override void SetFrameAssembler()
        {
            if (Proxy != null && Proxy.CommChannel != null)
            {
                Proxy.CommChannel.FrameAssembler = new UWTCRec12FrameAssembler();
                // Each call adds another subscription, so calling this twice would handle each
                // frame twice.
                Proxy.CommChannel.OnDataReceivedEvent += new DataReceived(CommChannel_OnDataReceivedEvent);
            }
        }
    }
}
