/*
 * Selects which radio a device has: none, sub-GHz or BLE.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public enum RadioType
    {
        NoRadio = 0,
        PeldenorSubGHz,
        BLE
    }
}
