/*
 * Keeps shared MongoDB state in static properties: a client, a database handle and a connected
 * flag.
 */
using MongoDB.Driver;

namespace Peldenor.ZALVATIA.Datatool
{
    public static class DBConnection
    {
        internal static IMongoClient MongoClient { get; private set; }
        internal static IMongoDatabase MongoDB { get; set; }
        internal static bool IsDBConnected { get; set; }
    }
}
