namespace LorsaRa.Physics.Noises
{
    /// <summary>
    /// Each value is the number of sphere parts, so the noise spreads over 1/value of a full
    /// sphere.
    /// </summary>
    public enum DirectionalFactor
    {
        /// <summary>
        /// Half of sphere with radius at defined distance
        /// </summary>
        HalfSphere = 2,

        /// <summary>
        /// Quarter of sphere with radius at defined distance
        /// </summary>
        QuarterSphere = 4,

        /// <summary>
        /// Eighth of sphere with radius at defined distance
        /// </summary>
        EighthSphere = 8
    }
}
