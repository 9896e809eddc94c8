/*
 * Applies an electric heater's temperature rise to an air flow. GetDifference reads the
 * per-context heating state from the connection, which defaults to 1.0, and asks the
 * characteristic for the gradient. SetValue updates humidity for heating, then writes the new
 * temperature.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Math.Functions;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Heating.Electric
{
    public class Processor : FlowPropertyProcessor<ICharacteristic>
    {
        public static readonly DynamicProperty ElectricHeatingStateProperty = DynamicProperty.Register<double>(
            "ElectricHeatingState", 1.0);

        public Processor(ICharacteristic characteristic)
            : base(characteristic)
        {
        }

        public static double GetElectricHeatingState(IConnection connection, string context)
        {
            return connection.Value<double>(ElectricHeatingStateProperty.ForContext(context));
        }

        public static void SetElectricHeatingState(IConnection connection, string context, object state)
        {
            // The state is stored exactly as given, as an object, without conversion here.
            connection.SetValue(ElectricHeatingStateProperty.ForContext(context), state);
        }
        
        protected override double GetValue(Flow flow)
        {
            return flow.Value<double>(Flows.Helper.TemperatureProperty);
        }

        protected override void SetValue(Flow flow, double oldValue, double newValue)
        {
            var dp = flow.DP;

            // Humidity is updated from the old and new temperatures before the temperature itself
            // changes.
            Helper.UpdateHumidityHeating(dp, oldValue, newValue);

            Flows.Helper.SetTemperatureFast(dp, newValue);
        }

        protected override double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerValues, string context)
        {
            double state = GetElectricHeatingState(connection, context);

            return Characteristic.FlowToTemperatureGradient(state, flow);
        }
    }
}
