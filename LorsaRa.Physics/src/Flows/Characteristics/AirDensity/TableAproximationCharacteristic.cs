/*
 * Estimates air density from a fixed table of ten static pressures between 84000 and 101400 Pa,
 * each holding a density interval. AirDensity picks the row nearest the given pressure. It turns
 * the Kelvin temperature into a 0 to 1 fraction over a -20 to 40 °C range and hands that fraction
 * to the row's interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Containments;

namespace LorsaRa.Physics.Flows.Characteristics.AirDensity
{
	public class TableAproximationCharacteristic : ICharacteristic
	{
		public static readonly TableAproximationCharacteristic Instance = new TableAproximationCharacteristic();

		/// <summary>
		/// Rows pair a static pressure in Pa with a density interval and are added in ascending
		/// pressure order.
		/// </summary>
		private IList<Tuple<double, DoubleInterval>> _densityTable;

		private TableAproximationCharacteristic()
		{
			_densityTable = new List<Tuple<double, DoubleInterval>>(10);
			
			_densityTable.Add(Tuple.Create(84000.0, new DoubleInterval(0.934, true, 1.156, true)));
			_densityTable.Add(Tuple.Create(86000.0, new DoubleInterval(0.957, true, 1.183, true)));
			_densityTable.Add(Tuple.Create(88000.0, new DoubleInterval(0.979, true, 1.211, true)));
			_densityTable.Add(Tuple.Create(90000.0, new DoubleInterval(1.001, true, 1.238, true)));
			_densityTable.Add(Tuple.Create(92000.0, new DoubleInterval(1.023, true, 1.266, true)));			
			_densityTable.Add(Tuple.Create(94000.0, new DoubleInterval(1.046, true, 1.293, true)));			
			_densityTable.Add(Tuple.Create(96000.0, new DoubleInterval(1.068, true, 1.321, true)));			
			_densityTable.Add(Tuple.Create(98000.0, new DoubleInterval(1.09, true, 1.348, true)));
			_densityTable.Add(Tuple.Create(100000.0, new DoubleInterval(1.112, true, 1.376, true)));
			_densityTable.Add(Tuple.Create(101400.0, new DoubleInterval(1.128, true, 1.395, true)));
		}

		// pressure [Pa], temperature [K]
		// return air density [kg / m3]
		public double AirDensity(double airTemperature, double staticPressure)
		{
			// find closest pressure
			int pressureIndex = 0;
			double difference = double.MaxValue;

			// This is a linear scan with a strict comparison, so a pressure halfway between rows,
			// such as 85000, keeps the earlier row, 84000. Pressures beyond either end fall on the
			// first or last row.
			for (int i=0; i<_densityTable.Count; ++i)
			{
				double d = System.Math.Abs(_densityTable[i].Item1 - staticPressure);
				if (d < difference)
				{
					pressureIndex = i;
					difference = d;
				}
			}

			var densityItem = _densityTable[pressureIndex];

			// convert task data to celsius
			airTemperature -= 273.15;
			// Clamping keeps the fraction below inside 0 to 1; for example, 50 °C is treated as 40
			// °C.
			airTemperature = System.Math.Min(airTemperature, 40.0);
			airTemperature = System.Math.Max(airTemperature, -20.0);


			// 40 °C gives 0 and -20 °C gives 1; 283.15 K is 10 °C, so x = -(10 - 40) / 60 = 0.5.
			double x = -(airTemperature - 40.0) / 60.0;

			return densityItem.Item2.Bisect(x);
		}
	}
}
