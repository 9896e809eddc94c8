namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Represents a containment.
    /// </summary>
    /// <typeparam name="T">The type of the item to compare.</typeparam>
    public interface IContainment<T>
    {
        /// <summary>
        /// Indicates if the item is contained.
        /// </summary>
        /// <param name="item">The item to test for containment.</param>
        /// <returns>'True' if contained; 'false' otherwise.</returns>
        bool Contains(T item);
    }
}
