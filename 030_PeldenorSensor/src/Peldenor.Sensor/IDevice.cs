/*
 * Declares callbacks for a sent and received text pair, and for a device with its two-level,
 * string-keyed metadata.
 */
namespace Peldenor.Sensor
{
    public delegate void TransactionLoggingHandler(string sent, string received);

    public delegate void MetaDataHandler(IDevice device, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> deviceMetas);
}
