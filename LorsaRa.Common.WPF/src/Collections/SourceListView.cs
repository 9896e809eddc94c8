namespace LorsaRa.Common.WPF.Collections
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Collections;

  #endregion

  /// <summary>
  /// Implements a <see cref="ListView"/> for a <typeparamref name="T"/>.
  /// </summary>
  public abstract class SourceListView<T> : ListView, IEditableCollectionViewAddNewItem
  {
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceListView&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="source">The source to filter.</param>
    /// <param name="list">The list.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    public SourceListView(T source, IList list)
      : base (list)
    {
      // Checked after the base constructor has run, so an invalid list fails there first.
      ValidationHelper.ValidateNonNullArgument(source, "source");

      this.Source = source;
    }
    #endregion

    #region Methods & Properties

    /// <summary>
    /// Gets the source.
    /// </summary>
    /// <value>The source.</value>
    public T Source { get;private set; }

    /// <summary>
    /// Gets a value indicating whether the view is writable.
    /// </summary>
    /// <value><c>true</c> if is writable; otherwise, <c>false</c>.</value>
    public abstract bool IsWritable { get;}

    /// <summary>
    /// Gets or sets the convert item from view to source method.
    /// </summary>
    /// <value>The convert item from view to source method.</value>
    public Func<object, object> ConvertItemFromViewToSourceMethod { get; set; }

    #region CanAddNew
    /// <summary>
    /// Gets a value indicating whether calling the <see cref="AddNew" /> method is permitted at this time.
    /// </summary> 
    /// <returns>true if <see cref="AddNew" /> can be called; otherwise, false.</returns>
    public override bool CanAddNew
    {
      // Every permission also requires IsWritable, so a view that is not writable refuses all
      // changes whatever the base allows.
      get { return this.IsWritable && base.CanAddNew; }
    }
    #endregion

    #region CanAddNewItem
    /// <summary>
    /// Gets a value indicating whether calling the <see cref="AddNewItem" /> method is permitted at this time.
    /// </summary> 
    /// <returns>true if <see cref="AddNewItem" /> can be called; otherwise, false.</returns>
    public override bool CanAddNewItem
    {
      get { return this.IsWritable && base.CanAddNewItem; }
    }
    #endregion

    #region CanRemove
    /// <summary>
    /// Gets a value indicating whether the <see cref="Remove" /> and <see cref="RemoveAt" />
    /// methods are permitted at this time.
    /// </summary>
    /// <returns>True if <see cref="Remove" /> and <see cref="RemoveAt" /> methods are permitted; otherwise false.</returns>
    public override bool CanRemove
    {
      get { return this.IsWritable && base.CanRemove; }
    }
    #endregion

    #region CommitEdit()
    /// <summary>
    /// Ends the "edit" transaction and, if possible, saves the pending changes.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// <para />No edit transaction is in progress. 
    /// <para />-or-
    /// <para />The underlying object does not support the operation.</exception>
    /// <exception cref="Exception">
    /// The item could not set its value to <see cref="CollectionView.CurrentEditItem"/>. 
    /// For more information consult the exceptions of <see cref="INotifyDataErrorInfo.GetErrors"/>.
    /// </exception>
    public override void CommitEdit()
    {
      // Captured before committing, because the base commit clears CurrentEditItem.
      object item = CurrentEditItem;
      
      base.CommitEdit();

      // The source is written only after the view commit succeeds, so a failed commit leaves the
      // source untouched.
      item = this.ConvertFromViewToSource(item);
      if (null != item)
      {
        this.StoreToSource(item);
      }
    }
    #endregion

    #region CommitNew()

    /// <summary>
    /// Ends the "add" transaction and, if possible, saves the pending new item.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// <para />No add transaction is in progress. 
    /// <para />-or-
    /// <para />The underlying list does not support the operation.
    /// </exception>
    /// <exception cref="Exception">
    /// The item could not set its value to <see cref="ListView.CurrentAddItem"/>. 
    /// For more information consult the exceptions of <see cref="INotifyDataErrorInfo.GetErrors"/>.
    /// </exception>
    public override void CommitNew()
    {
      // Captured before committing, because the base commit clears CurrentAddItem.
      object item = CurrentAddItem;

      base.CommitNew();

      item = this.ConvertFromViewToSource(item);
      if (null != item)
      {
        this.StoreToSource(item);
      }
    }
    #endregion

    #region RemoveAt()
    /// <summary>
    /// Removes the item at the specified index.
    /// </summary>
    /// <param name="index">The index of the item to remove.</param>
    /// <exception cref="ArgumentOutOfRangeException">index is out of range.</exception>
    /// <remarks>
    /// Raises a System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged event.
    /// </remarks>
    public override void RemoveAt(int index)
    {
      // Read before removing, since the index no longer refers to the item afterwards.
      object item = this.GetItemAt(index);
      base.RemoveAt(index);

      item = this.ConvertFromViewToSource(item);
      // A conversion that returns null means the item is not pushed to the source.
      if (null != item)
      {
        this.RemoveFromSource(item);
      }
    }
    #endregion

    /// <summary>
    /// Stores an item to source.
    /// </summary>
    /// <param name="item">The item to store. Can be <see cref="NewItemPlaceholder"/>.</param>
    protected abstract void StoreToSource(object item);

    /// <summary>
    /// Removes the item from source.
    /// </summary>
    /// <param name="item">The item to remove.</param>
    protected abstract void RemoveFromSource(object item);

    /// <summary>
    /// Converts an item from view representation to source representation
    /// using <see cref="ConvertItemFromViewToSourceMethod"/>.
    /// </summary>
    /// <param name="item">The item to convert.</param>
    /// <returns>The converted item.</returns>
    protected virtual object ConvertFromViewToSource(object item)
    {
      // Null is never passed to the conversion, so a null item stays null and is not pushed.
      if (null != item && null != this.ConvertItemFromViewToSourceMethod)
      {
        item = this.ConvertItemFromViewToSourceMethod(item);
      }
      return item;
    }
    #endregion
  }
}
