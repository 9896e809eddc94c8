using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Represents a condition.
    /// </summary>
    public interface ICondition : ISerializable, IName, ICloneable
    {
        /// <summary>
        /// Clears all the conditions that may exist.
        /// </summary>
        void Clear();

        /// <summary>
        /// Compares the specified item to the condition(s).
        /// </summary>
        /// <param name="item">The item to compare.</param>
        /// <returns>'True' if satisfies all the conditions; 'false' if not.</returns>
        bool IsSatisfied(object item);

        /// <summary>
        /// Returns if this condition is such that is always satisfied.
        /// </summary>
        /// <returns><b>True</b> if always satisfied; <b>false</b> otherwise.</returns>
        bool IsAlwaysSatisfied();
    }

    /// <summary>
    /// Represents a condition.
    /// </summary>
    /// <typeparam name="T">The type of the item to compare.</typeparam>
    public interface ICondition<T> : ICondition
    {
        /// <summary>
        /// Compares the specified item to the condition(s).
        /// </summary>
        /// <param name="item">The item to compare.</param>
        /// <returns>'True' if satisfies all the conditions; 'false' if not.</returns>
        bool IsSatisfied(T item);
    }
}
