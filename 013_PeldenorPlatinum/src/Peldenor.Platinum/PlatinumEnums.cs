/*
 * Declares the fixed integer codes for a Platinum unit: two register-address maps that are nearly
 * identical, plus small enums for run states, sensor types, serial and protocol settings,
 * ramp/soak status and setpoint modes. Each name maps to a fixed number that other code can cast
 * to and from int. Most small enums number their members implicitly from zero in declaration
 * order, so member order is part of their numeric meaning. Several register names share a value
 * where a base name and the first block of its region point at the same address.
 */
using System;

namespace Peldenor.Platinum
{
    /// <summary>
    /// Addresses fall into system, read, write and program/configuration ranges. Every value is
    /// explicit, so reordering members changes nothing. Some pairs share a value: OUTPUT_BASE and
    /// OUTPUT_1, ALARM_BASE and ALARM_1_BASE, ANNUNCIATOR_BASE and ANNUNCIATOR_1, COMM_BASE and
    /// USB_BASE, SIM_BASE and INPUT_SIM_BASE. For any of those values, ToString or Enum.GetName may
    /// return either name.
    /// </summary>
    public enum PlatinumRegisters : int
    {
        //************************* System Registers ********************
        DEVICE_ID = 0x200,
        VERSION = 0x202,
        SYSTEM_STATUS = 0x204,
        BOOTLOADER_VERSION = 0x206,
        //************************* Read Registers *********************
        CURRENT_INPUT_VALUE = 0x210,
        REMOTE_SENSOR_VALUE = 0x212,
        AUXILIARY_INPUT_VALUE = 0x214,
        SMARTSENSOR_VALUE = 0x216,
        DIGITAL_INPUT = 0x21E,
        CURRENT_SETPOINT_1 = 0x220,
        CURRENT_SETPOINT_2 = 0x222,
        CONTROL_SETPOINT = 0x224,
        PEAK_VALUE = 0x226,
        VALLEY_VALUE = 0x228,
        PID_OUTPUT = 0x22A,
        /// <summary>
        /// Most read registers here step by 2, but CURRENT_INPUT_VALID, ALARM_STATE and
        /// RAMP_SOAK_STATE sit at single-step addresses 0x22C, 0x22D and 0x22E.
        /// </summary>
        CURRENT_INPUT_VALID = 0x22C,
        ALARM_STATE = 0x22D,
        RAMP_SOAK_STATE = 0x22E,
        /// <summary>
        /// Each output state has its own address, Output_N_State = 0x230 + (N - 1), so
        /// Output_5_State = 0x230 + 4 = 0x234.
        /// </summary>
        Output_1_State = 0x230,
        Output_2_State = 0x231,
        Output_3_State = 0x232,
        Output_4_State = 0x233,
        Output_5_State = 0x234,
        Output_6_State = 0x235,
        Output_7_State = 0x236,
        Output_8_State = 0x237,
        //********************** Write Registers *******************
        RUN_MODE = 0x240,
        FACTORY_RESET = 0x241,
        LATCH_RESET = 0x242,
        PID_AUTOTUNE_START = 0x243,
        PID_AUTOTUNE_STOP = 0x244,
        PROCESS_SCALE_ENABLE = 0x245,
        TARE_RESET = 0x246,
        AUTOTUNE_SELECT = 0x247,
        DISPLAY_BASE = 0x248,
        USER_CAL_BASE = 0x250,
        RAMP_SOAK_BASE = 0x260,
        PID_2_OUTPUT = 0x277,
        INPUT_BASE = 0x280,
        SMARTSENSOR_BASE = 0x290,
        PID_BASE_1 = 0x2A0,
        SAFETY_BASE = 0x2C0,
        SETPOINT_BASE = 0x2E0,
        /// <summary>
        /// The process blocks are 0x20 apart, running from 0x300 to 0x3A0.
        /// </summary>
        Process_4_20 = 0x300,
        Process_0_24 = 0x320,
        Process_10 = 0x340,
        Process_1 = 0x360,
        Process_P1 = 0x380,
        Process_P05 = 0x3A0,
        AUXILIARY_TYPE = 0x3D0,
        AUXILIARY_ENABLE = 0x3D2,
        /// <summary>
        /// The auxiliary range blocks are 8 apart: 0x3D8, 0x3E0, 0x3E8 and 0x3F0.
        /// </summary>
        AUXILIARY_4_20 = 0x3D8,
        AUXILIARY_0_24 = 0x3E0,
        AUXILIARY_0_10 = 0x3E8,
        AUXILIARY_0_1 = 0x3F0,
        OUTPUT_BASE = 0x400,
        /// <summary>
        /// The output blocks follow OUTPUT_n = OUTPUT_BASE + (n - 1) * 0x20. For example, OUTPUT_4
        /// = 0x400 + 3 * 0x20 = 0x460.
        /// </summary>
        OUTPUT_1 = 0x400,
        OUTPUT_2 = 0x420,
        OUTPUT_3 = 0x440,
        OUTPUT_4 = 0x460,
        OUTPUT_5 = 0x480,
        OUTPUT_6 = 0x4A0,
        ALARM_BASE = 0x500,
        ALARM_1_BASE = 0x500,
        /// <summary>
        /// ALARM_2_BASE is one 0x20 block past ALARM_1_BASE, the same spacing as the output blocks.
        /// </summary>
        ALARM_2_BASE = 0x520,
        EXCITATION_VOLTAGE = 0x5C0,
        ANNUNCIATOR_BASE = 0x5E0,
        ANNUNCIATOR_1 = 0x5E0,
        /// <summary>
        /// The annunciator entries are only 4 apart, unlike the 0x20 spacing of the output and
        /// alarm blocks.
        /// </summary>
        ANNUNCIATOR_2 = 0x5E4,
        COMM_BASE = 0x600,
        USB_BASE = 0x600,
        ETHERNET_BASE = 0x620,
        SERIAL_BASE = 0x640,
        SERIAL_COMM = 0x650,
        SIM_BASE = 0x6C0,
        INPUT_SIM_BASE = 0x6C0,
        AUX_INPUT_SIM_BASE = 0x6E0,
        LINEARIZATION_MANUAL_LIVE = 0x700,
        /// <summary>
        /// The linearization registers are consecutive, and the point table begins at 0x702, right
        /// after the count at 0x701.
        /// </summary>
        LINEARIZATION_POINTS = 0x701,
        LINEARIZATION_POINT_BASE = 0x702,
        PID_BASE_2 = 0x800,
        //********************** Program/configuration registers *******
        HARDWARE_VERSION = 0x100C,
        FACTORY_DEVICE_ID = 0x1006,
        I2C_INTERFACE = 0x1010,
        I2C_DATA = 0x1012,
        PROGRAM_OUTPUT_TYPE = 0x1020,
        PROGRAM_OUTPUT_DEVICE_ID = 0x1022,
        PROGRAM_OUTPUT_VENDOR_ID = 0x1024,
        PROGRAM_AUTO_TEST = 0x1026,
    }

    /// <summary>
    /// This enum has the same names and values as PlatinumRegisters, minus HARDWARE_VERSION and
    /// FACTORY_DEVICE_ID. The two types are distinct, so converting between them needs a cast
    /// through int. Because the values match, that cast keeps the name: RUN_MODE stays RUN_MODE at
    /// 0x240.
    /// </summary>
    public enum PlatinumControllerRegisters : int
    {
        //************************* System Registers ********************
        DEVICE_ID = 0x200,
        VERSION = 0x202,
        SYSTEM_STATUS = 0x204,
        BOOTLOADER_VERSION = 0x206,
        //************************* Read Registers *********************
        CURRENT_INPUT_VALUE = 0x210,
        REMOTE_SENSOR_VALUE = 0x212,
        AUXILIARY_INPUT_VALUE = 0x214,
        SMARTSENSOR_VALUE = 0x216,
        DIGITAL_INPUT = 0x21E,
        CURRENT_SETPOINT_1 = 0x220,
        CURRENT_SETPOINT_2 = 0x222,
        CONTROL_SETPOINT = 0x224,
        PEAK_VALUE = 0x226,
        VALLEY_VALUE = 0x228,
        PID_OUTPUT = 0x22A,
        CURRENT_INPUT_VALID = 0x22C,
        ALARM_STATE = 0x22D,
        RAMP_SOAK_STATE = 0x22E,
        Output_1_State = 0x230,
        Output_2_State = 0x231,
        Output_3_State = 0x232,
        Output_4_State = 0x233,
        Output_5_State = 0x234,
        Output_6_State = 0x235,
        Output_7_State = 0x236,
        Output_8_State = 0x237,
        //********************** Write Registers *******************
        RUN_MODE = 0x240,
        FACTORY_RESET = 0x241,
        LATCH_RESET = 0x242,
        PID_AUTOTUNE_START = 0x243,
        PID_AUTOTUNE_STOP = 0x244,
        PROCESS_SCALE_ENABLE = 0x245,
        TARE_RESET = 0x246,
        AUTOTUNE_SELECT = 0x247,
        DISPLAY_BASE = 0x248,
        USER_CAL_BASE = 0x250,
        RAMP_SOAK_BASE = 0x260,
        PID_2_OUTPUT = 0x277,
        INPUT_BASE = 0x280,
        SMARTSENSOR_BASE = 0x290,
        PID_BASE_1 = 0x2A0,
        SAFETY_BASE = 0x2C0,
        SETPOINT_BASE = 0x2E0,
        Process_4_20 = 0x300,
        Process_0_24 = 0x320,
        Process_10 = 0x340,
        Process_1 = 0x360,
        Process_P1 = 0x380,
        Process_P05 = 0x3A0,
        AUXILIARY_TYPE = 0x3D0,
        AUXILIARY_ENABLE = 0x3D2,
        AUXILIARY_4_20 = 0x3D8,
        AUXILIARY_0_24 = 0x3E0,
        AUXILIARY_0_10 = 0x3E8,
        AUXILIARY_0_1 = 0x3F0,
        OUTPUT_BASE = 0x400,
        OUTPUT_1 = 0x400,
        OUTPUT_2 = 0x420,
        OUTPUT_3 = 0x440,
        OUTPUT_4 = 0x460,
        OUTPUT_5 = 0x480,
        OUTPUT_6 = 0x4A0,
        ALARM_BASE = 0x500,
        ALARM_1_BASE = 0x500,
        ALARM_2_BASE = 0x520,
        EXCITATION_VOLTAGE = 0x5C0,
        ANNUNCIATOR_BASE = 0x5E0,
        ANNUNCIATOR_1 = 0x5E0,
        ANNUNCIATOR_2 = 0x5E4,
        COMM_BASE = 0x600,
        USB_BASE = 0x600,
        ETHERNET_BASE = 0x620,
        SERIAL_BASE = 0x640,
        SERIAL_COMM = 0x650,
        SIM_BASE = 0x6C0,
        INPUT_SIM_BASE = 0x6C0,
        AUX_INPUT_SIM_BASE = 0x6E0,
        LINEARIZATION_MANUAL_LIVE = 0x700,
        LINEARIZATION_POINTS = 0x701,
        LINEARIZATION_POINT_BASE = 0x702,
        PID_BASE_2 = 0x800,
        //********************** Program/configuration registers *******
        I2C_INTERFACE = 0x1010,
        I2C_DATA = 0x1012,
        PROGRAM_OUTPUT_TYPE = 0x1020,
        PROGRAM_OUTPUT_DEVICE_ID = 0x1022,
        PROGRAM_OUTPUT_VENDOR_ID = 0x1024,
        PROGRAM_AUTO_TEST = 0x1026,
    }

    /// <summary>
    /// Disabled is 0, so default(TAREOption) and any unset field read as Disabled.
    /// </summary>
    public enum TAREOption
    {
        Disabled,
        Enabled,
        Remote,
    }

    /// <summary>
    /// State and Run_Modes list the same names with the same implicit values, 0 to 12. A cast
    /// between them therefore keeps the name, for example SYSTEM_RUN is 6 in both.
    /// </summary>
    public enum State
    {
        SYSTEM_LOAD = 0,
        SYSTEM_IDLE,
        SYSTEM_INPUT_ADJUST,
        SYSTEM_CONTROL_ADJUST,
        SYSTEM_MODIFY,
        SYSTEM_WAIT,
        SYSTEM_RUN,
        SYSTEM_STANDBY,
        SYSTEM_STOP,
        SYSTEM_PAUSE,
        SYSTEM_FAULT,
        SYSTEM_SHUTDOWN,
        SYSTEM_AUTOTUNE,
    }

    public enum UnitType
    {
        /// <summary>
        /// NONE is 0, so an unset UnitType reads as NONE.
        /// </summary>
        NONE,
        CELCIUS,
        FARENHEIT,
    }

    public enum Record_Terminators : int
    {
        /// <summary>
        /// CR is 0 and CR_LF is 1, taken from declaration order.
        /// </summary>
        CR, 	/* Carriage Return			*/
        CR_LF,	/* Carriage Return, Line Feed	*/
    }

    public enum RTD_Type : int
    {
        /// <summary>
        /// The codes follow declaration order, 0 to 4, so RTD_3916_100_TYPE is 4.
        /// </summary>
        RTD_385_100_TYPE,		/* 100 Ohm, 385 RTD	*/
        RTD_385_500_TYPE,		/* 500 Ohm, 385 RTD	*/
        RTD_385_1000_TYPE,		/* 1000 Ohm, 385 RTD	*/
        RTD_392_100_TYPE,		/* 100 Ohm, 392 RTD	*/
        RTD_3916_100_TYPE,		/* 100 Ohm, 3916 RTD	*/
    }
    
    public enum RTD_Wires : int
    {
        /// <summary>
        /// The code is two less than the wire count: RTD_2_WIRE is 0 and RTD_4_WIRE is 2.
        /// </summary>
        RTD_2_WIRE,		/* 2 Wire RTD		*/
        RTD_3_WIRE,		/* 3 Wire RTD		*/
        RTD_4_WIRE,		/* 4 Wire RTD		*/
    }

    /// <summary>
    /// Values are implicit, so inserting a member shifts every later code and breaks its match with
    /// State.
    /// </summary>
    public enum Run_Modes : int
    {   			/* Run States		*/
        SYSTEM_LOAD,		/* Loading parameters	*/
        SYSTEM_IDLE,		/* Power up, waiting to start */
        SYSTEM_INPUT_ADJUST,	/* Adjusting Input Offset */
        SYSTEM_CONTROL_ADJUST,	/* Adjusting output gain	*/
        SYSTEM_MODIFY,		/* Saving changes	*/
        SYSTEM_WAIT,		/* Wait for Ramp	*/
        SYSTEM_RUN,		/* Normal operation	*/
        SYSTEM_STANDBY,		/* Absolute standby	*/
        SYSTEM_STOP,		/* Stop state		*/
        SYSTEM_PAUSE,		/* All control off	*/
        SYSTEM_FAULT,		/* Fault state		*/
        SYSTEM_SHUTDOWN,	/* Power down fault	*/
        SYSTEM_AUTOTUNE,	/* PID Auto tune	*/
    }

    public enum SMART_OUTPUT_ADDRESS : int
    {
        CS0_ADDRESS = 0x60,
        CS1_ADDRESS = 0x62
    }

    public enum SMART_OUTPUT_REGISTERS : int
    {
        DEVICEID = 0,  //Read Only	
        VERSION = 4, // Read Only	

        CAPABILITY = 8,
        /// <summary>
        /// SYSTEM_CONTROL and FAULT_PROCESS share offset 10, set apart only by the read and write
        /// notes. ToString on 10 may return either name.
        /// </summary>
        SYSTEM_CONTROL = 10, //Can only read
        FAULT_PROCESS = 10, //Write Only  Fault Processing
        FAULT_CODE = 13, // Read Only  Fault Register  

        INTERRUPT_CONTROL = 14,
        TEMPERATURE = 16, // Read Only	
        VOLTAGE = 17, // Read Only		
        SYSTEM_STATUS = 18, // Read Only	
        RUN_TIME = 20, //Read Only
    }

    public enum SupportedSubFunctions
    {
        /// <summary>
        /// The values follow the sub-function numbering of the Modbus diagnostics function. 0x01
        /// and 0x13 have no member, so casting those numbers gives an unnamed value.
        /// </summary>
        QUEURY_DATA = 0x00,
        DIAGNOSTIC_REGISTER = 0x02,
        INPUT_DELIMITER = 0x03,
        LISTEN_ONLY = 0x04,
        CLEAR_MSG_COUNT = 0x0A,
        BUS_MSG_COUNT = 0x0B,
        BUS_COMM_COUNT = 0x0C,
        BUS_EXCEPT_COUNT = 0x0D,
        SERVER_MSG_COUNT = 0x0E,
        SERVER_NO_RESP_COUNT = 0x0F,
        SERVER_NAK_COUNT = 0x10,
        SERVER_BUSY_COUNT = 0x11,
        BUS_CHAR_OVERRUN_COUNT = 0x12,
        CLEAR_OVERRUN_COUNTS = 0x14,
    }

    public enum Stop_Bit_Types : int			/* One or Two stop bits	*/
    {
        /// <summary>
        /// The code is one less than the number of stop bits: STOP_BITS_1 is 0 and STOP_BITS_2 is
        /// 1.
        /// </summary>
        STOP_BITS_1,		/* One stop bit		*/
        STOP_BITS_2,	/* Two stop bits	*/
    }

    public enum TC_Types : int
    {
        /// <summary>
        /// Thermocouple codes run from J = 0 to C = 9 in declaration order.
        /// </summary>
        J,		/* J Type Thermocouple	*/
        K,		/* K Type Thermocouple	*/
        T,		/* T Type Thermocouple	*/
        E,		/* E Type Thermocouple	*/
        N,		/* N Type Thermocouple	*/
        L,		/* L Type Thermocouple	*/
        R,		/* R Type Thermocouple	*/
        S,		/* S Type Thermocouple	*/
        B,		/* B Type Thermocouple	*/
        C,		/* C Type Thermocouple	*/
    }
    
    public enum Thermistor_Type : int
    {
        /// <summary>
        /// The codes run 0 to 2, so THERMISTOR_10_K is 2.
        /// </summary>
        THERMISTOR_2_25_K,	/* 2.25 K Thermistor	*/
        THERMISTOR_5_K,		/* 5 K Thermistor	*/
        THERMISTOR_10_K,	/* 10 K Thermistor	*/
    }

    public enum Serial_Modes
    {
        SERIAL_RS232,
        SERIAL_RS485
    }

    public enum Ramp_Soak_Modes
    {
        /// <summary>
        /// OFF is 0, so an unset Ramp_Soak_Modes reads as OFF.
        /// </summary>
        OFF,
        ACTIVE,
        ACTIVE_REMOTE                       
    }

    public enum Ramp_Soak_States
    {
        /// <summary>
        /// RAMP_SOAK_BOTH (3) equals RAMPING | SOAKING, and the later members are single bits. The
        /// enum has no Flags attribute, so an ORed value that matches no member, such as 4 | 16 =
        /// 20, prints as the number 20.
        /// </summary>
        RAMP_SOAK_NONE = 0,
        RAMP_SOAK_RAMPING = 1,
        RAMP_SOAK_SOAKING = 2,
        RAMP_SOAK_BOTH =  3,
        RAMP_SOAK_RAMP_ACTIVE = 4,
        RAMP_SOAK_SOAK_ACTIVE = 8,
        RAMP_SOAK_PAUSED = 16,
        RAMP_SOAK_ERROR = 128,
    }

    public enum Protocol_Modes
    {
        /// <summary>
        /// PELDENOR is 0 and therefore the default.
        /// </summary>
        PELDENOR,
        MODBUS
    }

    public enum Process_Mode : int
    {
        /// <summary>
        /// Both values are explicit, so reordering these members keeps their codes.
        /// </summary>
        MANUAL = 0,	/* Process Output Parameter Entry         */
        LIVE = 1,	/* Updatable Process Output Parameter Entry         */
    }

    public enum Process_Range : int
    {				/* Process Output Ranges		    */
        /// <summary>
        /// Codes run 0 to 8 in declaration order, so PROCESS_P_M_P05_V is 8.
        /// </summary>
        PROCESS_4_20_MA,	/* Process Output 4-20 mA */
        PROCESS_0_24_MA,	/* Process Output 0-24 mA */
        PROCESS_0_10_V,	    /* Process Output 0-10 VDC   */
        PROCESS_0_1_V, 	    /* Process Output 0-1 VDC    */
        PROCESS_0_P1_V,	    /* Process Output 0-.1 VDC   */
        PROCESS_P_M_10_V,	/* Process Output -10-10 VDC */
        PROCESS_P_M_1_V,	/* Process Output -1-1.0 VDC */
        PROCESS_P_M_P1_V,	/* Process Output -.1-.1 VDC */
        PROCESS_P_M_P05_V,/* Process Output -.05-.05 VDC */
    }
    
    public enum Setpoint_Modes
    {
        /// <summary>
        /// ABSOLUTE is 0 and the default; RAMP_SOAK is 4.
        /// </summary>
        ABSOLUTE,
        DEVIATION,
        REMOTE,
        EXTERNAL,
        RAMP_SOAK
    }
    
}
