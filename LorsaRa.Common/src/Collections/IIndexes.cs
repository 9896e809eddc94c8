using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents a behavior for an indexer of values.
    /// </summary>
    public interface IIndexes : IEnumerable<int>, ICloneable, IEquatable<IIndexes>
    {
        /// <summary>
        /// Gets the values from the source list according to the items in this object.
        /// </summary>
        /// <typeparam name="T">The type of the items of the list.</typeparam>
        /// <param name="source">The source list to get the values from.</param>
        /// <returns>The enumerable that contains the values.</returns>
        IEnumerable<T> GetValues<T>(IList<T> source);

        /// <summary>
        /// Gets the values from the source list according to the items in this object,
        /// and copies them on the target list.
        /// </summary>
        /// <typeparam name="T">The type of the items of the list.</typeparam>
        /// <param name="source">The source list to get the values from.</param>
        /// <param name="target">The target list to get the values to.</param>
        void GetValues<T>(IList<T> source, IList<T> target);

        /// <summary>
        /// Replaces the old index by the new one, if it exists.
        /// </summary>
        /// <param name="oldIndex">The old index.</param>
        /// <param name="newIndex">The new index.</param>
        /// <returns>'True' if replaced; 'false' if the old index was not found.</returns>
        bool Replace(int oldIndex, int newIndex);

        /// <summary>
        /// Gets the amount of indexes.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets the index at the specified position.
        /// </summary>
        /// <param name="index">The index's index.</param>
        /// <returns></returns>
        int this[int index] { get; set; }

        /// <summary>
        /// Appends the indexes to a byte list; the format is left to implementers.
        /// </summary>
        void AddBytes(List<byte> bytes);
    }
}
