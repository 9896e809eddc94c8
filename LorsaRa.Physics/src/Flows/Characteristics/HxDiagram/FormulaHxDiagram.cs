/*
 * Converts relative humidity across a temperature change of moist air, using psychrometric helper
 * formulas for a fixed atmospheric pressure given at construction. Heating and dry cooling keep
 * the humidity ratio of the incoming air and re-express it as relative humidity at the new
 * temperature. Wet cooling draws a straight line in enthalpy and humidity-ratio terms between the
 * incoming air and saturated air at the casing temperature, then intersects it with the outlet
 * temperature. Every result is clamped to the percent range 1 to 99. The pressure is stored
 * through Serialize and restored by the nested Activator under the same key.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Physics.Flows.Characteristics.HxDiagram
{
	public class FormulaHxDiagram : IHxDiagram
	{
		private double _atmosphericPressure;

		public FormulaHxDiagram(double atmosphericPressure)
		{
			_atmosphericPressure = atmosphericPressure;
		}

		public double AtmosphericPressure => _atmosphericPressure;

		public double ComputeHumidityHeating(double temperature, double temperatureGradient, double humidity)
		{
			var Pw = Flows.Helper.PartialPressureOfSaturatedAir(temperature + temperatureGradient); // Pws 'is required'

			var humidityRatioOfMoistAir = Flows.Helper.HumidityRatioOfMoistAir(humidity, AtmosphericPressure, temperature);

			// Holds the humidity ratio of the incoming air fixed and solves it for the vapour
			// pressure share against the saturation pressure Pw at the new temperature, giving a
			// percentage.
			var rh = 100.0 * (humidityRatioOfMoistAir * AtmosphericPressure) / (0.622 * Pw + humidityRatioOfMoistAir * Pw);

			// Clamps to 1..99, e.g. 0.4 becomes 1.0 and 120 becomes 99.0.
			if (rh < 1.0)
				rh = 1.0;
			else if (rh > 99.0)
				rh = 99.0;

			return rh;
		}

		public double ComputeHumidityWetCooling(double temperature, double temperatureGradient, double humidity, double temperatureOfCasing)
		{
			// Humidity ratios are scaled by 1000 for the line fit and divided back when passed to
			// the enthalpy helper, and enthalpies are divided by 1000.
			var xh1 = Flows.Helper.HumidityRatioOfMoistAir(humidity, 100000.0, temperature) * 1000.0;
			var h1 = Flows.Helper.EnthalpyOf1kgMoistAir(temperature, xh1 / 1000, 100000.0) / 1000.0;

			// The second point is saturated air (100 percent) at the casing temperature.
			var xh2 = Flows.Helper.HumidityRatioOfMoistAir(100.0, 100000.0, temperatureOfCasing) * 1000.0;
			var h2 = Flows.Helper.EnthalpyOf1kgMoistAir(temperatureOfCasing, xh2 / 1000, 100000.0) / 1000.0;

			// Slope vd and intercept hv describe the line h = hv + vd * x through both points;
			// equal humidity ratios at both points make the divisor zero.
			double vd = (h1 - h2) / (xh1 - xh2);
			double hv = h1 - vd * xh1;

			// x3 is the outlet temperature shifted by 273.15, and h4 is the slope of the outlet
			// isotherm written as h = x3 + h4 * x.
			double x3 = temperature + temperatureGradient - 273.15;
			double h4 = (2500.0 + 1.84 * x3) / 1000.0;
			double x10 = vd;
			// Setting hv + vd * x equal to x3 + h4 * x gives the humidity ratio x11 where the line
			// meets the outlet isotherm.
			double x11 = -(hv - x3) / (x10 - h4);

			// The enthalpy at the intersection is scaled back up by 1000 before it goes to the
			// helper together with the outlet temperature.
			var pressure = Flows.Helper.RelativeHumidityFromEnthalpy((x10 * x11 + hv) * 1000.0, x3 + 273.15, 100000.0);
			humidity = Flows.Helper.RelativeHumidity(temperature + temperatureGradient, pressure, 100000.0);

			if (humidity < 1.0)
				humidity = 1.0;
			else if (humidity > 99.0)
				humidity = 99.0;

			return humidity;
		}

		/// <summary>
		/// Dry cooling adds or removes no moisture, so it follows the same path as heating.
		/// </summary>
		public double ComputeHumidityDryCooling(double temperature, double temperatureGradient, double humidity)
		{
			return ComputeHumidityHeating(temperature, temperatureGradient, humidity);
		}

		public void Serialize(ISerializationData data)
		{
			data.AddValueType(_atmosphericPressure, nameof(AtmosphericPressure));
		}

		public double ComputeEnthalpy(double temperature, double relativeHumidity)
		{
			throw new NotSupportedException();
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => false;

			public object CreateObject(IDeserializationData data)
				=> new FormulaHxDiagram((double)data.GetPropertyValue(nameof(AtmosphericPressure)));

			public void FillProperties(IDeserializationData data, object item)
				=> throw new NotSupportedException();
		}
	}
}
