/*
 * Extends IList<T> with moving an item from one index to another.
 */
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
  public interface IMoveItemList<T>: IList<T>
  {
    #region Methods

    void Move(int oldIndex, int newIndex);

    #endregion
  }
}
