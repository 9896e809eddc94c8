using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows
{
    public static partial class Helper
    {
        public static Flow GetFlow(IConnectionPort port, IContext<string> context) => port.GetFlow(context.Id);

        public static void SetFlow(IConnectionPort port, Flow flow, IContext<string> context) => port.SetFlow(flow, context.Id);

        /// <summary>
        /// Enthalpy carried by the flow per second, in W: mass flow of the moist air times its
        /// specific enthalpy.
        /// </summary>
        public static double EnthalpyOfMoistAirFlow(Flow flow)
        {
            double temperature = flow.Temperature();
            double relativeHumidity = flow.RelativeHumidity();
            double pressure = flow.AtmosphericPressure();
            double humidityRatio = HumidityRatioOfMoistAir(relativeHumidity, pressure, temperature);
            double massFlow = flow.VolumeFlow() * DensityOfMoistAir(temperature, pressure, relativeHumidity);
            return massFlow * EnthalpyOf1kgMoistAir(temperature, humidityRatio, pressure);
        }

        /// <summary>
        /// Heats (or cools without condensing) the flow to the temperature at an unchanged humidity
        /// ratio and mass flow; energy is the enthalpy flow added, in W.
        /// </summary>
        public static Flow HeatingToTemperature(Flow flow, double toTemperature, out double energy)
        {
            double temperature = flow.Temperature();
            double relativeHumidity = flow.RelativeHumidity();
            double pressure = flow.AtmosphericPressure();
            double humidityRatio = HumidityRatioOfMoistAir(relativeHumidity, pressure, temperature);
            double massFlow = flow.VolumeFlow() * DensityOfMoistAir(temperature, pressure, relativeHumidity);

            var result = flow.Clone() as Flow;
            double newRelativeHumidity = RelativeHumidity(toTemperature, humidityRatio, pressure);
            result.SetTemperature(toTemperature);
            result.SetRelativeHumidity(newRelativeHumidity);
            result.SetVolumeFlow(massFlow / DensityOfMoistAir(toTemperature, pressure, newRelativeHumidity));

            energy = EnergyDifferenceBetweenFlows(flow, result);
            return result;
        }
    }
}
