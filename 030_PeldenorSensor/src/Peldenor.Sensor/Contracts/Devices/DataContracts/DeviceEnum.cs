/*
 * Defines the enumerations shared by device code: measurement kinds, alarm category and type, and
 * identifiers for common device registers. MeasurementTypes is byte-backed and each member carries
 * EnumMember text. MeasurementUtil.GetStandardMeasurementType builds its strings from member names
 * through ToString, not from that text.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;

namespace Peldenor.Sensor
{
    /// <summary>
    /// Members are numbered in order from 0 (Temperature) to 35 (Rotation). Inserting a member in
    /// the middle renumbers every later one, while Unknown stays fixed at 255, the top of the byte
    /// range.
    /// </summary>
    public enum MeasurementTypes : byte
    {
        [EnumMember(Value = "Temperature")]
        Temperature,
        [EnumMember(Value = "Pressure")]
        Pressure,
        [EnumMember(Value = "Humidity")]
        Humidity,
        [EnumMember(Value = "Weight")]
        Weight,
        [EnumMember(Value = "Length")]
        Length,
        [EnumMember(Value = "Current")]
        Current,
        [EnumMember(Value = "Voltage")]
        Voltage,
        [EnumMember(Value = "Dewpoint")]
        Dewpoint,
        [EnumMember(Value = "Resistance")]
        Resistance,
        /// <summary>
        /// Here and for several other members the EnumMember text differs from the member name,
        /// e.g. 'NUMBER', 'Digital_Input' and 'HEATFLUX'.
        /// </summary>
        [EnumMember(Value = "NUMBER")]
        Number,
        [EnumMember(Value = "PH")]
        PH,
        [EnumMember(Value = "Light")]
        Light,
        [EnumMember(Value = "Digital_Input")]
        DigitalInput,
        [EnumMember(Value = "Output")]
        Output,
        [EnumMember(Value = "Counter")]
        Counter,
        [EnumMember(Value = "Up_Down_Counter")]
        UpDownCounter,
        [EnumMember(Value = "Pulse_Delay")]
        PulseDelay,
        [EnumMember(Value = "Pulse_Width")]
        PulseWidth,
        [EnumMember(Value = "Pulse_Rate")]
        PulseRate,
        [EnumMember(Value = "Duty_Cycle")]
        DutyCycle,
        [EnumMember(Value = "Concentration")]
        Concentration,
        [EnumMember(Value = "Density")]
        Density,
        [EnumMember(Value = "AverageSize")]
        AverageSize,
        [EnumMember(Value = "HEATFLUX")]
        HeatFlux,
        [EnumMember(Value = "INCLINATION")]
        Inclination,
        [EnumMember(Value = "MAGNETOMETER")]
        Magnetometer,
        [EnumMember(Value = "Time")]
        Time,
        [EnumMember(Value = "Frequency")]
        Frequency,
        [EnumMember(Value = "Volume")]
        Volume,
        [EnumMember(Value = "Flow")]
        Flow,
        [EnumMember(Value = "HeatIndex")]
        HeatIndex,
        [EnumMember(Value = "Humidex")]
        Humidex,
        [EnumMember(Value = "Gas")]
        Gas,
        [EnumMember(Value = "Velocity")]
        Velocity,
        [EnumMember(Value = "Accelerometers")]
        Accelerometers,
        [EnumMember(Value = "Rotation")]
        Rotation,
        [EnumMember(Value = "Unknown")]
        Unknown = 0xFF
    };

    public enum AlarmCategory
    {
        Alarm,
        Disalarm
    };
    /// <summary>
    /// Values run from 0 to 3, with Diabled as 0.
    /// </summary>
    public enum AlarmType
    {
        Diabled,
        Above,
        Below,
        OutofRange
    };
    /// <summary>
    /// Each ALL_ member sits exactly 11 after its single counterpart, e.g. READINGS 0 and
    /// ALL_READINGS 11, STAY_ON 10 and ALL_STAY_ON 21; adding an entry to only one half breaks that
    /// spacing.
    /// </summary>
    public enum CommonRegisters
    {
        READINGS,
        FW_VERSION,
        STATUS,
        UPDATE_INTERVAL,
        BATTERY_VOLTAGE,
        SIGNAL_STRENGTH,
        SIGNAL_QUALITY,
        NETWORK_ADDRESS,
        PARENT_ADDRESS,
        RESET,
        STAY_ON,
        ALL_READINGS,
        ALL_FW_VERSION,
        ALL_STATUS,
        ALL_UPDATE_INTERVAL,
        ALL_BATTERY_VOLTAGE,
        ALL_SIGNAL_STRENGTH,
        ALL_SIGNAL_QUALITY,
        ALL_NETWORK_ADDRESS,
        ALL_PARENT_ADDRESS,
        ALL_RESET,
        ALL_STAY_ON
    };
}
