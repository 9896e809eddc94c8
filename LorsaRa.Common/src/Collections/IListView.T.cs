/*
 * Shorthand for IListView<T, T> that also requires ICloneable.
 */
using System;

namespace LorsaRa.Common.Collections
{
    public interface IListView<T> : IListView<T, T>, ICloneable
    {
    }
}
