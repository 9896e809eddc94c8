/*
 * Shared helpers for flow characteristics: context-scoped gradient values stored on a flow's
 * dynamic properties, the keys under which characteristic graphs file their axes, a named zero
 * state, humidity updates through an hx diagram, and simple water-flow and cooling-power formulas.
 * The three humidity updates follow one path. Each skips a NaN target temperature, picks the
 * diagram by the flow's atmospheric pressure, computes the new relative humidity from the old
 * temperature, the temperature change and the current humidity, and writes the result back. The
 * formulas hold no state and only combine their arguments.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Physics.Flows.Characteristics.HxDiagram;
using System;
using Qualities_SI_Derived = LorsaRa.Common.Qualities.SI.Derived;

namespace LorsaRa.Physics.Flows.Characteristics
{
	public static class Helper
	{
		#region Public static Dynamic Properties
		/// <summary>
		/// Both gradients default to 0.0 when no value has been set.
		/// </summary>
		public static readonly DynamicProperty PressureGradientProperty = DynamicProperty.Register<Double>(nameof(PressureGradient), 0.0);

		public static readonly DynamicProperty TemperatureGradientProperty = DynamicProperty.Register<Double>(nameof(TemperatureGradient), 0.0);
		#endregion

		#region Public static Extension Methods of Dynamic Properties
		/// <summary>
		/// The accessors read and write the gradient under the key that ForContext derives from the
		/// given context string.
		/// </summary>
		public static Double TemperatureGradient(this DynamicProperties owner, String context) =>
			owner.Value<Double>(Flows.Characteristics.Helper.TemperatureGradientProperty.ForContext(context));

		public static void SetTemperatureGradient(this DynamicProperties owner, String context, Double temperatureGradient) =>
			owner.SetValue(Flows.Characteristics.Helper.TemperatureGradientProperty.ForContext(context), temperatureGradient);


		public static Double PressureGradient(this DynamicProperties owner, String context) =>
			owner.Value<Double>(Flows.Characteristics.Helper.PressureGradientProperty.ForContext(context));

		public static void SetPressureGradient(this DynamicProperties owner, String context, Double pressureGradient) =>
			owner.SetValue(Flows.Characteristics.Helper.PressureGradientProperty.ForContext(context), pressureGradient);

		/// <summary>
		/// Same as SetPressureGradient, but goes through SetValueFast.
		/// </summary>
		public static void SetPressureGradientFast(this DynamicProperties owner, String context, Double pressureGradient) =>
			owner.SetValueFast(Flows.Characteristics.Helper.PressureGradientProperty.ForContext(context), pressureGradient);
		#endregion

		#region Public static Context Keys
		/// <summary>
		/// GraphCharacteristic.GetXAxisFromPage looks up its X axis under this key.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> VolumeFlowAxisKey = Quantities.VolumeFlow;

		public static readonly IContextWithShortcut<Guid> EfficiencyAxisKey = Quantities.Effectivity;

		public static readonly IContextWithShortcut<Guid> FlowSpeedAxisKey = Quantities.Speed;

		public static readonly IContextWithShortcut<Guid> TemperatureGradientAxisKey = Qualities_SI_Derived.KelvinDifference.Context;

		public static readonly IContextWithShortcut<Guid> PressureGradientAxisKey = Qualities_SI_Derived.PascalDifference.Context;

		public static readonly IContextWithShortcut<Guid> PowerAxisKey = Quantities.Power;
		#endregion

		#region Public static Contexts
		/// <summary>
		/// GraphCharacteristic.DoGetStateName returns this name for the state 0.
		/// </summary>
		public static readonly MultiCultureContext<Double> ZeroStateContext = new MultiCultureContext<double>(0.0, new InvariantValue<String>("ZeroState"));

		public static readonly Constant<Double> ZeroStateFunction = new Constant<Double>(0.0);
		#endregion

		#region Updating of humidity
		public static void UpdateHumidityHeating(DynamicProperties flow, Double oldTemperature, Double newTemperature)
		{
			// A NaN target temperature leaves the humidity unchanged.
			if (Double.IsNaN(newTemperature)) return;

			// --- Feucht-Streifen berücksichtigen
			var atmosphericPressure = Flows.Helper.AtmosphericPressure(flow);
			// The diagram depends on the flow's atmospheric pressure; if none is returned for that
			// pressure, the humidity is left as it was.
			var hxDiagram = Provider.Instance.GetDiagram(atmosphericPressure);
			if (hxDiagram != null)
			{
				// The diagram receives the old temperature and the change rather than the new
				// temperature; going from 20 to 35, for example, passes 20 and 15, plus the
				// current relative humidity.
				var newHumidity = hxDiagram.ComputeHumidityHeating(oldTemperature, newTemperature - oldTemperature, Flows.Helper.RelativeHumidity(flow));

				Flows.Helper.SetRelativeHumidityFast(flow, newHumidity);
			}
		}
		public static void UpdateHumidityWetCooling(DynamicProperties flow, Double oldTemperature, Double newTemperature, Double temperatureOfCasing)
		{
			if (Double.IsNaN(newTemperature)) return;

			// --- Feucht-Streifen berücksichtigen
			var atmosphericPressure = Flows.Helper.AtmosphericPressure(flow);
			var hxDiagram = Provider.Instance.GetDiagram(atmosphericPressure);
			if (hxDiagram != null)
			{
				// Wet cooling also passes the casing temperature to the diagram.
				var newHumidity = hxDiagram.ComputeHumidityWetCooling(oldTemperature, newTemperature - oldTemperature, Flows.Helper.RelativeHumidity(flow), temperatureOfCasing);

				Flows.Helper.SetRelativeHumidityFast(flow, newHumidity);
			}
		}
		public static void UpdateHumidityDryCooling(DynamicProperties flow, Double oldTemperature, Double newTemperature)
		{
			if (Double.IsNaN(newTemperature)) return;

			// --- Feucht-Streifen berücksichtigen
			var atmosphericPressure = Flows.Helper.AtmosphericPressure(flow);
			var hxDiagram = Provider.Instance.GetDiagram(atmosphericPressure);
			if (hxDiagram != null)
			{
				// Uses the same arguments as heating but the diagram's dry-cooling computation.
				var newHumidity = hxDiagram.ComputeHumidityDryCooling(oldTemperature, newTemperature - oldTemperature, Flows.Helper.RelativeHumidity(flow));

				Flows.Helper.SetRelativeHumidityFast(flow, newHumidity);
			}
		}
		#endregion

		#region CoolingPower
		public static Double ComputeWaterVolumeFlow(Double coolingPower, Double waterTemperatureGradient)
		{
			Double waterDensity = 997; // Wasserdichte bei 25°C in kg/m³
			Double specCapacityWater = 4.18; // spezielle Wärmekapazität von Wasser in kJ/(kg*K) // https://de.wikipedia.org/wiki/W%C3%A4rmekapazit%C3%A4t#Spezifische_W.C3.A4rmekapazit.C3.A4t


			// With the power in watts, the 0.001 factor gives kJ/s, and dividing by kg/m³ ×
			// kJ/(kg*K) × K leaves m³/s. For example, 4180 W at 1 K gives 4.18 / (997 × 4.18) ≈
			// 0.001003 m³/s. A zero gradient yields infinity, or NaN if the power is also zero,
			// without an exception.
			Double waterVolumeFlow = coolingPower * 0.001 / (waterDensity * specCapacityWater * waterTemperatureGradient);
			// in m³/s
			return waterVolumeFlow;
		}

		/// <summary>
		/// Entthalpieberechung thermische Kühlleistung
		/// </summary>
		/// <param name="volumeFlow">in m³/s</param>
		/// <param name="thermalCapacity">in kJ/(kg*K)</param>
		/// <param name="airDensity">in kg/m³</param>
		/// <param name="inputFlowEnghtalpy">in kJ/kgLuft</param>
		/// <param name="outputFlowEnghtalpy">in kJ/kgLuft</param>
		/// <returns>
		/// in kW
		/// </returns>
		public static Double ComputeCoolingPower(Double volumeFlow, Double thermalCapacity, Double airDensity, Double inputFlowEnghtalpy, Double outputFlowEnghtalpy)
		{
			// Positive when the incoming enthalpy exceeds the outgoing one; for example, 1 m³/s,
			// 1.2 kg/m³, capacity 1 and enthalpies 50 and 40 give 1 × 1.2 × 1 × 10 = 12.
			Double coolingPower = (volumeFlow * airDensity * thermalCapacity) * (inputFlowEnghtalpy - outputFlowEnghtalpy);
			// in kW = m³/s * kg /m³ * [kJ/(kg*K)] * [kJ/kgLuft]
			return coolingPower;
		}

		/// <summary>
		/// Berechung Kühlleistung (Temperaturberechung)
		/// </summary>
		/// <param name="volumeFlow">in m³/s</param>
		/// <param name="thermalCapacity">in kJ/(kg*K)</param>
		/// <param name="airDensity">in kg/m³</param>
		/// <param name="inputFlowTemperature">in °C</param>
		/// <param name="outputFlowTemperature">in °C</param>
		/// <returns>in kW</returns>
		public static Double ComputePerceptibleCoolingPower(Double volumeFlow, Double thermalCapacity, Double airDensity, Double inputFlowTemperature, Double outputFlowTemperature)
		{
			// For example, 1 m³/s, 1.2 kg/m³ and 1.005 kJ/(kg*K), with 30 °C in and 20 °C out,
			// give 1.2 × 1.005 × 10 = 12.06 kW; cooling the flow gives a positive value.
			Double coolingPower = volumeFlow * airDensity * thermalCapacity * (inputFlowTemperature - outputFlowTemperature);
			// in kW = m³/s * kg /m³ * [kJ/(kg*K)] * °C
			return coolingPower;
		}
		#endregion
	}
}
