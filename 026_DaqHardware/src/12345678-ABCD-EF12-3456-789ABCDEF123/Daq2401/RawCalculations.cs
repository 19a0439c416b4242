/*
 * Converts one raw 24-bit sample into a reading by looking up the calculation for the configured
 * input range. A static dictionary, built once, maps each supported range to a delegate. Voltage
 * ranges scale the calibrated count with a divider of 16 or 1. Thermocouple ranges add
 * cold-junction compensation and convert voltage to temperature through table lookups. RawToNormal
 * is the only entry point, and it throws for any range with no entry.
 */
using System;
using System.Collections.Generic;

namespace Peldenor.Daq.Daq2401
{
    class RawCalculations
    {
        private delegate double RawDelegate(VitalCalcData calcData, RawData rawData);
        /// <summary>
        /// Built by InitializeLookup during static initialisation, and nothing in this class
        /// reassigns it afterward.
        /// </summary>
        private static Dictionary<InputRange, RawDelegate> _lookup = InitializeLookup();

        private static Dictionary<InputRange, RawDelegate> InitializeLookup()
        {
            // The ranges of ±2 V and wider use divider 16 and the narrower ones use 1. The divider
            // multiplies the 2.5 reference in VoltageCalc.
            return new Dictionary<InputRange, RawDelegate>()
            {
                {InputRange.VoltsPlusMinus10, VMaker(16)},
                {InputRange.VoltsPlusMinus5, VMaker(16)},
                {InputRange.VoltsPlusMinus2Point5, VMaker(16)},
                {InputRange.VoltsPlusMinus2, VMaker(16)},
                {InputRange.VoltsPlusMinus1, VMaker(1)},
                {InputRange.MillivoltsPlusMinus500, VMaker(1)},
                {InputRange.MillivoltsPlusMinus250, VMaker(1)},
                {InputRange.MillivoltsPlusMinus125, VMaker(1)},
                {InputRange.MillivoltsPlusMinus75, VMaker(1)},
                {InputRange.MillivoltsPlusMinus30, VMaker(1)},
                {InputRange.ThermocoupleT, TCMaker(TCType.T)},
                {InputRange.ThermocoupleR, TCMaker(TCType.R)},
                {InputRange.ThermocoupleS, TCMaker(TCType.S)},
                {InputRange.ThermocoupleB, TCMaker(TCType.B)},
                {InputRange.ThermocoupleK, TCMaker(TCType.K)},
                {InputRange.ThermocoupleJ, TCMaker(TCType.J)},
                {InputRange.ThermocoupleN, TCMaker(TCType.N)},
                {InputRange.ThermocoupleE, TCMaker(TCType.E)},
            };
        }

        internal static double RawToNormal(VitalCalcData vitalData, RawData rawData)
        {
            InputRange range = vitalData.InputRange;

            if (_lookup.ContainsKey(range))
            {
                return _lookup[range](vitalData, rawData);
            }
            else
            {
                // Any InputRange value missing from the dictionary ends here rather than returning
                // a default reading.
                throw new Exception(string.Format("Raw data calculation not defined for Input Range {0}.", range.ToString()));
            }
        }

        /// <summary>
        /// Sign-extends the count, applies Scale as parts per million, adds Offset in counts, then
        /// maps the result onto ±2.5×divider over the positive full scale of 8388607. For example,
        /// a count of 0x400000 (4194304) with Scale 1000000, Offset 0 and divider 1 gives 4194304 ×
        /// 2.5 / 8388607 ≈ 1.25, and divider 16 gives about 20.
        /// </summary>
        private static double VoltageCalc(RawData rawData, CalibrationValues calValues, int divider)
        {
            double temp = ADToDouble(rawData.DigitalVoltage);
            temp = temp * (calValues.Scale / 1000000.0);
            temp = temp + calValues.Offset;
            temp = temp * (2.5 * divider);
            temp = temp / 8388607.0;
            return temp;
        }

        private static RawDelegate VMaker(int divider)
        {
            // The lambda captures the divider, so each dictionary entry keeps its own value.
            return (vital, raw) => VoltageCalc(raw, vital.CalibrationValue, divider);
        }

        private static RawDelegate TCMaker(TCType tcType)
        {
            return (vital, raw) => ThermocoupleCalc(raw, vital, tcType);
        }

        /// <summary>
        /// All table lookups work in °F. The measured thermocouple voltage is added to the
        /// cold-junction voltage and to a correction of v4 − v3 taken from the two calibration
        /// temperatures, and the sum is converted back to a temperature.
        /// </summary>
        private static double ThermocoupleCalc(RawData rawData, VitalCalcData vital, TCType tcType)
        {
            uint digital24bit = rawData.DigitalVoltage;

            // A raw count equal to TCOpenInputValue skips the calculation and returns
            // double.MaxValue as a marker.
            if (digital24bit != TCOpenInputValue)
            {
                double temp = rawData.CJC;						    // CJC
                // For example, a CJC value of 1630 gives (1.630 − 1.8641) / −0.01171 ≈ 20.0 °C.
                temp = (temp / 1000.0 - 1.8641) / (-0.01171);		// CJC temperature in C
                temp = Conversions.CToF(temp);						// CJC temperature in F	    
                double v1 = TCLookup.LookupVoltage(temp, tcType);	// CJC voltage in MV

                double v2 = VoltageCalc(rawData, vital.CalibrationValue, 1);//	TC Voltage		
                double t2 = TCLookup.LookupTemperature(v2, tcType);			//	Calculate temperature in F        
                double t3 = vital.CJCalibrationValues.CjcCal;		//	CJCCal
                double v3 = TCLookup.LookupVoltage(t3, tcType);		//	Look Up Voltage From Thermocouple Table Based On Temp
                double t4 = vital.CJCalibrationValues.CjcA;			//	CJCalA                                
                double v4 = TCLookup.LookupVoltage(t4, tcType);		//	Look Up Voltage From Thermocouple Table Based On Temp
                double vs = v2 + v1 + (v4 - v3);
                temp = TCLookup.LookupTemperature(vs, tcType);
                // The conversion to °C happens only at the end, so every lookup above stays in °F.
                if (vital.ThermocoupleUnits == ThermocoupleUnits.C)
                    temp = Conversions.FToC(temp);
                return temp;
            }
            else
            {
                return TCOpenOutputValue;
            }
        }

        const double TCOpenOutputValue = double.MaxValue;
        const uint TCOpenInputValue = 8388607;

        private static double ADToDouble(uint digital24bit)
        {
            return ADToInt32(digital24bit);
        }

        /// <summary>
        /// Copies bit 23 into the top byte to make the 24-bit two's-complement value a signed int.
        /// For example, 0xFFFFFF becomes −1 and 0x800000 becomes −8388608, while 0x7FFFFF stays
        /// 8388607.
        /// </summary>
        private static int ADToInt32(uint digital24bit)
        {
            uint temp = digital24bit;
            if ((temp & 0x800000) == 0x800000)
            {
                temp |= 0xFF000000;
            }
            int value = (Int32)temp;
            return value;
        }
    }
}
