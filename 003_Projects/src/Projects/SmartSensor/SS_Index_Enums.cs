using System;
using System.Linq;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// These are byte offsets in the index register space, spaced by each register's width.
    /// DEVICE_ID is U32 at 0x00-0x03, so VERSION starts at 0x04. The offsets are set by the device
    /// layout and must not be renumbered.
    /// </summary>
    public enum SS_Index_Register
    {
        /// <summary>
        /// U32 - This device ID registers
        /// </summary>
        DEVICE_ID = 0x00,
        /// <summary>
        /// U16 - Firmware version 2 digit
        /// </summary>
        VERSION = 0x04,

        /// <summary>
        /// U16 - Hardware version 2 digit
        /// </summary>
        HARDWARE_VERSION = 0x08,

        /// <summary>
        /// U8 - specifies sensor to output on modbus register 0xF000 
        /// </summary>
        SENSOR_OUTPUT_SELECT = 0x0C,

        /// <summary>
        /// U8 - Specifies index which block starts at - identifies data structure
        /// </summary>
        BLOCK_START_OFFSET = 0x0D,

        /// <summary>
        /// U16 - Usage counter in hours.
        /// </summary>
        OPERATING_HOURS = 0x0E,       

        /// <summary>
        /// U16 - Event 0 timebase - 1 LSB 0f value is 100ms default is 5 (500ms)
        /// </summary>
        EVENT_0_TIME_BASE = 0x10,

        /// <summary>
        /// U16 - Event 1 timebase - 1 LSB 0f value is 100ms default is 5 (500ms)
        /// </summary>
        EVENT_1_TIME_BASE = 0x12,

        /// <summary>
        /// U32 - system control register
        /// </summary>
        SYSTEM_CONTROL = 0x14,

        /// <summary>
        /// U16 - interrupt status flag register
        /// interrupts on logging event
        /// </summary>
        INTERRUPT_STATUS = 0x16,

        /// <summary>
        /// U16 - Interrupt control register. Interrupt occurs on events
        /// </summary>
        INTERRUPT_CONTROL = 0x18,

        /// <summary>
        /// U8 Number of sensors, first index for each sensor
        /// </summary>
        NUMBEROFSENSORS = 0x1A,

        /// <summary>
        /// U8 Number of I/O devices, second index for each output
        /// Starts at zero and goes to DEVICE_NUMBEROFIO - 1
        /// </summary>
        NUMBEROFOUTPUTS = 0x1B,

        /// <summary>
        /// U8 - Operating temperature U8
        /// LSB value in Celsius Range is -20C to +80C 
        /// -20, -19, -18.... 79, 80
        /// </summary>
        OPERATING_TEMP = 0x1C,

        /// <summary>
        /// U8 - Operating voltage 
        /// LSB value is 13.8 V
        /// </summary>
        OPERATING_VOLT = 0x1D,
        
        /// <summary>
        /// U8 - Number of sensors fault flags.  1 flag per sensor
        /// </summary>
        FAULT_PROCESS = 0x1E,

        /// <summary>
        /// U8 - Error code if corresponding bit is set in fault process
        /// </summary>
        FAULT_CODE = 0x1F,

        /// <summary>
        /// U16 - Current event 0 timer value
        /// LSB value 1 time base unit.
        /// </summary>
        EVENT_0_TIMER = 0x20,

        /// <summary>
        /// U16 - Current event 1 timer value
        /// LSB value 1 time base unit
        /// </summary>
        EVENT_1_TIMER = 0X22,



        /// <summary>
        /// U16 - System Status Register - parameters/Fault
        /// </summary>
        SYSTEM_STATUS = 0x24,

        /// <summary>
        /// U16 - Trigger request register - write 1 to request trigger for 
        /// datalogging or logging event - set/Clr by system.
        /// </summary>
        TRIGGER_REQUESTS = 0X26,


        /// <summary>
        /// U32 - Time stamp of earliest time to extract records
        /// </summary>
        EXTRACT_START_TIME = 0x28,

        /// <summary>
        /// U32 - Time stamp of last time to extract records
        /// </summary>
        EXTRACT_END_TIME = 0x2C,

        /// <summary>
        /// U8 - index to access any register within the device tunnel starts at 0.
        /// Range of valid indexes is 0 to EXTENSION_INDEX_OFFSET
        /// </summary>
        INDEX_ACCESS_REGISTER = 0x30,

        /// <summary>
        /// U8 - Factory reserved index access register - allows access to index registers from 0 to INDEX_ACCESS_REGISTER
        /// </summary>
        FACTORY_ACCESS = 0x32,

        /// <summary>
        /// U8 - Factory/Refurb reserved index access register - allows access to index registers from 0xc0 to 0xff
        /// </summary>
        BLOCK_ACCESS = 0x33,

        /// <summary>
        /// U8 - device defined index to access any register in the sensor tunnel
        /// Range of valid indexes is indefinite - defined by IO devices.
        /// </summary>
        SENSOR_ACCESS = 0x34,

        /// <summary>
        /// U8 - device defined index to access any register in the tunnel extension
        /// Range of valid indexs is indefinite - defined by IO devices.
        /// </summary>
        EXTENSION_ACCESS = 0x35,

        /// <summary>
        /// U16 - number of 32 bit records stored in log starting at 0
        /// </summary>
        NUMBER_OF_RECORDS = 0x36,


        /// <summary>
        /// CURRENT_TIME takes 4 bytes, 0x38-0x3B, ending where SENSOR_DATA_0 begins.
        /// </summary>
        CURRENT_TIME = 0x38,

        /// <summary>
        /// Sensor data slots are 4 bytes apart, offset 0x3C + 4*n, so sensor 2 is at 0x44.
        /// </summary>
        SENSOR_DATA_0 = 0x3C,

        SENSOR_DATA_1 = 0x40,

        SENSOR_DATA_2 = 0x44,

        SENSOR_DATA_3 = 0x48,

        /// <summary>
        /// The extract group copies the current-time/sensor-data layout shifted by 0x14: 0x38 +
        /// 0x14 = 0x4C, and EXTRACT_DATA_n = 0x50 + 4*n.
        /// </summary>
        EXTRACT_TIME = 0x4C,

        EXTRACT_DATA_0 = 0x50,

        EXTRACT_DATA_1 = 0x54,

        EXTRACT_DATA_2 = 0x58,

        EXTRACT_DATA_3 = 0x5C,

        /// <summary>
        /// SENSOR_DEFINITIONS shares 0x60 with SENSOR_DEFINITION_0, so ToString or Enum.GetName on
        /// 0x60 may return either name.
        /// </summary>
        SENSOR_DEFINITIONS = 0x60,

        /// <summary>
        /// Definitions are 8 bytes each at 0x60 + 8*n. Definition 3 covers 0x78-0x7F, just below
        /// USER_PARAMETERS.
        /// </summary>
        SENSOR_DEFINITION_0 = 0x60,

        SENSOR_DEFINITION_1 = 0x68,

        SENSOR_DEFINITION_2 = 0x70,

        SENSOR_DEFINITION_3 = 0x78,

        /// <summary>
        /// User parameters span 0x80-0xDF, 96 bytes, up to DEVICE_NAME.
        /// </summary>
        USER_PARAMETERS = 0x80,

        /// <summary>
        /// The device name has 16 bytes, 0xE0-0xEF, before the outputs.
        /// </summary>
        DEVICE_NAME = 0xE0,
        /// <summary>
        /// Outputs are 4 bytes each at 0xF0 + 4*n. OUTPUT_3 at 0xFC ends at 0xFF, the last offset
        /// an 8-bit index can reach.
        /// </summary>
        OUTPUT_0 = 0xF0,
        OUTPUT_1 = 0xF4,
        OUTPUT_2 = 0xF8,
        OUTPUT_3 = 0xFC,

    }
}
