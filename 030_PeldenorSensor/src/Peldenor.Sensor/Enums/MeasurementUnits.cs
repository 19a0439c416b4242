/*
 * Lists measurement units as byte codes, each carrying a display symbol and, for real units, the
 * measurement type it belongs to. Codes sit in blocks of ten per type (temperature 0–9, pressure
 * 10–19, and so on up to pH at 100), which leaves free codes inside each block for more units
 * without renumbering.
 */
namespace Peldenor.Sensor
{
    /// <summary>
    /// Byte backing means every code must fit in 0–255. UNKNOWN already takes 255, the top of that
    /// range.
    /// </summary>
    public enum MeasurementUnits : byte
    {
        // 0-9 temperature
        [UnitDisplay("°C")]
        [MeasureTypeAttr(MeasurementTypes.Temperature)]
        Celsius = 0,
        [UnitDisplay("°F")]
        [MeasureTypeAttr(MeasurementTypes.Temperature)]
        Fahrenheit = 1,
        [UnitDisplay("K")]
        [MeasureTypeAttr(MeasurementTypes.Temperature)]
        Kelvin = 2,
        // 10-19 pressure
        [UnitDisplay("Pa")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        Pa = 10,
        /// <summary>
        /// Code order within a block follows no scale: hPa is 18, after mmHg at 17. A code's
        /// position therefore says nothing about the size of the unit.
        /// </summary>
        [UnitDisplay("kPa")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        kPa = 11,
        [UnitDisplay("Bar")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        bar = 12,
        [UnitDisplay("mbar")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        mbar = 13,
        [UnitDisplay("psi")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        psi = 14,
        [UnitDisplay("torr")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        torr = 15,
        [UnitDisplay("inHg")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        inHg = 16,
        [UnitDisplay("mmHg")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        mmHg = 17,
        [UnitDisplay("hPa")]
        [MeasureTypeAttr(MeasurementTypes.Pressure)]
        hPa = 18,
        // 20-24 humidity
        [UnitDisplay("AH")]
        [MeasureTypeAttr(MeasurementTypes.Humidity)]
        AbsoluteHumidity = 20,
        [UnitDisplay("%RH")]
        [MeasureTypeAttr(MeasurementTypes.Humidity)]
        RelativeHumidity = 21,
        [UnitDisplay("SH")]
        [MeasureTypeAttr(MeasurementTypes.Humidity)]
        SpecificHumidity = 22,
        // 30-34 weight
        [UnitDisplay("lb")]
        [MeasureTypeAttr(MeasurementTypes.Weight)]
        lb = 30,
        [UnitDisplay("kg")]
        [MeasureTypeAttr(MeasurementTypes.Weight)]
        kg = 31,
        [UnitDisplay("oz")]
        [MeasureTypeAttr(MeasurementTypes.Weight)]
        oz = 32,
        [UnitDisplay("Ton")]
        [MeasureTypeAttr(MeasurementTypes.Weight)]
        Ton = 33,
        // 40-49 length/height measurement
        [UnitDisplay("mm")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        mm = 40,
        [UnitDisplay("cm")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        cm = 41,
        [UnitDisplay("m")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        m = 42,
        [UnitDisplay("km")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        km = 43,
        [UnitDisplay("in")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        Inch = 44,
        [UnitDisplay("f")]
        [MeasureTypeAttr(MeasurementTypes.Length)]
        Feet = 45,
        // 50-59 electric current
        [UnitDisplay("A")]
        [MeasureTypeAttr(MeasurementTypes.Current)]
        A = 50,
        [UnitDisplay("mA")]
        [MeasureTypeAttr(MeasurementTypes.Current)]
        mA = 51,
        [UnitDisplay("kA")]
        [MeasureTypeAttr(MeasurementTypes.Current)]
        kA = 52,
        // 60-69 voltage
        [UnitDisplay("V")]
        [MeasureTypeAttr(MeasurementTypes.Voltage)]
        V = 60,
        [UnitDisplay("mV")]
        [MeasureTypeAttr(MeasurementTypes.Voltage)]
        mV = 61,
        [UnitDisplay("kV")]
        [MeasureTypeAttr(MeasurementTypes.Voltage)]
        kV = 62,
        // 70-75 Resistance
        [UnitDisplay("Ω")]
        [MeasureTypeAttr(MeasurementTypes.Resistance)]
        Ohm = 70,
        [UnitDisplay("mΩ")]
        [MeasureTypeAttr(MeasurementTypes.Resistance)]
        Milliohm = 71,
        [UnitDisplay("kΩ")]
        [MeasureTypeAttr(MeasurementTypes.Resistance)]
        Kiloohm = 72,
        // 80-89 Dew Point
        [UnitDisplay("°C")]
        [MeasureTypeAttr(MeasurementTypes.Dewpoint)]
        DewPointC = 80,
        /// <summary>
        /// DewPointC and DewPointF reuse the °C and °F symbols of Celsius and Fahrenheit. Only
        /// MeasureTypeAttr tells them apart, so a lookup by display symbol alone can match two
        /// units.
        /// </summary>
        [UnitDisplay("°F")]
        [MeasureTypeAttr(MeasurementTypes.Dewpoint)]
        DewPointF = 81,
        // 90-99 General number
        [UnitDisplay("CNT")]
        [MeasureTypeAttr(MeasurementTypes.Number)]
        Count = 90,
        // 100-109 pH
        [UnitDisplay("pH")]
        [MeasureTypeAttr(MeasurementTypes.PH)]
        PH = 100,
        /// <summary>
        /// EndOfDef and UNKNOWN show a single space and carry no MeasureTypeAttr, so reading that
        /// attribute gives nothing for them. EndOfDef at 200 lies above every real unit code, the
        /// highest of which is 100.
        /// </summary>
        [UnitDisplay(" ")]
        EndOfDef = 200,
        /// <summary>
        /// 255 is the largest value a byte can hold.
        /// </summary>
        [UnitDisplay(" ")]
        UNKNOWN = 255,
    }
}
