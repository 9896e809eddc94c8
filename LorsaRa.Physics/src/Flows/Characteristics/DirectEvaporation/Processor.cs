/*
 * Computes the air temperature change of a direct-evaporation unit, which cools or heats depending
 * on the sign of its per-context state. GetDifference reads the first upstream connection's input
 * flow and asks the characteristic for the full gradient and power. When the flow requests an
 * outlet temperature, it trims the gradient and recomputes power from hx-diagram enthalpies.
 * SetValue applies the gradient, choosing the heating or wet-cooling humidity update by its
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Characteristics.HxDiagram;
using LorsaRa.Math.Functions;

namespace LorsaRa.Physics.Flows.Characteristics.DirectEvaporation
{
    public class Processor : FlowPropertyProcessor<ICharacteristic>
    {
        /// <summary>
        /// Per-context state with default 1.0. When an outlet temperature is requested,
        /// GetDifference treats a negative value as cooling and a positive one as heating.
        /// </summary>
        public readonly static DynamicProperty DirectEvaporationStateProperty = DynamicProperty.Register<double>("DirectEvaporationState", 1.0);

        public Processor(ICharacteristic characteristic)
			:base(characteristic)
        {
        }

        public static double DirectEvaporationState(IHaveDynamicProperties item, string context)
        {
            return item.Value<double>(DirectEvaporationStateProperty.ForContext(context));
        }

        public static void SetDirectEvaporationState(IHaveDynamicProperties item, string context, double state)
        {
            item.SetValue(DirectEvaporationStateProperty.ForContext(context), state);
        }

        protected override double GetValue(Flow flow)
        {
            return flow.Value<double>(Flows.Helper.TemperatureProperty);
        }

        protected override void SetValue(Flow flow, double oldValue, double newValue)
        {
            var dp = flow.DP;

            // A rising temperature uses the heating humidity update; a fall or no change uses wet
            // cooling against a fixed casing temperature of 282.15 K.
            if (newValue > oldValue)
                Helper.UpdateHumidityHeating(dp, oldValue, newValue);
            else
                Helper.UpdateHumidityWetCooling(dp, oldValue, newValue, 282.15);

			Flows.Helper.SetTemperature(dp, newValue);
		}

        protected override double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerValues, string context)
        {
            IConnection prevConnection = connection.DependsOn?.FirstOrDefault();
			Flow inputFlow = prevConnection == null ? null : LorsaRa.Physics.Flows.Connections.Helper.GetFlow(prevConnection.Input, context);
            // Without an upstream input flow the unit adds no change.
            if (inputFlow == null)
                return 0.0;

            double thermalCapacity = flow.Value<double>(Flows.Helper.ThermalCapacityProperty);
            double airDensity = flow.Value<double>(Flows.Helper.AirDensityProperty);
            double deState = DirectEvaporationState(connection, context);

            var characteristicData = Characteristic.VolumeFlowToTemperatureGradient(deState, flow, inputFlow);
            // With no characteristic data, the unit stops the upstream volume flow, reports zero
            // power and returns NaN rather than 0.
            if (characteristicData == null)
            {
	            Flows.Helper.SetVolumeFlow(inputFlow, 0.0);

	            if (ownerValues != null)
	            {
		            ownerValues.Add(new PropertyValue("ImmediateInputPower", 0.0));
		            ownerValues.Add(new PropertyValue("PerceptiblePower", 0.0));
				}

                return double.NaN;
            }

            double resultTemperature = Flows.Helper.Temperature(flow);
            double power = characteristicData.ImmediatePower;
			double resultGradient = characteristicData.TemperatureGradient;

			if (flow.Contains("RequestedOutputTemperature"))
			{
				double desired = (double)flow["RequestedOutputTemperature"];
				bool resolved = false;
				// For a cooling request, the gradient is trimmed only when the full gradient would
				// pass the target. For example, with air at 303.15 K, a full gradient of -8 and a
				// desired 299.15 K, 299.15 > 295.15, so the gradient becomes -4. Wet cooling here
				// uses 278.15 K, not the 282.15 K in SetValue. Without an hx diagram the full
				// gradient stays.
				if (deState < 0 && desired < resultTemperature)
				{
					if (desired > characteristicData.TemperatureGradient + resultTemperature)
					{
						GraphHxDiagram hxDiagram = Provider.Instance.Diagrams?.OfType<GraphHxDiagram>().FirstOrDefault();
						if (hxDiagram != null)
						{
							double relativeHumidity = flow.RelativeHumidity();
							double startEnthalpy = hxDiagram.ComputeEnthalpy(resultTemperature, relativeHumidity);
							double outputHumidity = hxDiagram.ComputeHumidityWetCooling(resultTemperature, desired - resultTemperature, relativeHumidity, 278.15);
							double outputEnthalpy = hxDiagram.ComputeEnthalpy(desired, outputHumidity);

							power = Helper.ComputeCoolingPower(flow.VolumeFlow(), thermalCapacity, airDensity, startEnthalpy, outputEnthalpy);
							double d = Flows.Helper.Temperature(LorsaRa.Physics.Flows.Connections.Helper.GetFlow(prevConnection.Input, context));
							resultGradient = desired - resultTemperature;
						}
					}
					resolved = true;
				}
				else if (deState > 0 && desired > resultTemperature)
				{
					// A heating request works the same way: with air at 283.15 K, a full gradient
					// of +6 and a desired 286.15 K, 286.15 < 289.15, so the gradient is +3. Power
					// is taken as a magnitude.
					if (desired < characteristicData.TemperatureGradient + resultTemperature)
					{
						GraphHxDiagram hxDiagram = Provider.Instance.Diagrams?.OfType<GraphHxDiagram>().FirstOrDefault();
						if (hxDiagram != null)
						{
							double relativeHumidity = flow.RelativeHumidity();
							double startEnthalpy = hxDiagram.ComputeEnthalpy(resultTemperature, relativeHumidity);
							double outputHumidity = hxDiagram.ComputeHumidityHeating(resultTemperature, desired - resultTemperature, relativeHumidity);
							double outputEnthalpy = hxDiagram.ComputeEnthalpy(desired, outputHumidity);

							power = System.Math.Abs(Helper.ComputeCoolingPower(flow.VolumeFlow(), thermalCapacity, airDensity, startEnthalpy, outputEnthalpy));
							double d = Flows.Helper.Temperature(LorsaRa.Physics.Flows.Connections.Helper.GetFlow(prevConnection.Input, context));
							resultGradient = desired - resultTemperature;
						}
					}
					resolved = true;
				}
				// If the state sign and the requested direction disagree, or the state is 0, there
				// is no change and no power.
				if (!resolved)
				{
					resultGradient = 0;
					power = 0;
				}
			}

			if (ownerValues != null)
            {
                ownerValues.Add(new PropertyValue("ImmediateInputPower", power));
                // Perceptible power is reported as a magnitude for both cooling and heating.
                double pPower = System.Math.Abs(Helper.ComputePerceptibleCoolingPower(flow.VolumeFlow(), thermalCapacity, airDensity, Flows.Helper.Temperature(flow), Flows.Helper.Temperature(flow) + resultGradient));
				ownerValues.Add(new PropertyValue("PerceptiblePower", System.Math.Abs(pPower)));
            }

            return resultGradient;
        }
    }
}
