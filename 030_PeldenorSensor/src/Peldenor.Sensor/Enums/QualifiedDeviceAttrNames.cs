/*
 * Holds fixed string keys for device attributes such as name, firmware, battery level, signal
 * strength and addresses. Each constant's value equals its own name. Because they are const, their
 * values are copied into any assembly that uses them at compile time, so a changed value reaches
 * callers only once those callers are rebuilt.
 */
namespace Peldenor.Sensor
{
    public static class QualifiedDeviceAttrNames
    {
        public const string Name = "Name";
        public const string Manufacturer = "Manufacturer";
        public const string Firmware = "Firmware";
        public const string RFFirmware = "RFFirmware";
        public const string Hardware = "Hardware";
        public const string Model = "Model";
        public const string Family = "Family";
        public const string Serial = "Serial";
        public const string SleepTime = "SleepTime";
        public const string BatteryLevel = "BatteryLevel";
        public const string DeviceVoltage = "DeviceVoltage";
        public const string SignalStrength = "SignalStrength";
        public const string SuccessRate = "SuccessRate";
        public const string CalibrationTime = "CalibrationTime";
        public const string NetworkAddress = "NetworkAddress";
        public const string ParentAddress = "ParentAddress";
        public const string Status = "Status";
    }
}
