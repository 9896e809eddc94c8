using System;

namespace LorsaRa.Physics.Noises
{
    /// <summary>
    /// Acoustic - noise data at defined distance, directional factor, temperature, atmospheric pressure and weight filter
    /// </summary>
    public interface INoise : ICloneable
    {
        /// <summary>
        /// The noise values are only meaningful together with the filter named by WeightFilter.
        /// </summary>
        AcousticData AcousticData { get; }
        WeightFilter WeightFilter { get; }
        /// <summary>
        /// Noise power through all octave bands
        /// </summary>
        double TotalNoisePower { get; }
    }
}
