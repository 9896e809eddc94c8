using System;

namespace LorsaRa.Physics.Noises
{
    /// <summary>
    /// Describes an interface of noise data.
    /// </summary>
    public interface INoiseData : IComparable<NoiseData>
    {
        /// <summary>
        /// Bandwidth of the octave band these data belong to.
        /// </summary>
        double OctaveBandwidth { get; set; }
        /// <summary>
        /// Acoustic power within that band.
        /// </summary>
        double AcousticPower { get; set; }
    }
}
