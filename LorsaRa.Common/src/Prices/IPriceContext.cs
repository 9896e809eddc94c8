using System;

namespace LorsaRa.Common.Prices
{
    /// <summary>
    /// Contextual object of type IPrice that may contain additional data like security, shop, client... to differentiate this IPrice from others.
    /// </summary>
    public interface IPriceContext : IId<Guid>
    {
        /// <summary>
        /// The currency that tells this price context apart.
        /// </summary>
        ICurrency Currency { get; }
        IPriceType Type { get; }
    }
}
