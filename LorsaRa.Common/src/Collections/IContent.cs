using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Generic interface representing an object that contains a collection of content objects.
    /// </summary>
    /// <typeparam name="T">The type of the content objects.</typeparam>
    public interface IContent<T>
    {
        /// <summary>
        /// Gets the content.
        /// </summary>
        IEnumerable<T> Content { get; }
    }

    /// <summary>
    /// Generic interface representing an object that contains a collection of content objects.
    /// Allows reading and writing of the content data.
    /// </summary>
    /// <typeparam name="T">The type of the content objects.</typeparam>
    public interface IContentWritable<T> : IContent<T>
    {
        /// <summary>
        /// Gets the content.
        /// </summary>
        new IList<T> Content { get; }
    }
}
