using ACol = LorsaRa.Common.Collections;

namespace LorsaRa.Common.Conditions
{   
    /// <summary>
    /// Represents a group condition that contains multiple condition which can be compared with a logical operation.
    /// </summary>
    /// <typeparam name="T">The type of the item in the conditions.</typeparam>
    public interface IConditionGroup<T> : ICondition<T>, ACol.IChildren<ICondition<T>>
    {
        /// <summary>
        /// Gets the logical operation this condition uses to compare the internal conditions.
        /// </summary>
        LogicalMultaryOperators Operation { get; }
    }

    /// <summary>
    /// Represents a group condition that contains multiple condition which can be compared with a logical operation.
    /// </summary>
    public interface IConditionGroupWritable<T> : IConditionGroup<T>, ACol.IChildrenWritable<ICondition<T>>
    {
        /// <summary>
        /// Sets or gets the logical operation this condition uses to compare the internal conditions.
        /// </summary>
        new LogicalMultaryOperators Operation { get; set; }
    }
}
