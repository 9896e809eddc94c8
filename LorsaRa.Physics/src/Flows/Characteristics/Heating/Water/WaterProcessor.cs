/*
 * Applies a per-context temperature gradient to water passing a coil. The result flow's
 * temperature becomes the input temperature plus the gradient returned by
 * TemperatureGradient(context), which AirProcessor sets.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Heating.Water
{
    public class WaterProcessor : DynamicProperties, IFlowProcessor
    {
        public bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerValues, string context)
        {
            double oldTemperature = GetValue(flow);
            double temperature = oldTemperature;

            // An unknown input temperature leaves the result untouched and counts as success.
            if (double.IsNaN(oldTemperature))
            {
                return true;
            }

            double temperatureGradient = this.TemperatureGradient(context);

            // A zero gradient writes nothing. Otherwise the call fails only when the new
            // temperature is NaN.
            if (temperatureGradient != 0)
            {
                temperature += temperatureGradient;
                SetValue(result, oldTemperature, temperature);
                return !double.IsNaN(temperature);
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
