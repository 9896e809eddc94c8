namespace LorsaRa.Common.WPF.Collections
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Data;

  #endregion

  /// <summary>
  /// Implements a list view.
  /// </summary>
  public abstract class ListView : ListCollectionView, IEditableCollectionViewAddNewItem, IList
  {
    #region Construction

    /// <summary>
    ///   Initializes a new instance of the <see cref = "ListView" /> class.
    /// </summary>
    /// <param name = "list">The list.</param>
    public ListView(System.Collections.IList list) : base(list) { }

    #endregion

    #region Methods & Properties

    /// <summary>
    /// Gets or sets the method for creating new items.
    /// </summary>
    /// <remarks>
    /// If this property is not set the default behaviour for creating new items will be applied.
    /// </remarks>
    public Func<object> CreateNewItemMethod { get; set; }

    /// <summary>
    /// Gets a value indicating whether calling the <see cref="AddNew" /> method is permitted at this time.
    /// </summary> 
    /// <returns>true if <see cref="AddNew" /> can be called; otherwise, false.</returns>
    public virtual bool CanAddNew
    {
      // With a creation method set, adding is allowed even when the base view could not construct
      // items on its own.
      get { return (null != this.CreateNewItemMethod) || base.CanAddNew; }
    }

    /// <summary>
    /// Gets a value indicating whether calling the <see cref="AddNewItem" /> method is permitted at this time.
    /// </summary> 
    /// <returns>true if <see cref="AddNewItem" /> can be called; otherwise, false.</returns>
    public virtual new bool CanAddNewItem
    {
      // Redeclared as virtual so derived views can narrow the permission, for example to writable
      // sources.
      get { return base.CanAddNewItem; }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="Remove" /> and <see cref="RemoveAt" />
    /// methods are permitted at this time.
    /// </summary>
    /// <returns>True if <see cref="Remove" /> and <see cref="RemoveAt" /> methods are permitted; otherwise false.</returns>
    public virtual new bool CanRemove
    {
      get { return base.CanRemove; }
    }

    /// <summary>
    /// Begins the "add" transaction and creates the new item that is to be added.
    /// </summary>
    /// <returns>
    /// The new item.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// <see cref="CanAddNew"/> is false. The collection is fixed in size.
    /// <para />
    /// -or-
    /// <para />
    /// A transaction is already in progress.
    /// </exception>
    public virtual new object AddNew()
    {
      // A supplied creation method takes precedence; the item it returns goes through AddNewItem,
      // so the base view never needs a public parameterless constructor.
      if (null != this.CreateNewItemMethod)
      {
        return this.AddNewItem(this.CreateNewItemMethod());
      }
      return base.AddNew();
    }

    /// <summary>
    /// Ends the "edit" transaction and, if possible, saves the pending changes.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// <para />No edit transaction is in progress. 
    /// <para />-or-
    /// <para />The underlying object does not support the operation.</exception>
    /// <exception cref="Exception">
    /// The item could not set its value to <see cref="CurrentEditItem"/>. 
    /// For more informations consult the exceptions of <see cref="INotifyDataErrorInfo.GetErrors"/>.
    /// </exception>
    public virtual new void CommitEdit()
    {
      base.CommitEdit();
    }

    /// <summary>
    /// Ends the "add" transaction and, if possible, saves the pending new item.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// <para />No add transaction is in progress. 
    /// <para />-or-
    /// <para />The underlying list does not support the operation.
    /// </exception>
    /// <exception cref="Exception">
    /// The item could not set its value to <see cref="CurrentAddItem"/>. 
    /// For more informations consult the exceptions of <see cref="INotifyDataErrorInfo.GetErrors"/>.
    /// </exception>
    public virtual new void CommitNew()
    {
      base.CommitNew();
    }

    /// <summary>
    /// Removes the specified item from the list.
    /// </summary>
    /// <param name="item">The item to remove.</param> 
    /// <remarks>
    ///  If the item is not in the list, IndexOf returns -1 and RemoveItemAt takes no action.
    /// </remarks>
    public virtual new void Remove(object item)
    {
      // The index is looked up in the view, so with a filter or sort it can differ from the
      // position in the underlying list.
      int index = this.IndexOf(item);
      // An item not in the view gives a negative index and is silently ignored.
      if (0 <= index)
      {
        // Goes through the virtual RemoveAt so that derived views also see removals made by item.
        this.RemoveAt(index);
      }
    }

    /// <summary>
    /// Removes the item at the specified index.
    /// </summary>
    /// <param name="index">The index of the item to remove.</param>
    /// <exception cref="ArgumentOutOfRangeException">index is out of range.</exception>
    /// <remarks>
    /// Raises a System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged event.
    /// </remarks>
    public virtual new void RemoveAt(int index)
    {
      base.RemoveAt(index);
    }

    #region IList Members

    /// <summary>
    /// Adds an item to the <see cref="IList"/>.
    /// </summary>
    /// <param name="value">The object to add to the <see cref="IList"/>.</param>
    /// <returns>
    /// The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection,
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
    /// <exception cref="NotSupportedException">
    /// The <see cref="IList"/> is read-only
    /// <para />
    /// -or-
    /// <para />
    /// The <see cref="IList"/> has a fixed size.
    /// </exception>
    public int Add(object value)
    {
      // this will also throw invalid operation
      // and not supported exception in appropriate cases.
      ValidationHelper.ValidateNonNullArgument(value, "value");
      // AddNewItem opens an add transaction, which is committed right away so the item stays
      // added.
      this.AddNewItem(value);
      this.CommitNew();
      // The index is read after adding, so with sorting it is the view position of the item, and
      // -1 if a filter hides it.
      return this.IndexOf(value);
    }

    /// <summary>
    /// Removes all items from the <see cref="IList"/>.
    /// </summary>
    /// <exception cref="NotSupportedException">The <see cref="IList"/> is read-only.</exception>
    public void Clear()
    {
      // Allways remove from back so that IndexOf if it's implemented
      // will always be constant-time or minimal time
      for (int i = this.Count - 1; i >= 0; i--)
      {
        // Each removal goes through the virtual RemoveAt, so derived views see every item removed
        // one by one.
        this.RemoveAt(i);
      }
    }

    /// <summary>
    /// Inserts an item to the <see cref="IList"/> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which value should be inserted.</param>
    /// <param name="value">The object to insert into the <see cref="IList"/>.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="IList"/>.</exception>
    /// <exception cref="NotSupportedException">
    /// The <see cref="IList"/> is read-only
    /// <para />-or- <para />
    /// The <see cref="IList"/> has a fixed size.
    /// </exception>
    public void Insert(int index, object value)
    {
      // The index is not used; the item is added the same way as by Add, and sorting decides its
      // position.
      this.AddNewItem(value);
      this.CommitNew();
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="IList"/> has a fixed size.
    /// </summary>
    /// <returns>true if the <see cref="IList"/> has a fixed size; otherwise, false.</returns>
    public bool IsFixedSize
    {
      // The list counts as fixed only when it can neither add nor remove; being able to do one of
      // them is enough to be variable.
      get { return !(this.CanAddNewItem || this.CanRemove); }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="IList"/> is read-only.
    /// </summary>
    /// <returns>true if the <see cref="IList"/> is read-only; otherwise, false.</returns>
    public bool IsReadOnly
    {
      // Read-only is tied to fixed size; there is no separate permission for editing items in
      // place.
      get { return this.IsFixedSize; }
    }

    /// <summary>
    /// Gets or sets the <see cref="System.Object"/> at the specified index.
    /// </summary> 
    /// <returns>The element at the specified index.</returns>
    /// <exception cref="ArgumentOutOfRangeException">index is out of range.</exception>
    /// <exception cref="NotSupportedException">The property is set and the collection does not accept modification.</exception>
    /// <exception cref="NotSupportedException">The property is set and the collection is read-only.</exception>
    public object this[int index]
    {
      get
      {
        return this.GetItemAt(index);
      }
      set
      {
        // The setter is a remove followed by an add, so both permissions are needed and the new
        // value need not end up at the same index.
        this.RemoveAt(index);
        this.Insert(index, value);
      }
    }

    #endregion

    #region ICollection Members

    /// <summary>
    /// Gets a value indicating whether access to the <see cref="IList"/> is synchronized (thread safe).
    /// </summary>
    /// <returns>true if access to the <see cref="IList"/> is synchronized (thread safe); otherwise, false.</returns>
    public bool IsSynchronized
    {
      get { return false; }
    }

    /// <summary>
    /// Gets an object that can be used to synchronize access to the <see cref="IList"/>.
    /// </summary>
    /// <returns>An object that can be used to synchronize access to the <see cref="IList"/>.</returns>
    public object SyncRoot
    {
      get { return null; }
    }

    /// <summary>
    /// Copies the elements of the <see cref="IList"/> to an <see cref="Array" />, 
    /// starting at a particular index.
    /// </summary>
    /// <param name="array">
    /// The one-dimensional <see cref="Array"/> that is the destination of the elements 
    /// copied from <see cref="IList"/>. 
    /// The <see cref="Array"/> must have zero-based indexing.
    /// </param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    /// <exception cref="ArgumentNullException">
    /// Argument <paramref name="array"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Argument <paramref name="index"/> is less than 0.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para />
    /// <pre>
    /// Argument <paramref name="index"/> is equal to or greater than the 
    /// length of <paramref name="array"/>
    /// -or-
    /// The number of elements in the source <see cref="IList"/> is greater 
    /// than the available space from index to the end of the destination array.
    /// </pre>
    /// </exception>
    public void CopyTo(Array array, int index)
    {
      ValidationHelper.ValidateNonNullArgument(array, "array");
      // Only the start index is checked; a destination array too short fails inside SetValue.
      ValidationHelper.ValidateArgument(index, 0, ComparisonOperators.GreaterThanOrEqual, "index");
      int count = this.Count;
      for (int i = 0; i < count; i++)
      {
        // Items are copied in view order, so sort and filter apply, not the order of the
        // underlying list.
        array.SetValue(this[i], i + index);
      }
    }

    #endregion

    #endregion
  }
}
