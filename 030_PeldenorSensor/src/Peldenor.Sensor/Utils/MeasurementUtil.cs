/*
 * Loads unit conversion tables from units.json beside the executable and uses them to convert
 * sensor values between an original unit and the standard unit of a measurement type. It also maps
 * between unit strings, display forms and measurement types. A single lazily created instance runs
 * Init on construction, which fills a static dictionary keyed by measurement type and derives one
 * UnitOption per type for listing unit choices. Converting to standard computes value × gain +
 * offset from the source unit's Conversion, and converting to a specified unit inverts that with
 * (value − offset) ÷ gain, so each unit's Conversion is relative to its type's standard. When the
 * measurement type is empty or absent from the table, the conversion methods and GetUnitConversion
 * fall back to the first type whose conversions list the unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldenor.Sensor.Utils
{
    public class MeasurementUtil
    {
        #region Properties        
        /// <summary>
        /// Null until Init finds units.json; afterwards it holds one entry per measurement type, in
        /// the order the loaded dictionary enumerates its keys.
        /// </summary>
        public List<UnitOption> TypeUnitOptions => _typeUnitOptions;
        /// <summary>
        /// Creates the single instance on first access; the private constructor runs Init, so that
        /// first access also reads units.json.
        /// </summary>
        public static MeasurementUtil Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MeasurementUtil();
                }
                return _instance;
            }
        }
        #endregion Properties
        /// <summary>
        /// Maps measurement type to its UnitType, which holds a Standard unit name and Conversions
        /// keyed by unit. It stays null if units.json was never found, and the lookup methods below
        /// read it directly, so they need it loaded.
        /// </summary>
        private static Dictionary<string, UnitType> _unitConversionTypes;
        private List<UnitOption> _typeUnitOptions;
        private static MeasurementUtil _instance;

        #region Methods
        private MeasurementUtil()
        {
            Init();
        }
        /// <summary>
        /// Init can be called again to reload, and it then replaces both the table and the option
        /// list. If the file is absent nothing changes, so a first run without units.json leaves
        /// both fields null.
        /// </summary>
        public void Init()
        {
            string fileName = Path.Combine(EnvUtil.GetCurrentExePath(), "units.json");
            if (File.Exists(fileName))
            {
                _unitConversionTypes = JsonUtil.LoadFromJsonFile<Dictionary<string, UnitType>>(fileName);
                _typeUnitOptions = new List<UnitOption>();
                var types = _unitConversionTypes.Keys;
                // For each type, UnitOptions copies the unit keys of its conversions and
                // SelectedUnit starts at the type's standard unit; e.g. a type with Standard 'X'
                // and conversions for 'X' and 'Y' gives options [X, Y] with X selected.
                foreach (var type in types)
                {
                    List<string> unitOptions = new List<string>();
                    var units = _unitConversionTypes[type].Conversions.Keys;
                    foreach (var unit in units)
                    {
                        unitOptions.Add(unit);
                    }
                    _typeUnitOptions.Add(new UnitOption()
                    {
                        MeasurementType = type,
                        UnitOptions = unitOptions,
                        SelectedUnit = _unitConversionTypes[type].Standard
                    });
                }
            }
        }
        /// <summary>
        /// Convert origin unit to standard unit and hence the value, such as C to F
        /// </summary>
        /// <param name="mv">the measured value</param>
        public void ConvertToStandard(ref MeasuredValue mv)
        {
            // For a known type, the value is converted only if the unit is in that type's table;
            // otherwise value and units stay as they were, with no search of other types.
            if (!String.IsNullOrEmpty(mv.Meta.Type) && _unitConversionTypes.ContainsKey(mv.Meta.Type))
            {
                UnitType type = _unitConversionTypes[mv.Meta.Type];
                if (type.Conversions.ContainsKey(mv.Meta.Units))
                {
                    Conversion reverter = type.Conversions[mv.Meta.Units];
                    // Worked example: with gain 2 and offset 10, a reading of 5 becomes 5 × 2 + 10
                    // = 20 in the standard unit; only Units changes because Type is already right.
                    mv.Value = mv.Value * reverter.gain + reverter.offset;
                    mv.Meta.Units = type.Standard;//only change unit as we haven't changed type
                }
            }
            else//units.json type data missing 
            {
                // When the type is empty or not in the table, the first type whose conversions
                // list the unit is used, and Type is set to that key, so later calls take the
                // direct branch. A unit found in no table leaves mv untouched.
                var unit = mv.Meta.Units;
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(unit));
                // FirstOrDefault on a dictionary yields a default pair with a null Key when
                // nothing matches, which this test catches.
                if (t.Key != null)
                {
                    Conversion reverter = t.Value.Conversions[mv.Meta.Units];
                    mv.Value = mv.Value * reverter.gain + reverter.offset;
                    mv.Meta.Units = t.Value.Standard;
                    mv.Meta.Type = t.Key;
                }
            }
        }
        /// <summary>
        /// sensor data conversion
        /// </summary>
        /// <param name="val"></param>
        /// <param name="type"></param>
        /// <param name="origUnit"></param>
        /// <param name="isAbsolute"></param>
        /// <returns></returns>
        public float ConvertToStandard(float val, string type, string origUnit, bool isAbsolute = true)
        {
            // Unlike the ref overload, a known type whose table lacks origUnit still falls back to
            // searching every type for the unit. Returns val unchanged when no table lists
            // origUnit.
            if (!String.IsNullOrEmpty(type) && _unitConversionTypes.ContainsKey(type))
            {
                UnitType utype = _unitConversionTypes[type];
                if (utype.Conversions.ContainsKey(origUnit))
                {
                    Conversion reverter = utype.Conversions[origUnit];
                    // With isAbsolute false only the gain is applied: with gain 2 and offset 10, 5
                    // becomes 10 instead of 20.
                    val = isAbsolute ? val * reverter.gain + reverter.offset : val * reverter.gain;
                }
                else //sometimes the type is not what we expect in units.json
                {
                    var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(origUnit));
                    if (t.Key != null)
                    {
                        Conversion reverter = t.Value.Conversions[origUnit];
                        val = isAbsolute ? val * reverter.gain + reverter.offset : val * reverter.gain;

                    }
                }
            }
            else
            {
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(origUnit));
                if (t.Key != null)
                {
                    Conversion reverter = t.Value.Conversions[origUnit];
                    val = isAbsolute ? val * reverter.gain + reverter.offset : val * reverter.gain;
                }
            }
            return val;
        }
        /// <summary>
        /// measured value conversion
        /// </summary>
        /// <param name="mv"></param>
        /// <param name="targetUnit"></param>
        public void ConvertToSpecified(ref MeasuredValue mv, string targetUnit)
        {
            // Values typed 'Unknown' are returned unchanged, which also keeps the fallback search
            // below from assigning them a type.
            if (mv.Meta.Type == "Unknown")
            {
                return;
            }
            if (!String.IsNullOrEmpty(mv.Meta.Type) && _unitConversionTypes.ContainsKey(mv.Meta.Type))
            {
                UnitType type = _unitConversionTypes[mv.Meta.Type];
                if (type.Conversions.ContainsKey(targetUnit))
                {
                    Conversion reverter = type.Conversions[targetUnit];
                    // Inverse of ConvertToStandard using the target unit's Conversion: with gain 2
                    // and offset 10, a standard value of 20 becomes (20 − 10) ÷ 2 = 5.
                    mv.Value = (mv.Value - reverter.offset) / reverter.gain;
                    mv.Meta.Units = targetUnit;
                }
            }
            else //sometimes the type is not what we expect in units.json
            {
                // The fallback picks the first type listing targetUnit and also overwrites Type
                // with that key; if no type lists it, mv is left as is.
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(targetUnit));
                if (t.Key != null)
                {
                    Conversion reverter = t.Value.Conversions[targetUnit];
                    mv.Value = (mv.Value - reverter.offset) / reverter.gain;
                    mv.Meta.Units = targetUnit;
                    mv.Meta.Type = t.Key;
                }
            }
        }

        /// <summary>
        /// convert the standard time based value to a desired presented unit 
        /// </summary>
        /// <param name="val"></param>
        /// <param name="type"></param>
        /// <param name="targetUnit"></param>
        /// <returns></returns>
        public float ConvertToSpecified(float val, int precision, string type, string targetUnit, bool isAbsolute = true)
        {
            // Uses the same lookup order as the float ConvertToStandard, applied in reverse: a
            // known type lacking targetUnit still searches all types, and isAbsolute false divides
            // by the gain only.
            if (!String.IsNullOrEmpty(type) && _unitConversionTypes.ContainsKey(type))
            {
                UnitType utype = _unitConversionTypes[type];
                if (utype.Conversions.ContainsKey(targetUnit))
                {
                    Conversion reverter = utype.Conversions[targetUnit];
                    val = isAbsolute ? (val - reverter.offset) / reverter.gain : val / reverter.gain;
                }
                else //sometimes the type is not what we expect in units.json
                {
                    var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(targetUnit));
                    if (t.Key != null)
                    {
                        Conversion reverter = t.Value.Conversions[targetUnit];
                        val = isAbsolute ? (val - reverter.offset) / reverter.gain : val / reverter.gain;
                    }
                }
            }
            else
            {
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(targetUnit));
                if (t.Key != null)
                {
                    Conversion reverter = t.Value.Conversions[targetUnit];
                    val = isAbsolute ? (val - reverter.offset) / reverter.gain : val / reverter.gain;
                }
            }
            // Rounding happens even when no conversion matched. Math.Round takes precision as
            // decimal digits, so 3.14159 with precision 2 gives 3.14, and a precision outside 0–15
            // throws ArgumentOutOfRangeException.
            return (float)Math.Round(val, precision);
        }
        /// <summary>
        /// just in case of increasing problems of unit presentation related to HTML escape sequences, this is a single intermediary portal 
        /// A complete solution is a must way to translate the literal into encoded one and vice versa
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public string AdjustUnit(string unit)
        {
            // Turns plain unit keys into display text: 'C' becomes '°C', the squared and cubic
            // suffixes listed become superscripts, 'gauss' becomes 'G' and 'degree' becomes 'deg'.
            // Any other string, null included, is returned as it came in.
            switch (unit)
            {
                case "C":
                case "F":
                    unit = "°" + unit;
                    break;
                case "W/m2":
                    unit = "W/m²";
                    break;
                case "ugm3":
                    unit = "ugm³";
                    break;
                case "#cm3":
                    unit = "#cm³";
                    break;
                case "gauss":
                    unit = "G";
                    break;
                case "degree":
                    unit = "deg";
                    break;
                case "m3":
                    unit = "m³";
                    break;
                case "ft3":
                    unit = "ft³";
                    break;
                case "in3":
                    unit = "in³";
                    break;
            };
            return unit;
        }
        /// <summary>
        /// retrive the conversion 
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="measurementType"></param>
        /// <returns></returns>
        public Conversion GetUnitConversion(string unit, string measurementType)
        {
            // A known type without this unit returns null at once; only an empty or unlisted type
            // triggers the search of all types, so callers must handle a null result.
            if (!String.IsNullOrEmpty(measurementType) && _unitConversionTypes.ContainsKey(measurementType))
            {
                UnitType type = _unitConversionTypes[measurementType];
                if (type.Conversions.ContainsKey(unit))
                {
                    return type.Conversions[unit];
                }
            }
            else
            {
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(unit));
                if (t.Key != null)
                {
                    return t.Value.Conversions[unit];
                }
            }
            return null;
        }
        /// <summary>
        /// not so smooth but restore the unit/type coupled relation by a look up
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="measurementType"></param>
        /// <returns></returns>
        public string FindMeasurementTypeByUnit(string unit, string measurementType = "")
        {
            // Display forms such as '°C' are first mapped to table keys. The first query needs a
            // type that lists the unit and equals measurementType exactly, so with the default
            // empty string it matches nothing. The second query then returns the first type
            // listing the unit, or null.
            unit = MapUnitToPredefinedTable(unit);
            var retType = Instance.TypeUnitOptions.Where(uu => uu.UnitOptions.Contains(unit) && uu.MeasurementType.Equals(measurementType)).Select(uu => uu.MeasurementType).FirstOrDefault();
            if (!string.IsNullOrEmpty(retType))
            {
                return retType;
            }
            retType = Instance.TypeUnitOptions.Where(uu => uu.UnitOptions.Contains(unit)).Select(uu => uu.MeasurementType).FirstOrDefault();
            return retType;
        }
        /// <summary>
        /// match units to enum MeasurementType/unit
        /// </summary>
        /// <param name="unitstr"></param>
        /// <returns></returns>
        public MeasurementMeta GetMeasurementMeta(string unitstr)
        {
            // Null or empty input returns a fresh MeasurementMeta with no Units or Type assigned
            // here.
            if (String.IsNullOrEmpty(unitstr))
            {
                return new MeasurementMeta();
            }
            MeasurementMeta meta = new MeasurementMeta();
            unitstr = unitstr.TrimEnd().TrimStart();
            try
            {
                // Accepts the unit as given, lower-cased or upper-cased, and the first type
                // matching any form wins; e.g. ' kpa ' is trimmed to 'kpa', and if a table holds
                // only 'KPA', the upper-case test matches.
                var t = _unitConversionTypes.FirstOrDefault(o => o.Value.Conversions.ContainsKey(unitstr) || o.Value.Conversions.ContainsKey(unitstr.ToLower()) || o.Value.Conversions.ContainsKey(unitstr.ToUpper()));
                if (!t.Equals(default(KeyValuePair<string, UnitType>)) && t.Key != null)
                {
                    // Stores whichever casing the table actually contains, checked in the order
                    // exact, lower, then upper.
                    meta.Units = t.Value.Conversions.ContainsKey(unitstr) ? unitstr : t.Value.Conversions.ContainsKey(unitstr.ToLower()) ? unitstr.ToLower() : unitstr.ToUpper();
                    meta.Type = t.Key;
                }
            }
            catch
            {
            }
            // Reached on success and after the empty catch; an exception, such as one from an
            // unloaded table, is discarded and the meta comes back without Units or Type assigned
            // here.
            return meta;
        }
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static string GetUnit(string strUnit)
        {
            return strUnit;
        }
        /// <summary>
        /// The first UnitOption listing the exact unit string gives the type, otherwise 'Unknown'.
        /// No display-form mapping is done, so '°C' matches only if a table lists it in that form.
        /// </summary>
        public static string GetType(string unit)
        {
            var unitOption = Instance.TypeUnitOptions.FirstOrDefault(o => o.UnitOptions.Contains(unit));
            if (unitOption != null)
            {
                return unitOption.MeasurementType;
            }
            return "Unknown";
        }

        /// <summary>
        /// mostly deprecated, the units are hardcoded already
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        public static string GetDisplayText(string units)
        {
            switch (units)
            {
                case "Celcius":
                    return "°C";
                case "Farenheit":
                    return "°F";
                default:
                    break;
            }
            return "";
        }
        /// <summary>
        /// never change the units.json defined unit names, instead, use this method to display them
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public string MapUnitToPredefinedTable(string unit, bool isFileName = false)
        {
            switch (unit)
            {
                case "°C":
                    unit = "C";
                    break;
                case "°F":
                    unit = "F";
                    break;
                case "W/m²":
                    unit = isFileName ? "W_per_m2" : "W/m2";
                    break;
                case "ug/m³":
                    unit = isFileName ? "ug_per_m3" : "ug/m3";
                    break;
                case "#cm³":
                    unit = "#cm3";
                    break;
                case "m³":
                    unit = "m3";
                    break;
                case "ft³":
                    unit = "ft3";
                    break;
                case "in³":
                    unit = "in3";
                    break;
                case "m/s²":
                    unit = isFileName ? "m_per_s2" : "m/s2";
                    break;
            }


            if (isFileName)
            {
                unit = Regex.Replace(unit, @"[°²³\u002F]", String.Empty);
                return unit.Trim();
            }
            return unit;
        }
        /// <summary>
        /// the standard unit of the given measurement type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public string GetStandardUnit(string type, string unit)
        {
            // An empty type returns the given unit unchanged. Otherwise the unit argument is
            // ignored and the type's Standard is returned, or null when no entry has that exact
            // key, because the default pair's Value is null.
            if (String.IsNullOrEmpty(type))
            {
                return unit;
            }
            try
            {
                var t = _unitConversionTypes.FirstOrDefault(o => o.Key == type);
                return t.Value?.Standard;
            }
            catch
            {
                // This catch is reached when the table was never loaded, since FirstOrDefault on a
                // null source throws ArgumentNullException.
                return unit;//no conversion is required
            }
        }
        public string GetStandardMeasurementType(string measurementType)
        {
            // Upper-cases the input, so it must not be null, and maps known aliases to a
            // MeasurementTypes name; anything else becomes 'Unknown'. The result is the member
            // name from ToString, e.g. 'UpDownCounter' or 'DigitalInput', not the EnumMember text.
            switch (measurementType.ToUpper())
            {
                case "AMPERE":
                case "MILLIAMP":
                case "CURRENT":
                    return MeasurementTypes.Current.ToString();
                case "PRESSURE":
                case "BAROMETRIC":
                case "BAROMETER":
                case "DIFFERENTIAL_PRESSURE":
                    return MeasurementTypes.Pressure.ToString();
                case "COUNTER":
                case "ADC_COUNTS":
                    return MeasurementTypes.Counter.ToString();
                case "UP_DOWN_COUNTER":
                case "UPDOWNCOUNTER":
                    return MeasurementTypes.UpDownCounter.ToString();
                case "DUTY_CYCLE":
                case "DUTYCYCLE":
                    return MeasurementTypes.DutyCycle.ToString();
                case "NUMBER":
                case "MAX_TYPES":
                    return MeasurementTypes.Number.ToString();
                case "PULSEDELAY":
                case "PULSE_DELAY":
                    return MeasurementTypes.PulseDelay.ToString();
                case "PULSEWIDTH":
                case "PULSE_WIDTH":
                    return MeasurementTypes.PulseWidth.ToString();
                case "PULSE_RATE":
                case "PULSERATE":
                    return MeasurementTypes.PulseRate.ToString();
                case "DIGITAL_IO":
                case "DIGITALIO":
                case "DIGITAL_INPUT":
                case "DIGITALINPUT":
                    return MeasurementTypes.DigitalInput.ToString();
                case "HUMIDITY":
                    return MeasurementTypes.Humidity.ToString();
                case "LIGHT":
                    return MeasurementTypes.Light.ToString();
                case "VOLTAGE":
                case "MILLIVOLT":
                    return MeasurementTypes.Voltage.ToString();
                // DEWPOINT, HUMIDEX and HEAT_INDEX, together with the THERMISTOR, IR, TC and RTD
                // labels, all resolve to Temperature rather than to the Dewpoint, Humidex or
                // HeatIndex members.
                case "DEWPOINT":
                case "HUMIDEX":
                case "THERMISTOR":
                case "HEAT_INDEX":
                case "TEMPERATURE":
                case "IR":
                case "TC":
                case "RTD":
                    return MeasurementTypes.Temperature.ToString();
                case "CONCENTRATION":
                case "PARTICLE_CONCENTRATION":
                    return MeasurementTypes.Concentration.ToString();
                case "DENSITY":
                case "PARTICLE_DENSITY":
                    return MeasurementTypes.Density.ToString();
                case "PARTICLE_SIZE":
                case "AVERAGESIZE":
                    return MeasurementTypes.AverageSize.ToString();
                case "HEATFLUX":
                    return MeasurementTypes.HeatFlux.ToString();
                case "INCLINATION":
                    return MeasurementTypes.Inclination.ToString();
                case "MAGNETOMETER":
                    return MeasurementTypes.Magnetometer.ToString();
                // BRIDGE is treated as Weight.
                case "BRIDGE":
                case "WEIGHT":
                    return MeasurementTypes.Weight.ToString();
                case "LENGTH":
                    return MeasurementTypes.Length.ToString();
                case "RESISTANCE":
                    return MeasurementTypes.Resistance.ToString();
                case "PH":
                    return MeasurementTypes.PH.ToString();
                case "GAS":
                    return MeasurementTypes.Gas.ToString();
                case "FLOW":
                    return MeasurementTypes.Flow.ToString();
                case "TIME":
                    return MeasurementTypes.Time.ToString();
                case "FREQUENCY":
                    return MeasurementTypes.Frequency.ToString();
                case "VOLUME":
                    return MeasurementTypes.Volume.ToString();
                case "VELOCITY":
                    return MeasurementTypes.Velocity.ToString();
                case "ACCELEROMETERS":
                    return MeasurementTypes.Accelerometers.ToString();
                case "ROTATION":
                    return MeasurementTypes.Rotation.ToString();
                default:
                    break;
            }
            return MeasurementTypes.Unknown.ToString();
        }

        /// <summary>
        /// to investigate if unit defined in device json could find its match in units.json
        /// otherwise the unit is can't be recognized properly by the global conversion mechanism
        /// </summary>
        /// <param name="measurementType"></param>
        /// <param name="origUnit"></param>
        /// <returns></returns>
        public bool IsUnitsJsonLookupMeasurementUnit(string measurementType, string origUnit)
        {
            // E.g. measurementType 'tc' with unit '°C': the type becomes 'Temperature' and the
            // unit becomes 'C', and the result is true only if the Temperature option list
            // contains 'C'.
            var stdType = GetStandardMeasurementType(measurementType);
            if (stdType.Equals(MeasurementTypes.Unknown.ToString()))
            {
                return false;
            }
            if (String.IsNullOrEmpty(origUnit))
            {
                return false;
            }
            var unit = MapUnitToPredefinedTable(origUnit);
            // When an option list exists for the standard type, the unit must appear in that list;
            // only when no such list exists does any type listing the unit count.
            var unitOption = TypeUnitOptions.Find(uu => uu.MeasurementType.Equals(stdType));
            if (unitOption != null)
            {
                // Find returns the matching string or null, so a non-empty result means the unit
                // is listed.
                return !String.IsNullOrEmpty(unitOption.UnitOptions.Find(oo => oo.Equals(unit)));
            }
            else
            {
                var found = TypeUnitOptions.Where(qq => qq.UnitOptions.Contains(unit))?.FirstOrDefault();
                return found != null;
            }
        }

        #endregion Methods
    }
    /// <summary>
    /// Compares strings without regard to case through ToLower. GetHashCode lower-cases too, so
    /// equal strings hash alike, and null hashes to 0. Inside this namespace the unqualified name
    /// StringComparer resolves to this class, not System.StringComparer.
    /// </summary>
    public class StringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (x.ToLower() == y.ToLower())
                return true;
            else
                return false;
        }
        public int GetHashCode(string obj)
        {
            return obj == null ? 0 : obj.ToLower().GetHashCode();
        }
    }
    /// <summary>
    /// Init builds one per units.json measurement type, holding the type name, its selectable unit
    /// keys and the selected unit, which starts as the type's standard unit.
    /// </summary>
    public class UnitOption
    {
        #region Properties

        public string MeasurementType { get; set; }
        public string SelectedUnit { get; set; }
        public List<string> UnitOptions { get; set; }

        #endregion Properties
    }
}
