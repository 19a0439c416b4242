/*
 * Delegate types that pass a device together with measured values or measurement metadata, grouped
 * in lists under string keys.
 */
using System.Collections.Generic;

namespace Peldenor.Sensor
{
    public delegate void MeasurementHandler(IDevice device, Dictionary<string, List<MeasuredValue>> measurements);
    public delegate void MeasurementMetaHandler(IDevice device, Dictionary<string, List<MeasurementMetaExt>> mmeta);
}
