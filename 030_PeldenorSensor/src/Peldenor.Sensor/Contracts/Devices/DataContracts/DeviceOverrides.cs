/*
 * Lists connection kinds and data extraction modes; neither sets explicit values, so member order
 * fixes the numbers.
 */
namespace Peldenor.Sensor
{
    public enum ConnectionType
    {
        USB,
        RS232,
        RS485,
        TCP,
        Bluetooth,
        USBSerial,
        Offline,
        IP,
        REST,
    };
    public enum DataExtractType
    {
        ExtractNew,
        ExtractRange,
        ExtractAll,
        ClearAll,
        DeviceReset
    }

}
