/*
 * Declares a TNew list that also exposes a list of TOriginal items.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    public interface IListView<TNew, TOriginal> : IList<TNew>
    {
        IList<TOriginal> List { get; }
    }
}
