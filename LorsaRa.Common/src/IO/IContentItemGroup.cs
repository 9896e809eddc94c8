/*
 * A content item that may hold child content items, exposed through Children.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.IO
{
    public interface IContentItemGroup<T> : IContentItem<T>
    {
        bool HasChildren { get; }
        IEnumerable<IContentItem<T>> Children { get; }
    }
}
