using System;
using ACol = LorsaRa.Common.Collections;

namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Generic set of containments that is combined together in a group with a logical operation.
    /// </summary>
    /// <typeparam name="T">Type of the items to test containment.</typeparam>
    public interface IContainmentGroup<T> : IContainment<T>, ACol.IChildren<IContainment<T>>, ICloneable
    {
        /// <summary>
        /// Gets the logical operation that all the containments use to test containment.
        /// </summary>
        LogicalMultaryOperators Operation { get; }
    }
}
