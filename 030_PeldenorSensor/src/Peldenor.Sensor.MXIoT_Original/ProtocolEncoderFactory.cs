/*
 * Creates a new protocol encoder for a given protocol type on every call. Nothing is cached here,
 * so encoders that keep per-exchange state, such as zwSeriesCommandEncoder with its last register
 * and device status map, are never handed out twice by this factory.
 */
namespace Peldenor.Sensor
{
    public class ProtocolEncoderFactory
    {
        public static ProtocolEncoder CreateProtocolEncoder(ProtocolType type)
        {
            // The switch has eleven types that get an encoder. A ProtocolType value added later
            // without a case of its own falls to the default branch and yields null.
            switch (type)
            {
                case ProtocolType.Modbus_ASCII:
                    {
                        return new ModbusASCIIEncoder();
                    }

                case ProtocolType.Modbus_RTU:
                    {
                        return new ModbusRTUEncoder();
                    }

                case ProtocolType.Modbus_TCP:
                    {
                        return new ModbusTCPIPEncoder();
                    }

                case ProtocolType.Peldenor:
                    {
                        return new PeldenorProtocolEncoder();
                    }

                case ProtocolType.iServer:
                    {
                        return new iServerCommandEncoder();
                    }

                case ProtocolType.OM_DAQ:
                    {
                        return new OMDaqCommandEncoder();
                    }
                case ProtocolType.zwSeries:
                    {
                        return new zwSeriesCommandEncoder();
                    }
                case ProtocolType.iSeries:
                    {
                        return new iSeriesDeviceProtocolEncoder();
                    }
                case ProtocolType.DataReceiver:
                    {
                        return new PassiveDeviceEncoder();

                    }
                case ProtocolType.UWTCREC12:
                    {
                        return new UWTCRec12CommandEncoder();
                    }
                case ProtocolType.Pressure:
                    {
                         return new PressureDeviceProtocolEncoder();
                    }
                // ASCIICommand has no encoder and returns null, just as an unlisted type does, so
                // callers must check the result before encoding with it.
                case ProtocolType.ASCIICommand:
                    {
                        return null;
                    }

                default:
                    {
                        return null;
                    }
                     
            }
            
        }
    }
}
