/*
 * Turns the gateway's readings reply into measured values per node id, and records for each node
 * which channel name each value index has. A node's data is a JSON string whose Values entries
 * become MeasuredValue objects. Each timestamp comes from BaseTime plus the entry's T. Each meta
 * comes from _measurementMeta for known channels, or is built from the name otherwise. The name
 * map stored in _channelNames replaces that node's previous one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;

using log4net;

using Peldenor.Sensor;
using Peldenor.Sensor.Utils;

using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        private Dictionary<string, List<MeasuredValue>> DecodeReadings(dynamic data)
        {
            // Parse target; a V that is not a number becomes NaN, yet the value is still marked
            // valid.
            float dummyval = 0;
            // Epoch for the timestamps: BaseTime plus T counts milliseconds from the Unix epoch.
            DateTime baseTime = new DateTime(1970, 1, 1);
            Dictionary<string, List<MeasuredValue>> mvs = new Dictionary<string, List<MeasuredValue>>();

            foreach (var nodes in data)
            {
                string id = nodes.id;
                List<MeasuredValue> mv = new List<MeasuredValue>();
                Dictionary<int, string> channelNames = new Dictionary<int, string>();

                // Nodes with empty data get no entry in the result and keep their previous channel
                // names.
                if (!string.IsNullOrEmpty(nodes.data.Value))
                {
                    // j counts the Generic channels matched in _measurementMeta so far; suffix
                    // numbers the second and later Generic names.
                    int j = 0;
                    int suffix = 0;

                    dynamic jObject = JsonConvert.DeserializeObject(nodes.data.Value);

                    for (int i = 0; i < jObject.Values.Count; ++i)
                    {
                        dynamic value = jObject.Values[i];

                        // Only the first sample of each entry is used.
                        dynamic time = jObject.BaseTime.Value + value.Values[0].T.Value;

                        if (!float.TryParse(value.Values[0].V.Value.ToString(), out dummyval))
                        {
                            dummyval = float.NaN;
                        }

                        // There are 10000 ticks per millisecond: BaseTime 1000 and T 500 give 1500
                        // ms, i.e. 15,000,000 ticks after the epoch.
                        MeasuredValue m = new MeasuredValue()
                        {
                            Value = dummyval,

                            Timestamp = (long)(baseTime.Ticks + 10000L * time),
                            IsValid = true
                        };

                        try
                        {
                            // Named channels known for this node take their stored meta; Generic
                            // ones are looked up below by numbered name; other names get meta
                            // built from the name and its standard unit.
                            if (_measurementMeta.ContainsKey(id) && _measurementMeta[id].ContainsKey(value.Name.ToString()) && !value.Name.ToString().Equals(GenericMeasurement))
                            {
                                m.Meta = _measurementMeta[id][value.Name.ToString()];
                            }
                            else if (value.Name.ToString().Equals(GenericMeasurement))
                            {
                                string name;

                                // Successive Generic entries map to Generic, Generic_0, Generic_1
                                // and so on, matching the keys their meta is stored under.
                                switch (j)
                                {
                                    case 0:
                                        name = value.Name.ToString();
                                        break;
                                    case 1:
                                        name = string.Format("{0}_{1}", value.Name.ToString(), (suffix++));
                                        break;
                                    default:
                                        name = string.Format("{0}_{1}", value.Name.ToString(), (suffix++));
                                        break;
                                }

                                // A Generic name missing from the meta throws, and the catch gives
                                // the value Unknown meta; j is not advanced, though suffix already
                                // was for every name but the plain one.
                                if (_measurementMeta.ContainsKey(id) && _measurementMeta[id].ContainsKey(name))
                                {
                                    m.Meta = _measurementMeta[id][name];
                                    j++;
                                }
                                else
                                {
                                    throw new Exception(string.Format("{0} - MeasurementMeta key({1}-{2}) not found.", "DecodeReadings", id, name));
                                }
                            }
                            else
                            {

                                m.Meta = new MeasurementMeta()
                                {
                                    Type = value.Name.ToString(),
                                    Units = MeasurementUtil.Instance.GetStandardUnit(value.Name.ToString(), "")
                                };
                            }
                        }
                        catch
                        {
                            // Any failure in the meta lookup, such as the Generic miss above,
                            // keeps the value with Unknown type and units instead of dropping it.
                            m.Meta = new MeasurementMeta
                            {
                                Type = "Unknown",
                                Units = "Unknown",
                            };
                        }

                        // Index i maps to the entry's name, or for a Generic entry to its meta
                        // type, which is Unknown after a failed lookup.
                        channelNames.Add(i, !value.Name.ToString().Equals(GenericMeasurement) ? value.Name.ToString() : m.Meta.Type);
                        mv.Add(m);
                    }
                    if (_channelNames.ContainsKey(id))
                    {
                        _channelNames[id] = channelNames;
                    }
                    else
                    {
                        _channelNames.Add(id, channelNames);
                    }
                    // A node id repeated in data makes Add throw, ending the whole decode.
                    mvs.Add(id, mv);
                }
            }

            return mvs;
        }
    }
}
