namespace Peldenor.Sensor
{
    /// <summary>
    /// Registers used for passive device to communicate with server.
    /// </summary>
    public enum PassiveDeviceRegisters
    {
        /// <summary>
        /// Sequence number of current reading.
        /// </summary>
        SEQ_NUM = 0,
        /// <summary>
        /// Wireless interface MAC address
        /// </summary>
        MAC,
        /// <summary>
        /// Supply voltage (mV or RSSI if battery powered)
        /// </summary>
        POWER,
        /// <summary>
        /// Battery voltage level (0 - 99%)
        /// </summary>
        BATTERY_LEVEL,
        /// <summary>
        /// The device type and its configuration mode.
        /// </summary>
        DEVICE_TYPE,
        /// <summary>
        /// Reading of channel 1
        /// </summary>
        READING1,
        /// <summary>
        /// Reading of channel 2
        /// </summary>
        READING2,
        /// <summary>
        /// Reading of channel 3
        /// </summary>
        READING3,
        /// <summary>
        /// Reading of channel 4
        /// </summary>
        READING4,
        /// <summary>
        /// Signal strength (dB)
        /// </summary>
        RSSI,
        /// <summary>
        /// Rolling packet transmission success rate (0 - 99%)
        /// </summary>
        SUCCESS_RATE,
        /// <summary>
        /// Sensor Read Interval (Seconds)
        /// </summary>
        PERIOD,
        /// <summary>
        /// Channel Configuration
        /// </summary>
        C,
        /// <summary>
        /// Sensor indicator 1
        /// </summary>
        N1,
        /// <summary>
        /// Sensor indicator 2
        /// </summary>
        N2,
        /// <summary>
        /// Sensor reading (mV, C, F, K) * 10
        /// </summary>
        R,
        /// <summary>
        /// Sensor unit and studio settings
        /// </summary>
        W,
        /// <summary>
        /// Module Status
        /// </summary>
        STATUS,
        /// <summary>
        /// Gateway Version
        /// </summary>
        VERSION,
        /// <summary>
        /// Sensor temperature reading (C)
        /// </summary>
        SENSOR_TC,
        // 40 - 47 defined by sensor type bit
        // 0x28 - 0x2F
        OFFSET1 = 40,
        /// <summary>
        /// Members after OFFSET1 count up by one: SCALE1 is 41, OFFSET2 42, up to SCALE4 at 47.
        /// Inserting a member anywhere below shifts every later register. Registers 20-39 have no
        /// member, since SENSOR_TC is 19.
        /// </summary>
        SCALE1,
        OFFSET2,
        SCALE2,
        OFFSET3,
        SCALE3,
        OFFSET4,
        SCALE4,
        // 48,49 only for thermocouple
        TC_TYPE1,
        /// <summary>
        /// TC_TYPE2 is 49, so VI_TYPE1 lands on 50 without an explicit value.
        /// </summary>
        TC_TYPE2,
        // 50-59 only for VI
        VI_TYPE1,
        /// <summary>
        /// The count runs from VI_TYPE1 at 50 to VI_UNIT4 at 59, which keeps UGF at 60.
        /// PRESSUREUNIT (53) and PRESSURE_UNIT (55) are separate registers.
        /// </summary>
        VI_TYPE2,
        TEMP_UNIT,
        PRESSUREUNIT,
        CJ_COMPENSATION,
        PRESSURE_UNIT,
        VI_UNIT1,
        VI_UNIT2,
        VI_UNIT3,
        VI_UNIT4,
        // 60
        /// Update Config or Firmware
        UGF,
        // 61-77
        /// Device Id
        DEVICE_ID,
        /// <summary>
        /// DEVICE_ID is 61, so WAKEUP_PERIOD is 62, and each following member adds one.
        /// </summary>
        WAKEUP_PERIOD,
        STATIC_IP,
        CHANNEL,
        POWER_SAVE,
        SSID,
        PROTOCOL,
        SERVER_PORT,
        NETMASK,
        SERVER_IP,
        PASSWORD,
        DHCP,
        GATEWAY,
        AUTHENTICATION,
        OTA_PORT,
        SERVER_REQUEST,
        /// <summary>
        /// Lands on 77, the top of the 61-77 block, only while no member is added or removed above
        /// it.
        /// </summary>
        FIRMWARE
    }
}
