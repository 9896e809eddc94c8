using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
  /// <summary>The container for dynamic properties that can have children.</summary>
  /// <remarks>Supports serialization.</remarks>
  /// <typeparam name="T">The real type of this object derived from the <see cref="DynamicPropertiesWithParent&lt;T&gt;"/> class.</typeparam>
  public class DynamicPropertiesWithParent<T> : DynamicProperties, IParentWritable<T>, IChildrenWritable<T>, IChildren<T>
    where T : DynamicPropertiesWithParent<T>
  {
    #region Variables

    private T _parent;
    private ChildrenList _children;

    #endregion
    #region Consructors

    /// <summary>Initializes an instance of the <see cref="DynamicPropertiesWithParent&lt;T&gt;"/> class.</summary>
    public DynamicPropertiesWithParent()
    {
    }

    #endregion
    #region Properties

    /// <summary>Gets or sets the parent object.</summary>
    public T Parent
    {
      get { return _parent; }
      set
      {
        // Reference equality stops the loop: adding to Children sets Parent again, and this check
        // ends that round trip.
        if (object.ReferenceEquals(_parent, value)) return;

        // The new parent is stored before the lists are touched, so the ContainsReference checks
        // below see the final state and do not add or remove a second time.
        T oldParent = _parent;
        _parent = value;

        // The child is taken out of the old parent's list only when it is there, so an old parent
        // whose list was already cleared is left alone.
        if (!TypeHelper.IsNull(oldParent) && Helper.ContainsReference(oldParent.Children, this))
          oldParent.Children.Remove(this as T);

        if (!TypeHelper.IsNull(_parent) && !Helper.ContainsReference(_parent.Children, this))
          _parent.Children.Add(this as T);

        OnPropertyChanged("Parent", _parent, oldParent);
        OnParentChanged(_parent, oldParent);
      }
    }
    /// <summary>Gets or sets the dynamic property children.</summary>
    public void SetParent(T parent, bool removeFromOldParent = true)
    {
      if (removeFromOldParent)
      {
        Parent = parent;
        return;
      }
      if (object.ReferenceEquals(_parent, parent)) return;
      T oldParent = _parent;
      _parent = parent;
      OnPropertyChanged("Parent", _parent, oldParent);
      OnParentChanged(_parent, oldParent);
    }

    protected virtual void OnParentChanged(T newParent, T oldParent)
    {
    }

    public ChildrenList Children
    {
      get
      {
        if (_children == null)
        {
          // The list is built lazily and registered for sub-change events when it is first read,
          // so reading Children on an object without children allocates a list.
          _children = CreateChildrenList();
          RegisterSubChange(true, _children, "Children");
        }

        return _children;
      }
      set
      {
        // Only null is accepted; clearing the list detaches every child through
        // ChildrenList.OnItemContainmentChanged, and after that the field is null.
        if (value != null) throw new ArgumentException("Value must be null.", "Children");

        ChildrenList oldValue = _children;
        if (_children != null)
        {
          _children.Clear();
          _children = value;
        } 

        OnPropertyChanged("Children", _children, oldValue);
      }
    }

    /// <summary>Gets whether the object has any children.</summary>
    public bool HasChildren { get { return _children != null && _children.Count > 0; } }

    #region IChildrenWritable<T> Members

    IList<T> IChildrenWritable<T>.Children { get { return Children; } }

    #endregion

    #region IChildren<T> Members

    /// <summary>
    /// Returns null, not an empty sequence, when there are no children, so this read does not
    /// allocate a list.
    /// </summary>
    IEnumerable<T> IChildren<T>.Children { get { return HasChildren ? Children : null; } }

    #endregion

    #endregion
    #region Methods

    /// <summary>Serializes properties of the current object.</summary>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      data.AddReferenceType(_parent, "Parent");
      // The raw field is serialized, so an object without children writes null instead of an empty
      // array.
      data.AddArray<T>(_children, "Children", true, SerializationType.ReferenceType);
    }

    #region DynamicProperties Members

    /// <summary>Gets the parent of this object.</summary>
    protected override DynamicProperties GetParent()
    {
      return _parent;
    }
    /// <summary>Gets the children of this object.</summary>
    protected override IEnumerable<DynamicProperties> GetChildren()
    {
      return _children;
    }

    /// <summary>Clones this object.</summary>
    protected override object DoClone(object context)
    {
      DynamicPropertiesWithParent<T> result = base.DoClone(context) as DynamicPropertiesWithParent<T>;
      // The clone is added next to the original under the same parent; adding it sets its Parent
      // through ChildrenList.
      if (!TypeHelper.IsNull(_parent)) _parent.Children.Add(result as T);

      // The clone does not share the original's children list; a new list is built when Children
      // is first read.
      result._children = null;
      return result;
    }

    #endregion

    /// <summary>Creates a new instance of the <see cref="ChildrenList"/> class.</summary>
    /// <remarks>Is used when the list of childred objects is requested for the first time. The default implementation just returns a new instance of the <see cref="ChildrenList"/> class.</remarks>
    protected virtual ChildrenList CreateChildrenList()
    {
      return new ChildrenList(this as T);
    }

    /// <summary>Gets an invariable value inheritable from a parent.</summary>
    /// <param name="getValue">A function that returns the inheritable value.</param>
    /// <param name="valueTriggerringInheritance">A value of the property that should be inherited.</param>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <returns>The inherited value.</returns>
    protected TValue GetInheritableValue<TValue>(Func<T, TValue> getValue, TValue valueTriggerringInheritance)
    {
      return this.GetInheritableValue<TValue, T>(getValue, valueTriggerringInheritance);
    }
    /// <summary>Gets an invariable value inheritable from a parent.</summary>
    /// <param name="getValue">A function that returns the inheritable value.</param>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <returns>The inherited value.</returns>
    protected TValue GetInheritableValue<TValue>(Func<T, TValue> getValue)
    {
      return this.GetInheritableValue<TValue, T>(getValue);
    }

    /// <summary>Gets a variable value inheritable from a parent.</summary>
    /// <param name="thisValue">The default value returned when specific behaviour is requested.</param>
    /// <param name="getParentValue">A function that returns the variable value of the parent.</param>
    /// <param name="valueTriggerringInheritance">A value of the property that should be inherited.</param>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <returns>The inherited value.</returns>
    protected TValue GetInheritableValue<TValue>(TValue thisValue, Func<T, TValue> getParentValue, TValue valueTriggerringInheritance)
    {
      return this.GetInheritableValue<TValue, T>(thisValue, getParentValue, valueTriggerringInheritance);
    }
    /// <summary>Gets a variable value inheritable from a parent.</summary>
    /// <param name="thisValue">The default value returned when specific behaviour is requested.</param>
    /// <param name="getParentValue">A function that returns the variable value of the parent.</param>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <returns>The inherited value.</returns>
    protected TValue GetInheritableValue<TValue>(TValue thisValue, Func<T, TValue> getParentValue)
    {
      return this.GetInheritableValue<TValue, T>(thisValue, getParentValue);
    }

    /// <summary>Registers event handlers for sub events.</summary>
    /// <remarks>Is used to register <see cref="PropertyChanging"/> and <see cref="PropertyChanged"/> event handlers for sub events.</remarks>
    public override void RegisterEventHandlers()
    {
      base.RegisterEventHandlers();

      RegisterSubChange(true, _parent, "Parent");
      RegisterSubChange(true, _children, "Children");
    }

    #endregion

    /// <summary>Represents a list of children of an object of the <see cref="DynamicPropertiesWithParent&lt;T&gt;"/> class.</summary>
    public class ChildrenList : NotifyChangeList<T>, IEnumerable<DynamicProperties>
    {
      private T _parent;

      /// <summary>Initializes an instance of the <see cref="ChildrenList"/> class.</summary>
      public ChildrenList(T parent)
      {
        ValidationHelper.ValidateNonNullArgument(parent, "parent");
        _parent = parent;
      }

      /// <summary>Gets the parent of the objects of this list.</summary>
      public T Parent { get { return _parent; } }

      /// <summary>Returns an enumerator than iterates through the list.</summary>
      public new IEnumerator<DynamicProperties> GetEnumerator()
      {
        foreach (T item in Items)
          yield return item;
      }

      #region Events

      /// <summary>Is called when items are added or removed from the list.</summary>
      protected override void OnItemContainmentChanged(int index, T item, bool added)
      {
        if (added)
        {
          // Parent is set before the base notification, so listeners already see the child linked
          // to its new parent.
          item.Parent = Parent;
          // A count of 1 after an add means the list was empty before, so HasChildren has just
          // turned true.
          if (Count == 1) Parent.OnPropertyChanged("HasChildren", true, false);
          base.OnItemContainmentChanged(index, item, added);
        }
        else
        {
          // On removal the base notification is raised first, while the item still points to its
          // parent, and the link is cleared afterwards.
          base.OnItemContainmentChanged(index, item, added);
          if (object.ReferenceEquals(item.Parent, Parent)) item.Parent = null;
          if (Count == 0)
          {
            // The empty list is dropped so HasChildren and serialization treat the object as
            // childless; the next read of Children builds a fresh list.
            Parent._children = null;
            Parent.OnPropertyChanged("HasChildren", false, true);
          }
        }
      }

      #endregion
    }

    /// <summary>Implements the activator for the <see cref="DynamicPropertiesWithParent&lt;T&gt;"/> class.</summary>
    public class Activator : DynamicProperties.Activator
    {
      /// <summary>Creates a new object that is described by the specified deserialization data.</summary>
      public override object CreateObject(IDeserializationData data)
      {
        return new DynamicPropertiesWithParent<T>();
      }

      /// <summary>Fills properties of an object that is described by the specified deserialization data.</summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);

        IEnumerable<T> children = data.GetPropertyValue("Children") as IEnumerable<T>;
        if (!Helper.IsNullOrEmpty<T>(children))
        {
          ChildrenList resultChildren = (item as DynamicPropertiesWithParent<T>).Children;
          // Notifications are held back while the deserialized children are added, and adding each
          // child still sets its Parent.
          using (resultChildren.SuppressChangeNotifications())
          {
            Helper.Add<T>(resultChildren, children);
          }
        }
      }
    }
  }
}
