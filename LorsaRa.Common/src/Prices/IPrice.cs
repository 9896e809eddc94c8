using LorsaRa.Common.Events;

namespace LorsaRa.Common.Prices
{
    /// <summary>
    /// Price that can notify of changes and that matches to a context.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Type")]
    public interface IPrice : IValueWritable<decimal>
    {
        /// <summary>
        /// Gets the currency for this price.
        /// </summary>
        ICurrency Currency { get; }

        /// <summary>
        /// Gets the type of this price.
        /// </summary>
        IPriceType Type { get; }
    }
}
