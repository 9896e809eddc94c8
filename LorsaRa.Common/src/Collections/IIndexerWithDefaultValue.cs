namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents an indexer to access a value by index. It allows to specify what to return if that value is undefined.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public interface IIndexerWithDefaultValue<TIndex, TValue>
    {
        /// <summary>
        /// Gets the value at the specified index. Returns 'defaultValue' if not present.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <param name="defaultValue">The default value to return if the index is undefined.</param>
        /// <returns>The item.</returns>
        TValue this[TIndex index, TValue defaultValue] { get; }
    }

    /// <summary>
    /// Represents an indexer to access a value by index. It allows to specify what to return if that value is undefined.
    /// </summary>
    /// <typeparam name="TIndex">The type of the index.</typeparam>
    public interface IIndexerWithDefaultValue<TIndex>
    {
        /// <summary>
        /// Gets the value at the specified index. Returns 'defaultValue' if not present.
        /// </summary>
        /// <param name="index">The item's index.</param>
        /// <param name="defaultValue">The default value to return if the index is undefined.</param>
        /// <returns>The item.</returns>
        object this[TIndex index, object defaultValue] { get; }
    }
}
