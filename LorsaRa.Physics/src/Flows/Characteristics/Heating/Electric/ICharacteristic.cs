/*
 * Declares an electric heating characteristic that maps a state and one flow directly to a
 * temperature gradient, returned as a plain double.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
namespace LorsaRa.Physics.Flows.Characteristics.Heating.Electric
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        double FlowToTemperatureGradient(double state, Flow flow);
    }
}
