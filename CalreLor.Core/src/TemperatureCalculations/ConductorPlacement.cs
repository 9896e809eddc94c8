namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Installation method codes. The names are reference method letters, where A is a thermally
    /// insulated wall, B is conduit, C is wall mounted and D is buried. The digit 1 marks single
    /// conductors or pipes, and 2 marks multi-core cables or direct burial.
    /// </summary>
    public enum ConductorPlacement
    {
        /// <summary>
        /// Isolated conductor in conduit/raceway in thermally insulated wall with ...
        /// </summary>
        A1,

        /// <summary>
        /// Multi-core cable in conduit/raceway in thermally insulated wall with...
        /// </summary>
        A2,

        /// <summary>
        /// Isolated conductor in conduit/raceway
        /// </summary>
        B1,

        /// <summary>
        /// Multi-core cable in conduit/raceway
        /// </summary>
        B2,

        /// <summary>
        /// Multi-core cables directly mounted on a wall (including perforated bridges/cable ladders) in a minimal distance from the wall of 0,3D
        /// </summary>
        C,

        /// <summary>
        /// Multi-core cables in buried thermal pipes
        /// </summary>
        D1,

        /// <summary>
        /// Multi-core cables buried directly in the soil (ground)
        /// </summary>
        D2
    }

}
