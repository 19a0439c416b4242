/*
 * Label strings for a device's groups of IOs, inputs, outputs, settings and programs; being const,
 * they are copied into callers at compile time.
 */
namespace Peldenor.Configuration.SmartSensor
{
    public static class SmartSensorViewModelConstant
    {
        public const string CVMIoString = "IOs";
        public const string InputsString = "Inputs";
        public const string OutputsString = "Outputs";
        public const string SettingsString = "Device Settings";
        public const string ProgramsString = "Programs";
    }
}
