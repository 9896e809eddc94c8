namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Represents a complex condition that can contains another condition.
    /// </summary>
    /// <typeparam name="T">Generic object to use with this condition.</typeparam>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public interface IConditionWithCondition<T, I> : ICondition<T>, IConditionWithCondition
    {
        /// <summary>
        /// Gets or sets the condition to compare if this matches.
        /// </summary>
        new ICondition<I> Condition { get; set; }
    }

    /// <summary>
    /// Represents a complex condition that can contains another condition.
    /// </summary>
    public interface IConditionWithCondition : ICondition
    {
        /// <summary>
        /// Gets or sets the condition to compare if this matches.
        /// </summary>
        ICondition Condition
        {
            // The getter exposes the inner condition without its item type, for code that only
            // knows the non-generic interface.
            get;
            set;
        }
    }
}
