using System;

namespace LorsaRa.Common.ServerTools
{
    /// <summary>
    /// Represents single discount that can be applied to price.
    /// </summary>
    public class Discount
    {
        /// <summary>
        /// Discount amount.
        /// </summary>
        public double Amount { get; }

        /// <summary>
        /// Is discount amount relative to full amount (percentile value)?
        /// </summary>
        public bool IsPercentageDiscount { get; }

        /// <summary>
        /// Reason for discount. Mainly for debugging purposes.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="amount">Discount amount.</param>
        /// <param name="isPercentageDiscount">Is discount amount relative (percentage)?</param>
        /// <param name="description">Discount description.</param>
        public Discount(double amount, bool isPercentageDiscount, string description)
        {
            // Zero and negative amounts are rejected for both kinds, so every discount lowers the
            // price.
            if (amount <= 0)
            {
                throw new ArgumentException("Discount amount has to be positive value.", nameof(amount));
            }

            // A percentage amount is a fraction of the full price: 0.15 means 15% and 1.0, the
            // largest allowed, means 100%. Absolute amounts have no upper limit.
            if (isPercentageDiscount && amount > 1.0)
            {
                throw new ArgumentException("Percentage discount can't have amount bigger than 1.0");
            }

            Amount = amount;
            IsPercentageDiscount = isPercentageDiscount;
            Description = description;
        }
    }
}
