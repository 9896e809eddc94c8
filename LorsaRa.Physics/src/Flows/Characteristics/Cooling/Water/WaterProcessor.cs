/*
 * Applies a stored temperature gradient to a water flow. The gradient is kept on this processor
 * per context and is written by the cooling AirProcessor. ProcessFlow adds the gradient to the
 * flow temperature and writes the sum into the result flow, returning false only when that sum is
 * NaN.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Characteristics.HxDiagram;
using LorsaRa.Math.Functions;
using LorsaRa.Common.Qualities;
using System.Linq.Expressions;

namespace LorsaRa.Physics.Flows.Characteristics.Cooling.Water
{
	public class WaterProcessor : DynamicProperties, IFlowProcessor
	{
		public bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerValues, string context)
		{
			double temperature = GetValue(flow);
			double resultTemperature = temperature;
			// An undefined temperature passes through untouched and counts as success.
			if (Double.IsNaN(temperature))
                return true;

			double tempGradient = Helper.TemperatureGradient(this, context);
			// A zero gradient leaves the result flow's temperature as it is.
			if (tempGradient != 0)
			{
				resultTemperature = temperature + tempGradient;
				SetValue(result, temperature, resultTemperature);
                return !double.IsNaN(resultTemperature);
			}

			return true;
		}

		private double GetValue(Flow flow)
		{
			return flow.Value<double>(Flows.Helper.TemperatureProperty);
		}

		private void SetValue(Flow flow, double oldValue, double newValue)
		{
			flow.SetValue(Flows.Helper.TemperatureProperty, newValue);
		}
	}
}
