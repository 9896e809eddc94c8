using LorsaRa.Common.Factories;
using ACol = LorsaRa.Common.Collections;
using ACont = LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Represents a condition group with contextual conditions.
    /// A context requires an additional parameter indicating how to compare to the condition.
    /// </summary>
    /// <typeparam name="T">The type of the item in the condition group.</typeparam>
    /// <typeparam name="C">The type of the context.</typeparam>
    public interface IContextualCondition<T, C> : IConditionGroup<T>, ACol.IChildren<ICondition<T>>, ACont.IHaveContextsWritable<C>
    {
        /// <summary>
        /// Gets or sets the condition factory to create the conditions for each context.
        /// </summary>
        IFactory<ICondition<T>> ConditionFactory { get; set; }
    }
}
