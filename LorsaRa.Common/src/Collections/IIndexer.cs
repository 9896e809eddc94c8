namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents a behavior for an indexer of a value of type <typeparamref name="TValue"/>.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public interface IIndexer<TIndex, TValue>
    {
        /// <summary>
        /// Gets the value at the specified index.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <returns>The item.</returns>
        TValue this[TIndex index] { get; }
    }

    /// <summary>
    /// Represents a behavior for an indexer of a value of type <see cref="object"/>.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    public interface IIndexer<TIndex>
    {
        /// <summary>
        /// Gets the value at the specified index.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <returns>The item.</returns>
        object this[TIndex index] { get; }
    }
}
