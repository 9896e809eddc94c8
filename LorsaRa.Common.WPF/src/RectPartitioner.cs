namespace LorsaRa.Common.WPF
{
  #region Using Directives

  using LorsaRa.Common.Events;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;

  #endregion

  /// <summary>
  /// Represents a class for partitioning <see cref="Rect"/>s.
  /// </summary>
  public abstract class RectPartitioner : IRectPartitioner
  {
    #region Methods & Properties
    #region Partition()

    /// <summary>
    /// Partitions the specified region.
    /// </summary>
    /// <param name="region">The region to partition.</param>
    /// <returns>
    /// An enumeration of rectangles which represent the partitioned regions.
    /// </returns>
    public IEnumerable<Rect> Partition(Rect region)
    {
      // A region without area gives null, not an empty enumeration, and callers must check for it.
      if (!Helper.HasArea(region))
      {
        return null;
      }
      return this.DoPartition(region);
    }

    /// <summary>
    /// Does the partition.
    /// </summary>
    /// <param name="region">The region.</param>
    /// <returns>The partitioned regions.</returns>
    protected abstract IEnumerable<Rect> DoPartition(Rect region);
    #endregion

    #region Transform()
    /// <summary>
    /// Transforms the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The transformed item.</returns>
    public virtual Rect Transform(Rect item)
    {
      // The default transform maps an item to the bounds of its partitions.
      return Helper.PartitionsBounds(this, item);
    }
    #endregion

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="oldValue">The old value.</param>
    protected virtual void OnPropertyChanged(string propertyName, object newValue, object oldValue)
    {
      if (null != this.PropertyChanged)
      {
        // Uses the library's own event args, which carry the old and new values along with the
        // name.
        this.PropertyChanged(this, new LorsaRa.Common.Events.PropertyChangedEventArgs(propertyName, newValue, oldValue));
      }
    }
    #endregion
    #endregion
  }
}
