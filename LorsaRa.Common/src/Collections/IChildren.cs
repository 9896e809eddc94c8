using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Generic interface representing an object that contains a collection of children objects.
    /// </summary>
    /// <typeparam name="T">The type of the child objects.</typeparam>
    public interface IChildren<T>
    {
        /// <summary>
        /// Enumerates the child objects.
        /// </summary>
        IEnumerable<T> Children { get; }
    }

    /// <summary>
    /// Generic interface representing an object that contains a collection of children objects.
    /// Allows reading and writing of children data.
    /// </summary>
    /// <typeparam name="T">The type of the child objects.</typeparam>
    public interface IChildrenWritable<T> : IChildren<T>
    {
        /// <summary>
        /// Gets the child objects.
        /// </summary>
        new IList<T> Children { get; }
    }
}
