namespace LorsaRa.Common.WPF.Collections
{
  #region Using Directives

  using LorsaRa.Common.Collections;
  using LorsaRa.Common.Events;
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Globalization;

  #endregion

  /// <summary>
  /// Represents a list group based on an <see cref="IndexBasedList&lt;T&gt;"/>.
  /// </summary>
  public class IndexBasedListGroup<T>
    : HierarchicalIndexBasedSubsetList<IndexBasedListGroup<T>, T>, IListGroup
  {
    #region Fields

    /// <summary>
    /// Set for one level at a time by Group; null means the items at this level are not grouped.
    /// </summary>
    private GroupDescription _groupDescription;
    private CultureInfo _culture;

    private int _level;
    /// <summary>
    /// Created lazily in Items and cached, so every binding sees the same wrapper.
    /// </summary>
    private IList _items;

    /// <summary>
    /// Only set on groups created by PrepareGroup; the root keeps null.
    /// </summary>
    private IndexBasedListGroup<T> _parent;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexBasedListGroup&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="list1">A list of groups.</param>
    /// <param name="list2">A list of <typeparamref name="T"/> items.</param>
    public IndexBasedListGroup(IList<IndexBasedListGroup<T>> list1, IList<T> list2)
      : base(list1, list2) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexBasedListGroup&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="list2">A list of <typeparamref name="T"/> items.</param>
    public IndexBasedListGroup(IList<T> list2)
      : this(null, list2) { }
    #endregion

    #region Methods & Properties

    #region IListGroup Members
    #region Name
    /// <summary>
    /// Gets the name of the group.
    /// </summary>
    /// <value>The name.</value>
    public object Name
    {
      get
      {
        // A root group, or one whose parent has no description, has no name.
        if (null == this.Parent || null == this.Parent.GroupDescription)
        {
          return null;
        }
        // The name comes from one item of the group, since all items in it gave the same group
        // name under the parent's description.
        int? index = this.LastTItemInnerIndex;
        if (null == index)
        {
          return null;
        }
        T item = (T)this.GetItem(index.Value);
        return this.Parent.GetGroupName(item);
      }
    }
    #endregion

    #region IsTopLevel
    /// <summary>
    /// Gets a value indicating whether this instance is top level.
    /// </summary>
    /// <value><c>true</c> if this instance is top level; otherwise, <c>false</c>.</value>
    public bool IsTopLevel
    {
      // Level is 0 only for the root, which Group(null, ...) resets.
      get { return 0 == this.Level; }
    }
    #endregion

    #region IsBottomLevel
    /// <summary>
    /// Gets a value indicating whether this instance is bottom level.
    /// </summary>
    /// <value><c>true</c> if this instance is bottom level; otherwise, <c>false</c>.</value>
    public bool IsBottomLevel
    {
      // Bottom means no subgroups, judged by List1, whatever items the group holds.
      get { return this.List1.Count == 0; }
    }
    #endregion

    #region Level
    /// <summary>
    /// Gets the level.
    /// </summary>
    /// <value>The level.</value>
    public int Level
    {
      get { return _level; }
    }
    #endregion

    #region ItemCount
    /// <summary>
    /// Gets the number of items this group represents.
    /// </summary>
    /// <returns>The number of items.</returns>
    public int ItemCount
    {
      get { return this.Count; }
    }
    #endregion

    #region Items
    /// <summary>
    /// Gets the items this group represents.
    /// </summary>
    /// <returns>
    /// An <see cref="IList"/> of the items this group represents.
    /// </returns>
    public IList Items
    {
      get
      {
        if (null == _items)
        {
          // Adapts the list's own change notifications into collection changed events that WPF
          // bindings understand.
          _items = new NotifyChangedToNotifyCollectionChangedList<object>(this);
        }
        return _items;
      }
    }
    #endregion

    #region GroupDescription
    /// <summary>
    /// Gets the group description.
    /// </summary>
    /// <returns>
    /// The group description of this group.
    /// </returns>
    public GroupDescription GroupDescription
    {
      get { return _groupDescription; }
    }
    #endregion

    #region Culture
    /// <summary>
    /// Gets or sets the culture.
    /// </summary>
    /// <value>The culture.</value>
    /// <returns>
    /// The culture of this group.
    /// </returns>
    public CultureInfo Culture
    {
      get { return _culture; }
      set { _culture = value; }
    }
    #endregion

    #region Parent
    /// <summary>
    /// Gets the parent.
    /// </summary>
    /// <returns>
    /// The parent of this group.
    /// </returns>
    public IndexBasedListGroup<T> Parent
    {
      get { return _parent; }
    }
    #endregion

    #region Group()
    /// <summary>
    /// Performs the grouping.
    /// </summary>
    /// <param name="groupDescriptions">The group descriptions by which to group.</param>
    public void Group(IList<GroupDescription> groupDescriptions)
    {
      this.Group(null, groupDescriptions);
    }      
    #endregion

    #region ClearGroups()
    /// <summary>
    /// Clears the grouping.
    /// </summary>
    public void ClearGroups()
    {
      // No descriptions means the items are reset to a single ungrouped level.
      this.Group(null);
    }
    #endregion

    #region LastTItemInnerIndex
    /// <summary>
    /// Gets the last T item index of the T item which is the last item from this group.
    /// </summary>
    /// <value>The T item inner index.</value>
    protected int? LastTItemInnerIndex
    {
      get
      {
        // A united list has no inner indexes of its own to look at.
        if (this.IsUnited)
        {
          return null;
        }

        // Negative inner indexes stand for items and non-negative ones for subgroups, going by the
        // checks in this class.
        int index = this.InnerIndexes[this.InnerIndexes.Count - 1];
        if (0 > index)
        {
          return index;
        }
        else if (0 < this.List1.Count)
        {
          // When the last entry is a subgroup, the search goes down into the first subgroup in
          // List1.
          return this.List1[0].LastTItemInnerIndex;
        }
        return null;
      }
    }
    #endregion

    #region Group()

    /// <summary>
    /// Performs grouping.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="groupDescriptions">The group descriptions.</param>
    protected void Group(IndexBasedListGroup<T> parent, IList<GroupDescription> groupDescriptions)
    {
      // Only the root call clears the old grouping; recursive calls work on groups that
      // PrepareGroup has just built.
      if (null == parent)
      {
        _parent = null;
        _level = 0;
        using (this.SuppressChangeNotifications())
        {
          this.ResetSubset();
          // Old subgroups are removed with notifications suppressed; one reset is raised at the
          // end instead.
          this.List1.Clear();
        }
      }

      if (null == groupDescriptions || 0 == groupDescriptions.Count)
      {
        _groupDescription = null;
        using (this.SuppressChangeNotifications())
        {
          this.IsUnited = true;
        }
      }
      else
      {
        bool groupIsNew;
        IndexBasedListGroup<T> group;

        using (this.SuppressChangeNotifications())
        {
          if (null == parent)
          {
            // Gives the root its own list of inner indexes, so that items can be moved into
            // subgroups.
            this.UniteInnerIndexesIfUnited();
          }

          // The description used is picked by Level, so a list with N descriptions creates at most
          // N levels.
          _groupDescription = groupDescriptions[this.Level];

          // Bounds are kept by hand because GroupItem removes the entry it moves, which shifts the
          // list.
          int count = this.Count - 1;
          for (int index = 0; index <= count; index++)
          {
            group = this.GroupItem(index, out groupIsNew);
            if (null != group)
            {
              if (groupIsNew)
              {
                // New groups are appended after the existing subgroups in List1.
                this.Insert(this.List1.Count, group);
              }
              else
              {
                // An item moved into an existing group was removed from this list, so the same
                // index is visited again, now holding the next entry, and the bound shrinks by
                // one.
                index--;
                count--;
              }
            }
          }

          // Recurse while descriptions remain below this level; for example three descriptions
          // give levels 0, 1 and 2.
          if (groupDescriptions.Count > this.Level + 1)
          {
            foreach (IndexBasedListGroup<T> newParent in this.List1)
            {
              newParent.Group(this, groupDescriptions);
            }
          }
        }
      }

      if (0 == this.Level)
      {
        // Only the root raises the reset, so a regrouping produces one notification and not one
        // for each subgroup.
        this.OnItemsReset();
      }
    }

    /// <summary>
    /// Determines the group for the item at the specified index.
    /// </summary>
    /// <param name="index">The index of the item within this instance.</param>
    /// <param name="groupIsNew">if set to <c>true</c> then the group is new.</param>
    /// <returns>The group the item belongs to.</returns>
    protected IndexBasedListGroup<T> GroupItem(int index, out bool groupIsNew)
    {
      if (this.IsUnited)
      {
        throw new NotSupportedException("IsUnited must be false.");
      }
      if (null == this.GroupDescription)
      {
        throw new NotSupportedException("GroupDescription cannot be null.");
      }


      groupIsNew = false;
      // The entry is read before it is moved, because the move below removes it from this list.
      int innerIndex = this.InnerIndexes[index];
      if (0 <= innerIndex)
      {
        // groups have non-negative innerIndexes
        // this can't be grouped
        return null;
      }

      T item = (T)this.GetItem(innerIndex);
      object groupName = this.GetGroupName(item);

      // A description with no fixed names accepts every name; otherwise items with other names
      // stay at this level.
      bool createGroup = this.GroupDescription.GroupNames == null
                      || this.GroupDescription.GroupNames.Count == 0
                      || this.GroupDescription.GroupNames.Contains(groupName);

      IndexBasedListGroup<T> group = this.PrepareGroup(groupName, createGroup, out groupIsNew);

      if (null != group)
      {
        // The entry is moved, not copied: added to the group and removed from this level.
        group.InnerIndexes.Add(innerIndex);
        this.InnerIndexes.RemoveAt(index);
      }

      return group;
    }
    #endregion

    #region GetGroupName()
    /// <summary>
    /// Gets the name of the group for the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The group name for the item.</returns>
    protected object GetGroupName(T item)
    {
      if (null == this.GroupDescription)
      {
        throw new NotSupportedException("GroupDescription cannot be null.");
      }
      return this.GroupDescription.GroupNameFromItem(item, this.Level, this.Culture);
    }
    #endregion

    #region RemoveEmptyGroup()

    /// <summary>
    /// Removes the empty group for the group of item.
    /// </summary>
    /// <param name="item">The item.</param>
    protected void RemoveEmptyGroup(T item)
    {
      object groupName = this.GetGroupName(item);
      // Only groups that already exist are checked; none are created here.
      int groupIndex = this.GetGroupIndexInList1(groupName);
      if (0 > groupIndex)
      {
        return;
      }

      IndexBasedListGroup<T> group = this.List1[groupIndex];
      if (0 == group.Count)
      {
        this.RemoveGroup(groupIndex);
      }
    }
    #endregion

    #region RemoveGroup()
    /// <summary>
    /// Removes the group.
    /// </summary>
    /// <param name="indexInList1">The index of the group.</param>
    protected void RemoveGroup(int indexInList1)
    {
      this.List1.RemoveAt(indexInList1);

      // When suppressing, the base list is assumed not to track this removal itself, so the inner
      // index of the group is removed by hand.
      if (this.SuppressingChangeNotifications)
      {
        int innerIndex;
        this.RemoveInnerIndex(indexInList1, out innerIndex);
      }
    }
    #endregion

    #region RemoveEmptyGroups()
    /// <summary>
    /// Removes all empty groups.
    /// </summary>
    protected void RemoveEmptyGroups()
    {
      IndexBasedListGroup<T> list1Item;

      // Walks backwards so that removing a group does not shift the groups that are still to be
      // checked.
      for (int i = this.List1.Count - 1; i >= 0; i--)
      {
        list1Item = this.List1[i];
        if (0 == list1Item.Count)
        {
          this.RemoveGroup(i);
        }
      }
    }
    #endregion

    #region GetGroupIndexInList1()

    /// <summary>
    /// Gets the index of the group with the specified name in <see cref="SubsetList&lt;T&gt;.List1"/>.
    /// </summary>
    /// <param name="name">The name of the group to get the index of.</param>
    /// <returns>
    /// The index of the first occurence of a group with the specified name; -1 if not group with that name was found.
    /// </returns>
    protected int GetGroupIndexInList1(object name)
    {
      if (null == this.GroupDescription)
      {
        throw new NotSupportedException("GroupDescription cannot be null.");
      }

      int count = List1.Count;
      IndexBasedListGroup<T> list1Item;
      for (int i = 0; i < count; i++)
      {
        list1Item = List1[i];
        // Names are compared with the description's own rule rather than Equals.
        if (this.GroupDescription.NamesMatch(list1Item.Name, name))
        {
          return i;
        }
      }

      return -1;
    }
    #endregion

    #region PrepareGroup()

    /// <summary>
    /// Prepares the group if applicable. This might take an exsiting group from <see cref="SubsetList&lt;T&gt;.List1"/>
    /// or create a new group.
    /// </summary>
    /// <param name="name">The name of the group to be created/taken. </param>
    /// <param name="createGroup">if set to <c>true</c> then a new group is created if not already existing.</param>
    /// <param name="groupIsNew">Returns <c>true</c> if the group was just created. </param>
    /// <returns>The prepared group. </returns>
    protected IndexBasedListGroup<T> PrepareGroup(object name, bool createGroup, out bool groupIsNew)
    {
      groupIsNew = false;
      int index = this.GetGroupIndexInList1(name);
      if (0 <= index)
      {
        return List1[index];
      }
      else if (createGroup)
      {
        groupIsNew = true;
        // The new group shares List2, so subgroups index into the same item list as their parent.
        IndexBasedListGroup<T> parent = new IndexBasedListGroup<T>(List2);
        parent._parent = this;
        parent._level = this.Level + 1;
        // IsUnited is false so that the group keeps its own inner indexes, to which GroupItem
        // adds.
        parent.IsUnited = false;
        parent.Culture = this.Culture;
        return parent;
      }

      return null;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Raises the <see cref="HierarchicalIndexBasedSubsetList&lt;T,W&gt;.ItemsChanged"/> event.
    /// </summary>
    /// <param name="e">
    /// The <see cref="IndexedItemsChangedEventArgs&lt;TIndex&gt;"/> 
    /// instance containing the event data.
    /// </param>
    protected override void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
    {
      // On a clear, the empty groups are dropped before the base handles the event, with their own
      // notifications suppressed.
      if (ItemsChanges.Reset == e.Change)
      {
        using (this.SuppressChangeNotifications())
        {
          this.RemoveEmptyGroups();
        }
      }

      base.OnItemsChanged(e);

      // Checked after the base has handled the removal, so the group has already shrunk when its
      // emptiness is tested.
      if (ItemsChanges.Remove == e.Change && e.OldValue is T && null != this.GroupDescription)
      {
        this.RemoveEmptyGroup((T)e.OldValue);
      }

      // These properties can all depend on item and group structure, so each change raises all of
      // them.
      this.OnPropertyChanged("Name");
      this.OnPropertyChanged("IsTopLevel");
      this.OnPropertyChanged("IsBottomLevel");
      this.OnPropertyChanged("Level");
      this.OnPropertyChanged("ItemCount");
      this.OnPropertyChanged("GroupDescription");
    }
    #endregion
    #endregion

    #endregion
  }
}
