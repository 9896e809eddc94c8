namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Represents a condition which has a condition inside, and that condition could be negated.
    /// </summary>
    /// <typeparam name="T">The type of the item being compared.</typeparam>
    public interface INegatableCondition<T> : IConditionWithCondition<T, T>
    {
        /// <summary>
        /// Gets or sets if this condition result is negated.
        /// </summary>
        bool IsNegated { get; set; }
    }
}
