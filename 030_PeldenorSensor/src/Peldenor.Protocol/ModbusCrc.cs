namespace Peldenor.Sensor
{
    public static class ModbusCrc
    {
        /// <summary>
        /// CRC-16/MODBUS (init 0xFFFF, polynomial 0xA001); the low byte is sent first.
        /// </summary>
        public static ushort CalcModbusCRC(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
