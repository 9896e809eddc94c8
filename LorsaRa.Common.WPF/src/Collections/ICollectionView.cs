using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common.WPF.Collections
{
    /// <summary>
    /// A collection view whose items are all of type T.
    /// </summary>
    public interface ICollectionView<T> : ICollectionView, IEnumerable<T>
    {
    }
}
