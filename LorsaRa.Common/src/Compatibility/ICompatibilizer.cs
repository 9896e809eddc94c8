namespace LorsaRa.Common.Compatibility
{
    /// <summary>
    /// Represents a compatibility check for objects of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the object to check.</typeparam>
    public interface ICompatibilizer<T>
    {
        /// <summary>
        /// Checks if two objects are compatible.
        /// </summary>
        /// <param name="first">The first object.</param>
        /// <param name="second">The second object.</param>
        /// <returns>Wether they are compatible or not.</returns>
        bool AreCompatible(T first, T second);
    }
}
