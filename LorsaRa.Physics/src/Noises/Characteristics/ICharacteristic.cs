/*
 * Declares a noise characteristic that yields the Noise data for a given state and carries a tag
 * naming the noise direction.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Physics.Noises.Characteristics
{
    public interface ICharacteristic : Flows.Characteristics.ICharacteristic, IValidStates<double>, INameDescription, IHaveAvailableProperties
    {      
     
        string NoiseDirectionTag { get; }

        Noise AcousticData(double state);
    }
}
