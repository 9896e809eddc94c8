namespace LorsaRa.Common
{
    /// <summary>
    /// Interface for a data source with support for closing.
    /// </summary>
    /// <seealso cref="LorsaRa.Common.IDataSource" />
    public interface IDataSourceClosable : IDataSource
    {
        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        bool HasChanges{ get; }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
    }
}
