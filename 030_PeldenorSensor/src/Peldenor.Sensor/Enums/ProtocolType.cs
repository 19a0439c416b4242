/*
 * Communication protocols a device may use, from three Modbus variants to other named families,
 * with Unknown as the last value.
 */
namespace Peldenor.Sensor
{
    public enum ProtocolType
    {
        Modbus_ASCII,
        Modbus_RTU,
        Modbus_TCP,
        Peldenor,
        iSeries,
        iServerEIT,
        zwSeries,
        iServer,
        OM_DAQ,
        OM_DAQ_XL,
        DataReceiver,
        UWTCREC12,
        ASCIICommand,
        Pressure,
        WebAPI,
        Unknown
    }
}
