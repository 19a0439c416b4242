/*
 * Contract for settings that save to a path and load from one.
 */
namespace Peldenor.Sensor
{
    public interface IDeviceSettings
    {
        bool Save(string path);
        IDeviceSettings Load(string path);
    }
}
