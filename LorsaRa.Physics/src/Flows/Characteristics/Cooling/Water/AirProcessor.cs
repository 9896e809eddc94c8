/*
 * Computes the air-side temperature change of a water-cooled coil and feeds the results back to
 * the water circuit. GetDifference finds the upstream water connection and its WaterProcessor and
 * asks the characteristic for the coil data. It can trim the cooling to a requested outlet
 * temperature, then writes the water volume flow or water temperature gradient, and the pressure
 * gradient, back to that connection and processor. SetValue applies the gradient to the air flow
 * using the casing temperature left by the latest GetDifference call.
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

namespace LorsaRa.Physics.Flows.Characteristics.Cooling.Water
{
    public class AirProcessor : FlowPropertyProcessor<ICharacteristic>
    {
        /// <summary>
        /// Per-context coil state read from the connection. The default 1.0 applies until it is
        /// set, and 0 makes GetDifference return no change.
        /// </summary>
        public readonly static DynamicProperty WaterCoolingStateProperty = DynamicProperty.Register<double>("WaterCoolingState", 1.0);

        /// <summary>
        /// Mean water temperature from the last GetDifference call that got characteristic data. It
        /// is shared by every context of this instance and is 0 before that call.
        /// </summary>
        private double _temperatureOfCasing;
        
        public AirProcessor(ICharacteristic characteristic)
			:base(characteristic)
        {
        }

        public static double WaterCoolingState(IHaveDynamicProperties item, string context)
        {
            return item.Value<double>(WaterCoolingStateProperty.ForContext(context));
        }

        public static void SetWaterCoolingState(IHaveDynamicProperties item, string context, double state)
        {
            item.SetValue(WaterCoolingStateProperty.ForContext(context), state);
        }

        protected override double GetValue(Flow flow)
        {
            return flow.Value<double>(Flows.Helper.TemperatureProperty);
        }

		protected override void SetValue(Flow flow, double oldValue, double newValue)
		{
			var dp = flow.DP;
			// Humidity is updated for wet cooling against the stored casing temperature before the
			// new temperature is written.
			Helper.UpdateHumidityWetCooling(dp, oldValue, newValue, _temperatureOfCasing);
			Flows.Helper.SetTemperature(dp, newValue);
		}

		protected override double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerValues, string context)
        {
			// The water side is the first connection this one depends on. Without it, or without a
			// flow for the context, the coil has no effect.
			IConnection prevConnection = connection.DependsOn?.FirstOrDefault();
			Flow inputFlow = prevConnection?.Input?.GetFlow(context);
            if (inputFlow == null)
                return 0.0;

            double state = WaterCoolingState(connection, context);
            if (state == 0)
                return 0.0;

            // The upstream connection must carry a WaterProcessor, which holds the water
            // temperature gradient and the pressure gradient written below.
            WaterProcessor waterProcessor = LorsaRa.Physics.Flows.Connections.Helper.Processor<WaterProcessor>(prevConnection);
            if (waterProcessor == null)
                return 0.0;
            
            double waterTempGradient = double.NaN;
				
			// Flow before itself, it is probably not possible to compute water temperature gradient. Extract it from the water source.
			waterTempGradient = Helper.TemperatureGradient(waterProcessor, context);

            double thermalCapacity = flow.Value<double>(Flows.Helper.ThermalCapacityProperty);
			double airDensity = flow.Value<double>(Flows.Helper.AirDensityProperty);

			var characteristicData = Characteristic.VolumeFlowToTemperatureGradient(state, flow, inputFlow, waterTempGradient);

            // With no characteristic data, the coil reports zero power, stops the water flow on
            // the upstream input and clears its pressure gradient.
            if (characteristicData == null)
            {
                if( ownerValues != null)
                {
                    ownerValues.Add(new PropertyValue("ImmediateInputPower", 0.0));
                    ownerValues.Add(new PropertyValue("PerceptiblePower", 0.0));
				}

                Flows.Helper.SetVolumeFlow(inputFlow, 0.0);
                Helper.SetPressureGradient(waterProcessor, context, 0.0);
                return 0.0;
            }

            // Inlet water temperature plus half the water gradient; for example, an inlet of
            // 279.15 K with a gradient of 4 gives 281.15 K.
            _temperatureOfCasing = Flows.Helper.Temperature(inputFlow) + waterTempGradient / 2.0;

            double resultTemperature = Flows.Helper.Temperature(flow);
            double power = characteristicData.ImmediatePower;
            double waterVolumeFlow = characteristicData.WaterVolumeFlow;
            double resultGradient = characteristicData.TemperatureGradient;
            double waterPressureGradient = characteristicData.WaterPressureGradient;

            if (flow.Contains("RequestedOutputTemperature"))
            {
                double desired = (double)flow["RequestedOutputTemperature"];
                // When the requested outlet is below the inlet air and the full coil gradient
                // would overshoot, the hx diagram recomputes power from enthalpies and the
                // gradient becomes desired minus current. For example, with air at 303.15 K, a
                // full gradient of -10 and a desired 298.15 K, 298.15 > 293.15, so the gradient is
                // -5. A desired 288.15 K keeps -10. The pressure gradient keeps its characteristic
                // value.
                if (desired < resultTemperature)
                {
                    if (desired > characteristicData.TemperatureGradient + resultTemperature)
                    {
                        GraphHxDiagram hxDiagram = Provider.Instance.Diagrams?.OfType<GraphHxDiagram>().FirstOrDefault();
                        if (hxDiagram != null)
                        {
                            double relativeHumidity = flow.RelativeHumidity();
                            double startEnthalpy = hxDiagram.ComputeEnthalpy(resultTemperature, relativeHumidity);
                            double outputHumidity = hxDiagram.ComputeHumidityWetCooling(resultTemperature, desired - resultTemperature, relativeHumidity, _temperatureOfCasing);
                            double outputEnthalpy = hxDiagram.ComputeEnthalpy(desired, outputHumidity);

                            power = Helper.ComputeCoolingPower(flow.VolumeFlow(), thermalCapacity, airDensity, startEnthalpy, outputEnthalpy);

                            waterVolumeFlow = Helper.ComputeWaterVolumeFlow(power, waterTempGradient);
                            resultGradient = desired - resultTemperature;
                        }
                    }
                }
                else
                {
                    // A requested outlet at or above the inlet air needs no cooling, so water
                    // flow, power, pressure gradient and temperature gradient all drop to zero.
                    waterVolumeFlow = 0.0;
                    power = 0;
                    waterPressureGradient = 0;
                    resultGradient = 0;
                }
            }

            try
            {
                // Flow before itself, it is probably not possible to compute water temperature gradient. Extract it from the water source.
                if (double.IsNaN(waterTempGradient))
                    Helper.SetTemperatureGradient(waterProcessor, context, characteristicData.WaterTempeartureGradient);
                else
					Heating.Water.AirProcessor.SetVolumeFlow(context, prevConnection, waterVolumeFlow);
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown, and the finally block still reports power and
                // sets the pressure gradient.
                ApplicationLog.Instance.AddException(e);
            }
            finally
            {
                if (ownerValues != null)
                {
                    ownerValues.Add(new PropertyValue("ImmediateInputPower", power));
                    // Perceptible power uses the air temperature before and after resultGradient,
                    // whereas ImmediateInputPower may come from enthalpies.
                    double pPower = Helper.ComputePerceptibleCoolingPower(flow.VolumeFlow(), thermalCapacity, airDensity, Flows.Helper.Temperature(flow), Flows.Helper.Temperature(flow) + resultGradient);
                    ownerValues.Add(new PropertyValue("PerceptiblePower", pPower));
                }

                Helper.SetPressureGradient(waterProcessor, context, waterPressureGradient);
			}

            return resultGradient;
        }
    }
}
