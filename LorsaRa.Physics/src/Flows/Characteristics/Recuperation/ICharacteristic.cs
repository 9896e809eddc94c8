/*
 * Declares two recuperation contracts: one computes a heat recovery step between inlet and outlet
 * flows, and the other yields an effectivity function from a state and the two input flows.
 */
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common;
using LorsaRa.Math.Functions;
using LorsaRa.Physics.Flows.Connections;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        /// <summary>
        /// The outlet output flow is passed by ref, so the result is written into the caller's
        /// variable, and the bool is returned alongside it.
        /// </summary>
        bool Compute(Flow inletInputFlow, Flow outletInputFlow, Flow inletOutputFlow, ref Flow outletOutputFlow, double state, List<PropertyValue> ownerValues);
    }

    public interface IEffectivityCharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {
        /// <summary>
        /// Returns a function from double to double rather than a single value.
        /// </summary>
        IFunction1<double, double> VolumeFlowToEffectivity(double state, Flow inletInput, Flow exhaustInput);
    }
}
