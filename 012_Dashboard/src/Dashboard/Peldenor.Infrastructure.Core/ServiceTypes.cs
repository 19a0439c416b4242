/*
 * Kinds of service that can be created, with Unknow as the last member.
 */
using Peldenor.Sensor;

namespace Peldenor.Infrastructure.Core
{
    public enum ServiceTypes
    {
        OPCService,

        DeviceService,

        DataService,

        OPCDAService,

        MQTTService,

        ModbusService,

        EtherNetIPService,

        BACNetService,

        ReportingService,

        Unknow
    }
}
