/*
 * Converts between thermocouple voltage and temperature by linear interpolation over two parallel
 * arrays. Inputs beyond either end are extrapolated from the first or last pair of points, which
 * is why the constructor requires at least two points and equal lengths. The search assumes the
 * array being looked up ascends.
 */
using System;

namespace Peldenor.Daq
{
	// This module holds the temperature/voltage table for thermocouples.
	internal class ThermocoupleTable
	{
		internal ThermocoupleTable(double[] orderedTemperatures, double[] voltageValues)
		{
			if (orderedTemperatures.Length != voltageValues.Length)
			{
				throw new ArgumentException("Thermocouple lookup: Length of temperature and digital data must match.");
			}

			if (orderedTemperatures.Length < 2)
			{
				throw new ArgumentException("Thermocouple lookup: Length of data must be at least 2.");
			}

			// The arrays themselves are kept, not copies, so later changes by the caller show up
			// in lookups.
			_temperatureList = orderedTemperatures;
			_voltageList = voltageValues;
		}

		internal double TemperatureLookup(double voltage)
		{
			return GeneralLookup(voltage, _voltageList, _temperatureList);
		}

		internal double VoltageLookup(double temperature)
		{
			return GeneralLookup(temperature, _temperatureList, _voltageList);
		}

		private static double GeneralLookup(double x, double[] xList, double[] yList)
		{
			double y2, y1, x2, x1;
			y2 = y1 = x2 = x1 = double.NaN;

			int max = xList.Length - 1;

			// With temperatures {0, 100} and voltages {0, 4}: voltage 2 gives 50, voltage 6 is
			// extrapolated to 150.
			if (x <= xList[0])
			{
				x1 = xList[0];
				x2 = xList[1];
				y1 = yList[0];
				y2 = yList[1];
			}
			else if (x >= xList[max])
			{
				x1 = xList[max - 1];
				x2 = xList[max];
				y1 = yList[max - 1];
				y2 = yList[max];
			}
			else
			{
				// The first point at or above x and the one before it bracket x.
				for (int i = 1; i <= max; i++)
				{
					if (x <= xList[i])
					{
						x1 = xList[i - 1];
						x2 = xList[i];
						y1 = yList[i - 1];
						y2 = yList[i];
						break;
					}
				}
			}

			double ret = InterpolationFormula(x, y2, y1, x2, x1);
			return ret;
		}

		private static double InterpolationFormula(double x, double y2, double y1, double x2, double x1)
		{
			// The interpolation formula is as follows:
			// y-y1=(y2-y1)/(x2-x1)*(x-x1)
			double ret = (y1 * (x - x2) / (x1 - x2)) + (y2 * (x - x1) / (x2 - x1));
			return ret;
		}

		// Private fields:
		double[] _temperatureList;
		double[] _voltageList;

	}
}
