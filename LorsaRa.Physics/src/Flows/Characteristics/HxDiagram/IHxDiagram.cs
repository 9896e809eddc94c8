/*
 * Declares humid-air calculations at the AtmosphericPressure given in pascals: the resulting
 * humidity after heating, wet cooling or dry cooling, and the enthalpy at a given temperature and
 * relative humidity.
 */
namespace LorsaRa.Physics.Flows.Characteristics.HxDiagram
{
    public interface IHxDiagram
    {
        /// <summary>
        /// Barometric pressure Pa
        /// </summary>
        double AtmosphericPressure { get; }

        // WetHeating
        double ComputeHumidityHeating(double temperature, double temperatureGradient, double relativeHumidity);

        // WetCooling
        double ComputeHumidityWetCooling(double temperature, double temperatureGradient, double relativeHumidity, double temperatureOfCasing);

        // DryCooling
        double ComputeHumidityDryCooling(double temperature, double temperatureGradient, double relativeHumidity);

        // Enthalpy
        double ComputeEnthalpy(double temperature, double relativeHumidity);



    }




}
