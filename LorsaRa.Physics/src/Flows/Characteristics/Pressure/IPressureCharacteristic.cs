/*
 * Declares pressure characteristics whose base maps a state and a Flow to a pressure gradient and
 * exposes IsActive, with two refinements keyed on flow speed or volume flow.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        bool IsActive { get; }
        double FlowToPressureGradient(double state, Flow flow);
    }

    public interface IFlowSpeedDependantCharacteristic : ICharacteristic
    {
        
        double FlowSpeedToPressureGradient(double state, double flowSpeed);
    }

    /// <summary>
    /// Unlike the flow speed variant, this one also exposes a Domain of double values.
    /// </summary>
    public interface IVolumeFlowDependantCharacteristic : ICharacteristic
    {
        IContainment<double> Domain { get; }

        double VolumeFlowToPressureGradient(double state, double volumeFlow);
    }
}
