namespace Peldenor.Sensor
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum iServerRegisters
    {
        TEMPERETURE_1 = 1,            //Read Temperature 1
        TEMPERETURE_2 = 2,            //Read Temperature 2
        PRESSURE = 3,               //Read Pressure
        HUMIDITY = 4,               //Read Humidity
        DEWPOINT = 5,               //Read Dew Point
        POWER_SOURCE = 6,           //Read Power Source
        RELAY_STATE = 7,            //Read Relay State
        RESET = 8,                  //Reset command
        DISABLE_RELAY_ALARM_CONDITION_CHK = 9,  //Disable Relay Alarm Condition
        RESET_RELAY_LATCH_CONDITION = 10,  //Reset Relay Latch Condition
        ENABLE_RELAY_ALARM_CONDITION_CHK = 11,  //Enable Relay Alarm Condition
        CLOSE_RELAY_LESS_200MS = 12,  //Momentary Close the Relay
        CLOSE_RELAY = 13,  //Close Relay
        OPEN_RELAY = 14,  //Open the Relay
        ALL_READINGS = 15,  //Read Temp1,Temp2,Pressure,humidity and dew point together
        X01READING = 16,                   // 0x01 Read Command
        CUSTOM = 17

    }
}
