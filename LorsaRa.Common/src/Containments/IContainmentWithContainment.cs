namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Generic containment which is linked to another object of different type
    /// that must be taken into account when testing containment.
    /// </summary>
    /// <typeparam name="T">Type of the items to test containment.</typeparam>
    /// <typeparam name="V">Type of the items to test containment on the linked object.</typeparam>
    public interface IContainmentWithContainment<T, V> : IContainment<T>
    {
        /// <summary>
        /// Gets the containment the gets containment of a linked object.
        /// </summary>
        IContainment<V> Containment { get; }
    }
}
