/*
 * Turns a dynamic list of end-device records into per-device caches held by the gateway, keyed by
 * each record's id: status and attribute strings, channel-to-MeasurementMeta maps, and interval
 * properties. Each record's measurement units and types are normalised through MeasurementUtil
 * before they are stored. After the loop, cached entries for devices missing from this payload are
 * removed under _objLock. Measurement points whose source device has disappeared are then filtered
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Peldenor.Logger;
using Peldenor.Sensor.Utils;
using Newtonsoft.Json;
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.LayerN
{
    public partial class LayerNGateway : SensingDevice
    {
        /// <summary>
        /// Expects data to be enumerable, with each element exposing id and optionally status,
        /// attribute, measurement and property members.
        /// </summary>
        private void DecodeDeviceStatus(dynamic data)
        {
            // Collects every id seen in this payload, so the pruning step after the loop can tell
            // which cached devices are stale.
            var listEndDevices = new List<string>();
            foreach (var sensorData in data)
            {
                string endDeviceID = sensorData.id;

                listEndDevices.Add(endDeviceID);

                var endDeviceStatus = new Dictionary<string, string>();

                if (sensorData.status != null)
                {
                    endDeviceStatus.Add("Status", sensorData.status.ToString());
                }

                if (sensorData.attribute != null)
                {
                    foreach (var attribute in sensorData.attribute)
                    {
                        // Dictionary.Add throws on a duplicate key, so an attribute key that
                        // repeats or equals "Status" stops the whole decode.
                        endDeviceStatus.Add(attribute.key.ToString(), attribute.value.ToString());
                    }
                }

                // The whole status map is replaced rather than merged, so attributes dropped by
                // the device disappear from the cache.
                if (_internalEndDeviceMeta.ContainsKey(endDeviceID))
                {
                    _internalEndDeviceMeta[endDeviceID] = endDeviceStatus;
                }
                else
                {
                    _internalEndDeviceMeta.Add(endDeviceID, endDeviceStatus);
                }

                if (sensorData.measurement != null)
                {
                    var measurements = new Dictionary<string, MeasurementMeta>();

                    // Suffix counter used to keep several channels with no name from colliding
                    // inside one device's map.
                    var counter = 0;

                    foreach (var measurement in sensorData.measurement)
                    {
                        var encoder = SmartSensorEncoder.ToPrintableString(measurement.unit.ToString());
                        var type = MeasurementTypes.Unknown.ToString();
                        // Reading a member the dynamic object lacks throws, and the empty catch
                        // then leaves type as Unknown.
                        try
                        {
                            if (!string.IsNullOrEmpty(measurement.type.ToString()))
                            {
                                type = measurement.type.ToString();
                            }

                        }
                        catch
                        {

                        }

                        // A non-empty result means the unit matched a known type, and this later
                        // sets IsGlobalDefinedMeasurement.
                        var measurementType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(encoder, MeasurementUtil.Instance.GetStandardMeasurementType(type));

                        // The raw type is swapped for its standard name only when the unit lookup
                        // returns that same raw string.
                        if (!string.IsNullOrEmpty(measurementType) && type.Equals(measurementType))
                        {
                            type = MeasurementUtil.Instance.GetStandardMeasurementType(measurementType);
                        }

                        // A two-character temperature unit keeps only its second character, so
                        // "ab" becomes "b".
                        if (type.Equals("Temperature") && encoder.Length == 2)
                        {
                            encoder = encoder.Substring(1, 1);
                        }
                        try
                        {
                            if (type.Equals(MeasurementTypes.Unknown.ToString()))
                            {
                                // When no type was supplied, the type is inferred from the unit
                                // alone.
                                type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(encoder);
                            }

                            var channel = MeasurementTypes.Unknown.ToString();
                            try
                            {
                                if (!string.IsNullOrEmpty(measurement.channel.ToString()))
                                {
                                    channel = measurement.channel.ToString();
                                }
                            }
                            catch
                            {

                            }

                            // A repeated "Unknown" channel becomes "Unknown_0", then "Unknown_1",
                            // and so on. A repeated named channel is not renamed, so Add throws
                            // and the outer catch silently skips that measurement.
                            if (measurements.ContainsKey(channel))
                            {
                                if (MeasurementTypes.Unknown.ToString().Equals(channel))
                                {
                                    channel = string.Format("{0}_{1}", channel, counter++);
                                }
                            }

                            measurements.Add(channel, new MeasurementMeta
                            {
                                Type = type,
                                Units = encoder,
                                IsGlobalDefinedMeasurement = !string.IsNullOrEmpty(measurementType),
                            });
                        }
                        catch
                        {

                        }
                    }

                    // Only records that carry measurements replace the map, so a record without
                    // them keeps its earlier measurement metadata.
                    if (_measurementMeta.ContainsKey(endDeviceID))
                    {
                        _measurementMeta[endDeviceID] = measurements;
                    }
                    else
                    {
                        _measurementMeta.Add(endDeviceID, measurements);
                    }
                }

                if (sensorData.property != null)
                {
                    var endDeviceProperties = new List<LayerNKeyValuePair>();

                    foreach (var property in sensorData.property)
                    {
                        var key = property.key.ToString();

                        // EventInterval is the only property kept, and it is stored under the
                        // display name "Interval(s)".
                        if (key.Equals("EventInterval"))
                        {
                            endDeviceProperties.Add(new LayerNKeyValuePair
                            {
                                Name = "Interval(s)",
                                InitValue = property.value.ToString(),
                            });
                        }
                    }

                    if (_endDeviceProperties.ContainsKey(endDeviceID))
                    {
                        _endDeviceProperties[endDeviceID] = endDeviceProperties;
                    }
                    else
                    {
                        _endDeviceProperties.Add(endDeviceID, endDeviceProperties);
                    }
                }
            }

            lock (_objLock)
            {
                // ToList takes a snapshot, so removing keys does not break the enumeration over
                // the live dictionary.
                foreach (var endDeviceMeta in _internalEndDeviceMeta.ToList())
                {
                    if (!listEndDevices.Contains(endDeviceMeta.Key))
                    {
                        _internalEndDeviceMeta.Remove(endDeviceMeta.Key);
                    }
                }

                foreach (var endDeviceMeta in _measurementMeta.ToList())
                {
                    if (!listEndDevices.Contains(endDeviceMeta.Key))
                    {
                        _measurementMeta.Remove(endDeviceMeta.Key);
                    }
                }

                // If there are more distinct point sources than devices with measurement metadata,
                // points are rebuilt. Only points whose Source is still in _internalEndDeviceMeta
                // are kept. Every value must be a MeasurePoint, or the cast throws.
                if (_measurementPoints.Select(mm => ((MeasurePoint)mm.Value).Source).Distinct().ToList().Count > _measurementMeta.Count)
                {
                    var measurementPoints = _measurementPoints.Where(mp => _internalEndDeviceMeta.ContainsKey(((MeasurePoint)mp.Value).Source)).ToDictionary(dd => dd.Key, dd => dd.Value);
                    // The filtered dictionary is cloned and replaces the field, rather than the
                    // existing dictionary being edited in place.
                    _measurementPoints = ObjectUtil.Clone(measurementPoints);
                }
            }
        }
    }
}
