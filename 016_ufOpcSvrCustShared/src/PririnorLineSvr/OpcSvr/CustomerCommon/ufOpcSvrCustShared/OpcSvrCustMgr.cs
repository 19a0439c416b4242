namespace ufOpcSvrCustShared
{
    // =================================================================
    // Item-level value quality codes, which also apply to condition and event objects. 
    // The quality format is (bits, low to high):
    //      2 bits Limit
    //      4 bits SubStatus
    //      2 bits Quality
    // =================================================================
    public enum QualityEnum
    {
        // ---------------------------------------------
        // Bits 7 & 6 MSBs (at 8-bit position), bad
        // ---------------------------------------------
        OPC_QUALITY_BAD = 0b00000000,
        /// <summary>
        /// The substatus occupies bits 5 to 2, so consecutive codes step by 4. For example,
        /// 0b00000100 is bad with substatus 1, and 0b00011100 is bad with substatus 7.
        /// </summary>
        OPC_QUALITY_CONFIG_ERROR = 0b00000100,
        OPC_QUALITY_NOT_CONNECTED = 0b00001000,
        OPC_QUALITY_DEVICE_FAILURE = 0b00001100,
        OPC_QUALITY_SENSOR_FAILURE = 0b00010000,
        // While data includes the last known value, it is not currently valid or "good"
        OPC_QUALITY_LAST_KNOWN = 0b00010100,
        OPC_QUALITY_COMM_FAILURE = 0b00011000,
        OPC_QUALITY_OUT_OF_SERVICE = 0b00011100,
        // No value is available because the item has not been updated yet.
        OPC_QUALITY_WAITING_FOR_INITIAL_DATA = 0b00100000,
        
        // ---------------------------------------------
        // Bits 7 & 6 MSBs (at 8-bit position), uncertain
        // ---------------------------------------------
        OPC_QUALITY_UNCERTAIN = 0b01000000,
        // The server only had access to the last usable value.
        OPC_QUALITY_LAST_USABLE = 0b01000100,
        OPC_QUALITY_SENSOR_CAL = 0b01010000,
        // EGU means "engineering unit"
        OPC_QUALITY_EGU_EXCEEDED = 0b01010100,
        /// <summary>
        /// Decoded per the layout, 0b01011000 is quality 01 (uncertain), substatus 0110 (6) and
        /// limit 00. No member sets the two limit bits, so a raw value carrying them matches no
        /// named member.
        /// </summary>
        OPC_QUALITY_SUB_NORMAL = 0b01011000,

        // ---------------------------------------------
        // Both bits 7 & 6 MSBs (at 8-bit position), so good
        // ---------------------------------------------
        OPC_QUALITY_GOOD = 0b11000000,
        // The value has been overridden locally.
        OPC_QUALITY_LOCAL_OVERRIDE = 0b11011000,
    }
}
