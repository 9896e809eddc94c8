using System.Threading;


namespace LorsaRa.Common.Collections.Virtualization
{
    /// <summary>
    /// Supplies items to a virtualized collection on demand; each fetch takes a cancellation token
    /// so slow loads can stop.
    /// </summary>
    public interface IItemsProvider<T>
    {
        /// <summary>
        /// Gets a total number of items available.
        /// </summary>
        int GetCount(CancellationToken cancellationTokenSource);

        /// <summary>
        /// Gets the default item.
        /// </summary>
        T GetDefaultItem(CancellationToken cancellationTokenSource);

        /// <summary>
        /// Requests a range of items.
        /// </summary>
        T[] GetRange(int startIndex, int count, CancellationToken cancellationTokenSource);

        /// <summary>
        /// Requests a single item
        /// </summary>
        T GetItem(int index, CancellationToken cancellationTokenSource);

        /// <summary>
        /// Should free all resources and cancel any loading in progress.
        /// </summary>
        void Invalidate();
    }
}
