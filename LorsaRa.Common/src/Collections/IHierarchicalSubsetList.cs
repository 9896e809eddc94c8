/*
 * Combines a subset range over T items with a list of objects whose entries may themselves be
 * subset lists. Per-index methods report whether an entry is such a list, and give its T count and
 * its start and end indexes.
 */
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
  public interface IHierarchicalSubsetList<T>: ISubsetListBase<T>, IList<object>, ICollection<object>, IEnumerable<object>, IEnumerable
  {
    #region Properties

    IList<object> List { get; }

    #endregion

    #region Methods

    bool IsItemSubsetList(int index);
    ISubsetListBase<T> GetItemSubsetList(int index);
    int GetItemTCount(int index);
    int GetItemTStartIndex(int index);
    int GetItemTEndIndex(int index);

    #endregion
  }
}
