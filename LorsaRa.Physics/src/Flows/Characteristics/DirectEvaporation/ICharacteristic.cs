/*
 * Declares a direct evaporation characteristic that maps a state and the air and liquid input
 * flows to a bundle holding only a temperature gradient and an immediate power.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
namespace LorsaRa.Physics.Flows.Characteristics.DirectEvaporation
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        ICharacteristicData VolumeFlowToTemperatureGradient(double state, Flow airInputFlow, Flow liquidInputFlow);
    }

    public interface ICharacteristicData
    {
        double TemperatureGradient { get; }
        double ImmediatePower { get; }
    }
}
