namespace Peldenor.Sensor
{
    /// <summary>
    /// Zero is ZWREC_FIRMWARE, so an unset value of this type reads as a firmware update.
    /// </summary>
    public enum zwSeriesRegisters
    {
        ZWREC_FIRMWARE = 0,                  // ZWREC-485 FIRMWARE UPDATE
        ZWREC_RADIO = 1,                     // ZWREC-485 RADIO UPDATE

        READINGS = 100,						// Read Inputs
        FW_VERSION = 101,					// Read Firmware Version
        STATUS = 102,						// Read Status Word
        UPDATE_INTERVAL = 103,              // Update Interval
        SET_INTERVAL = 104,					// Set Update Interval
        BATTERY_VOLTAGE = 105,              // Battery Voltage inValue is in Volts Value is in %
        SIGNAL_STRENGTH = 106,				// Radio Signal Strength inValue is in dBm Value is in %
        SIGNAL_QUALITY = 107,				// Radio Signal Quality
        NETWORK_ADDRESS = 108,				// Network Address of the Module
        PARENT_ADDRESS = 109,				// Parent Address of the Module
        RESET = 110,						// Reset module
        STAY_ON = 111,                     // Stay-on Mode
        NORMAL_OPERATION = 112,				// Normal Operation.
        SET_NAME = 113,                     // Updates the module name
        STATE = 114,						// == 0 for OFF Mode == 1 for ON Mode

        /// <summary>
        /// Each ALL_ code is its single-module code plus 100 up to NORMAL_OPERATION. SET_NAME has
        /// no ALL_ form, so ALL_STATE is 213, not 214.
        /// </summary>
        ALL_READINGS = 200,					// Read Inputs
        ALL_FW_VERSION = 201,				// Read Firmware Version
        ALL_STATUS = 202,					// Read Status Word
        ALL_UPDATE_INTERVAL = 203,			// Update Interval
        ALL_SET_INTERVAL = 204,				// Set Update Interval
        ALL_BATTERY_VOLTAGE = 205,			// Read Battary Voltage inValue is in Volts Value is in %
        ALL_SIGNAL_STRENGTH = 206,			// Read Radio Signal Strength inValue is in dBm Value is in %
        ALL_SIGNAL_QUALITY = 207,			// Radio Signal Quality
        ALL_NETWORK_ADDRESS = 208,			// Network Address of the Module
        ALL_PARENT_ADDRESS = 209,			// Parent Address of the Module
        ALL_RESET = 210,					// Reset modules
        ALL_STAY_ON = 211,					// Stay-on Mode
        ALL_NORMAL_OPERATION = 212,			// Normal Operation.
        ALL_STATE = 213,					// == 0 for OFF Mode == 1 for ON Mode
    }
}
