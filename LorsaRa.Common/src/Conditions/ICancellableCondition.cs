using System.Threading;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Represents an object that can be requested to be cancelled. So, IsSatisfied can be cut short.
    /// </summary>
    /// <typeparam name="T">The type of the item to compare.</typeparam>
    public interface ICancellableCondition<T> : ICondition<T>
    {
        /// <summary>
        /// Compares the specified item to the condition(s).
        /// </summary>
        /// <param name="item">The item to compare.</param>
        /// <param name="cancellationToken">A Cancellation request for this comparison to stop if too expensive.</param>
        /// <returns>'True' if satisfies all the conditions; 'false' if not or cancellation requested.</returns>
        bool IsSatisfied(T item, CancellationToken cancellationToken);
    }
}
