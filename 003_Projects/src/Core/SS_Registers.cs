using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor.SmartSensor
{
}
