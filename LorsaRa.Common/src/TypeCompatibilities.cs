namespace LorsaRa.Common
{
    /// <summary>
    /// Degrees of compatibility between types.
    /// </summary>
    public enum TypeCompatibilities : byte
    {
        None = 0,
        Derived = 1,
        /// <summary>
        /// Ordered by strength, so a higher value means a closer match between types.
        /// </summary>
        Exact = 2
    }
}
