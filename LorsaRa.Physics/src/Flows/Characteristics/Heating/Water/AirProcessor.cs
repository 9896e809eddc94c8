/*
 * Handles the air side of a water heating coil. It finds the water connection this connection
 * depends on, reads that connection's water temperature gradient, and asks the characteristic for
 * the air temperature change at the coil's state. The coil's state is kept per context as a
 * dynamic property on the connection. GetDifference also writes results back to the water side:
 * either the water temperature gradient or the water volume flow along the water route, plus the
 * pressure gradient. When ownerValues is given, it reports the immediate input power there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Heating.Water
{
    public class AirProcessor : FlowPropertyProcessor<ICharacteristic>
    {
        /// <summary>
        /// Registered as "WaterHeating" with a default of 1.0. ForContext keeps a separate value
        /// for each calculation context.
        /// </summary>
        public static readonly DynamicProperty WaterHeatingStateProperty = DynamicProperty.Register<double>("WaterHeating", 1.0, false, null, true);

        public AirProcessor(ICharacteristic characteristic) : base(characteristic)
        {
        }

        public static double WaterHeatingState(IHaveDynamicProperties item, string context)
        {
            return item.Value<double>(WaterHeatingStateProperty.ForContext(context));
        }

        public static void SetWaterHeatingStateState(IHaveDynamicProperties item, String context, double state)
		{
            item.SetValue(WaterHeatingStateProperty.ForContext(context), state);
        }

        protected override double GetValue(Flow flow)
        {
            return flow.Value<double>(Flows.Helper.TemperatureProperty);
        }

        /// <summary>
        /// Humidity is adjusted from the old and new temperatures, then the new temperature is
        /// stored in the flow's dynamic properties.
        /// </summary>
        protected override void SetValue(Flow flow, double oldValue, double newValue)
        {
            var dynProps = flow.DP;
            Helper.UpdateHumidityHeating(dynProps, oldValue, newValue);
            Flows.Helper.SetTemperature(dynProps, newValue);
        }

        /// <summary>
        /// The water connection is the first entry of DependsOn. Without a water flow in this
        /// context, or without a WaterProcessor, the air temperature is left unchanged (0).
        /// </summary>
        protected override double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerValues, string context)
        {
            var waterConnection = connection.DependsOn.First();
            var waterFlow = waterConnection.Input.GetFlow(context);
            if (waterFlow == null)
            {
                return 0;
            }

            var waterProcessor = waterConnection.Processor<WaterProcessor>();
            if (waterProcessor == null)
            {
                return 0;
            }

            double temperatureGradient = Double.NaN;

            // The value may be NaN, meaning the water-side gradient is not yet known and must come
            // from the characteristic.
            temperatureGradient = waterProcessor.TemperatureGradient(context);

            double state = WaterHeatingState(connection, context);

            var data = this.Characteristic.VolumeFlowToTemperatureGradient(state, flow, waterFlow, temperatureGradient);

            // When the characteristic gives no result, water flow and pressure gradient are set to
            // 0, zero power is reported, and NaN is returned.
            if (data == null)
            {
                waterFlow.SetVolumeFlowFast(0);
                waterProcessor.SetPressureGradientFast(context, 0);
                if (ownerValues != null)
                    ownerValues.Add(new PropertyValue("ImmediateInputPower", 0));
                return Double.NaN;
            }

            try
            {
                // An unknown water gradient is taken from the result. Otherwise the gradient is
                // fixed, and the result's water volume flow is pushed along the water route.
                if (Double.IsNaN(temperatureGradient))
                    waterProcessor.SetTemperatureGradient(context, data.WaterTempeartureGradient);
                else
                    SetVolumeFlow(context, waterConnection, data.WaterVolumeFlow);
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown. The finally block still reports power and
                // sets the pressure gradient.
                LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
            }
            finally
            {
                if (ownerValues != null)
                    ownerValues.Add(new PropertyValue("ImmediateInputPower", data.ImmediatePower));
                waterProcessor.SetPressureGradientFast(context, data.WaterPressureGradient);
            }
            return data.TemperatureGradient;
        }

        /// <summary>
        /// AnalyzeRoute must yield at least one start port and one end port. The same volume flow
        /// is set on the input and output flow of every connection between the first of each.
        /// </summary>
        internal static void SetVolumeFlow(string context, IConnection waterConnection, double volumeFlow)
        {
            var startPorts = new List<IConnectionPort>(1);
            var endPorts = new List<IConnectionPort>(1);
            waterConnection.AnalyzeRoute(startPorts, endPorts);
            foreach (var connection in startPorts[0].ConnectionsBetweenPorts(endPorts[0]))
            {
                connection.Input.GetFlow(context).SetVolumeFlowFast(volumeFlow);
                connection.Output.GetFlow(context).SetVolumeFlowFast(volumeFlow);
            }
        }
    }
}
