using Peldenor.Sensor;
using Peldenor.UISupport;

namespace Peldenor.Configuration.CN6xx
{
    public static class CN6xxHelper
    {
        /// <summary>
        /// Writes one holding register (Modbus function 06); true when the device accepted the value.
        /// </summary>
        public static bool SingleRegisterWrite(DeviceViewModel dvm, CN6xxSystemRegisters register, ushort value)
        {
            return SingleRegisterWrite(dvm, (int)register, value);
        }

        public static bool SingleRegisterWrite(DeviceViewModel dvm, int register, ushort value)
        {
            if (dvm?.Proxy == null)
                return false;

            return dvm.Proxy.Write(register, value) == (int)ProtocolError.ERR_NONE;
        }
    }
}
