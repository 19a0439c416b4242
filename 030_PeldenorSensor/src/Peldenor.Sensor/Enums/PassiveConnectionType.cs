/*
 * Transports a passive connection can use: UDP, TCP or MQTT.
 */
namespace Peldenor.Sensor
{
    public enum PassiveConnectionType
    {
        UDP,
        TCP,
        MQTT
    }
}
