using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
  /// <summary>
  /// Provide functionality for grouping a list of items
  /// </summary>
  public interface IListGroup: INotifyPropertyChanged
  {
    #region Properties

    /// <summary>
    /// Name, depth and items of one group in a grouped list.
    /// </summary>
    object Name { get; }
    bool IsTopLevel { get; }
    bool IsBottomLevel { get; }
    int Level { get; }
    int ItemCount { get; }
    IList Items { get; }

    #endregion
  }
}
