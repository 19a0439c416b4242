/*
 * Enums that name register addresses and the coded values the device stores in them. The function
 * bases give absolute block starts. System register names count up from SYSTEM_BASE 0, with
 * explicit values where the numbering jumps. Current temperatures and zone statuses each have one
 * fixed address per zone for twelve zones. ZoneRegisters numbers start at 0, unlike the absolute
 * addresses elsewhere.
 */
namespace Peldenor.Configuration.CN6xx
{
    public enum CN6xxFunctionRegisters
    {
        SYSTEM_BASE = 0,

        TEMPERATURE_BASE = 256,

        /// <summary>
        /// CN6xxDef.SensorStatusBase takes its value from this address.
        /// </summary>
        SYSTEM_STATUS_BASE = 384,

        CALIBRATION_BASE = 7424,

    }

    /// <summary>
    /// Members without a value count on from the previous one: LAYOUT is 0, TEMPERATURE_SCALE is 6,
    /// SENSOR_TYPE is 7 and HOUR_OF_OPERATION is 13.
    /// </summary>
    public enum CN6xxSystemRegisters
    {
        LAYOUT,
        DEVICE_DESCRIPTION,
        FW_VERISON_HIGH,
        FW_VERSION_LOW,
        HW_VERSION,
        MAX_ZONES,
        /// <summary>
        /// SensingZone reads this register when it formats a ramp value: 0 selects °C and any other
        /// value selects °F.
        /// </summary>
        TEMPERATURE_SCALE,
        SENSOR_TYPE,
        SENSOR_SUBTYPE,
        PASSWORD,
        MODBUS_ADDRESS,
        SCAN_TIME,
        /// <summary>
        /// Register 12 holds one bit per zone. SensingZone.IsEnabled sets or clears the bit for its
        /// ID and then writes the whole mask back.
        /// </summary>
        ACTIVE_ZONES,
        HOUR_OF_OPERATION,

        /// <summary>
        /// The explicit value restarts the count, so FACTORY_DEFAULT becomes 19; addresses 14 to 17
        /// and 20 have no name here.
        /// </summary>
        CONTROL = 18,
        FACTORY_DEFAULT,

        SYSTEM_STATE = 21,
        STARTUP_STATE,


        /// <summary>
        /// The following members continue the count: SYSTEM_ALARM_LATCH is 25, PASSWORD_ENABLED is
        /// 26 and DECIMAL_POINT is 27.
        /// </summary>
        SYSTEM_ALARM_TYPE = 24,
        SYSTEM_ALARM_LATCH,
        PASSWORD_ENABLED,
        DECIMAL_POINT,

        /// <summary>
        /// This is 12 registers past SYSTEM_STATUS_BASE (384 + 12); ALARM_STATUS follows at 397.
        /// </summary>
        SENSOR_BITMAP = 396,
        ALARM_STATUS,


    }

    public enum CN6xxSystemStates
    {
        PROGRAM_MODE = 0,
        RUN_MODE = 1,
    }

    public enum CalRegisters
    {
        Factory_Model = 7598,
    }

    public enum CN6xxCurrTempRegisters
    {
        /// <summary>
        /// ZONE1 reuses TEMPERATURE_BASE (256), and each later zone is two addresses higher, so
        /// zone n sits at 256 + 2(n − 1); for example, ZONE12 is 278.
        /// </summary>
        ZONE1 = CN6xxFunctionRegisters.TEMPERATURE_BASE,
        ZONE2 = 258,
        ZONE3 = 260,
        ZONE4 = 262,
        ZONE5 = 264,
        ZONE6 = 266,
        ZONE7 = 268,
        ZONE8 = 270,
        ZONE9 = 272,
        ZONE10 = 274,
        ZONE11 = 276,
        ZONE12 = 278

    }


    /// <summary>
    /// Zone status addresses are consecutive, one per zone, from 64 for ZONE1 to 75 for ZONE12.
    /// </summary>
    public enum CN6xxZoneStatusRegisters
    {
        ZONE1 = 64,
        ZONE2 = 65,
        ZONE3 = 66,
        ZONE4 = 67,
        ZONE5 = 68,
        ZONE6 = 69,
        ZONE7 = 70,
        ZONE8 = 71,
        ZONE9 = 72,
        ZONE10 = 73,
        ZONE11 = 74,
        ZONE12 = 75

    }

    public enum CN6xxAlarmStatus
    {
        ALARM_NONE,
        ALARM_HIGH,
        ALARM_LOW,
        ALARM_HI_LO
    }

    public enum CN6xxAlarmType
    {
        ALARM_HIGH,
        ALARM_LOW,
        ALARM_HIGH_LOW,
        ALARM_OFF,

        /// <summary>
        /// BrowsableAttribute(false) hides this member from designers and property grids that honor
        /// the attribute; the value itself is still valid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        ALARM_SPLIT_A_B,
    }

    public enum CN6xxRelayUnit
    {
        LATCHING_RELAY_C,
        LATCHING_RELAY_F,
        NON_LATCHING_RELAY_C,
        NON_LATCHING_RELAY_F
    }

    public enum CN6xxProcessUnit
    {
        DEGREE_C,
        DEGREE_F
    }

    public enum CN6xxControlMode
    {
        STANDARD,
        RAMP_SOAK_1,
        RAMP_SOAK_2,
    }


    /// <summary>
    /// The numbers match what SensingZone casts from the PID block's CONTROL_MODE register.
    /// </summary>
    public enum ControlModes
    {
        Standard = 0,
        RampSoak_Idle = 1,
        RampSoak_Hold = 2,
    }

    public enum ControlActions
    {
        Reverse = 0,
        Direct = 1
    }

    public enum ControlMethods
    {
        ON_OFF = 0,
        PID
    }


    /// <summary>
    /// The setpoint and scale entries are two addresses apart, while the alarm entries are one
    /// apart.
    /// </summary>
    public enum ZoneRegisters
    {
        // Setpoint of Temperature
        SETPPOINT_HIGH = 0,
        SETPOINT_LOW = 2,

        // Alarm
        ALARM_1_MODE = 4,
        ALARM_1_LATCH = 5,
        ALARM_1_STATUS = 6,
        ALARM_2_MODE = 7,
        ALARM_2_LATCH = 8,
        ALARM_2_STATUS = 9,



        // WorkLoad
        CURRENT_SCALE_HIGH = 10,
        CURRENT_SCALE_LOW = 12,
        VOLTAGE_SCALE_HIGH = 14,
        VOLTAGE_SCALE_LOW = 16,


    }


    public enum CN6xxOutputAction
    {
        REVERSE,//rEv indicates the control output Value will increase as the Heater/Digital Out relay is de-energized.
        DIRECT//drt indicates the control output Value will increase as the Heater/Digital Out relay is energized.
    }



    public enum PIDSystemState
    {
        Idle = 0,
        Autotune = 1,
        Autotune_done = 2,
        Control = 3,
        
    }

    public enum LoopStates
    {
        Stopped = 0,
        Control_Idle = 1,
        Standard_Running = 2,
        Ramp_Soak_Running = 3,
        Autotune_Stage1 = 4,
        Autotune_Stage2 = 5,
        Autotune_Stage3 = 6,
    }




}
