/*
 * Declares the contract for a water heating characteristic, which takes a state and the air and
 * water input flows and returns an ICharacteristicData bundle of gradients, water volume flow and
 * power.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
namespace LorsaRa.Physics.Flows.Characteristics.Heating.Water
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        /// <summary>
        /// Callers that omit waterTemperatureGradient pass double.NaN.
        /// </summary>
        ICharacteristicData VolumeFlowToTemperatureGradient(double state, Flow airInput, Flow waterInput, double waterTemperatureGradient = double.NaN);
    }

    public interface ICharacteristicData
    {
        double TemperatureGradient { get; }
        double WaterTempeartureGradient { get; }
        double WaterVolumeFlow { get; }
        double ImmediatePower { get; }
        double WaterPressureGradient { get; }
    }
}
