namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents a behavior for a writable indexer of a value of type <typeparamref name="TValue"/>.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public interface IIndexerWritable<TIndex, TValue> : IIndexer<TIndex, TValue>
    {
        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <returns>The item.</returns>
        new TValue this[TIndex index] { get; set; }
    }

    /// <summary>
    /// Represents a behavior for a writable indexer of a value of type <see cref="object"/>.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    public interface IIndexerWritable<TIndex> : IIndexer<TIndex>
    {
        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <returns>The item.</returns>
        new object this[TIndex index] { get; set; }
    }
}
