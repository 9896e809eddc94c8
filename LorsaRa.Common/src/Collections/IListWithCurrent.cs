/*
 * A list of T that also tracks a current item and its index.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    public interface IListWithCurrent<T> : IList<T>
    {
        T Current { get; set; }
        int CurrentIndex { get; set; }
    }
}
