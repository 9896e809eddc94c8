/*
 * Treats a fixed sequence as a containment, so a value is contained when it occurs in the
 * sequence. The sequence can also be enumerated through this object. It is serialized as an array
 * named Items, passed through the Clone extension when cloned, and rebuilt by the nested Activator
 * through the IEnumerable constructor.
 */
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Containments
{
  public class EnumerableContainment<T> : NotifyPropertyChange, IContainment<T>, IEnumerable<T>
  {
    public EnumerableContainment(IEnumerable<T> items)
    {
      ValidationHelper.ValidateNonNullArgument(items, "items");

      _items = items;
      RegisterSubChange(true, items, "Items");
    }

    /// <summary>
    /// Unlike the IEnumerable constructor, this one does not register the array for sub-change
    /// tracking.
    /// </summary>
    public EnumerableContainment(params T[] items)
    {
      ValidationHelper.ValidateNonNullArgument(items, "items");

      _items = items;
    }

    public IEnumerable<T> Items { get { return _items; } }

    #region IContainment Members

    public bool Contains(T item)
    {
      return this.Items.Contains(item, (EqualityComparison<T>)null);
    }

    #endregion

    #region IEnumerable Members

    public IEnumerator<T> GetEnumerator()
    {
      return this.Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion

    #region IXmlWritable Members

    public void Serialize(ISerializationData data) {
      data.AddArray(_items, "Items", false);
    }

    #endregion

    #region ContainerNotifyPropertyChange Members

    protected override object DoClone(object context)
    {
      var clone = base.DoClone(context) as EnumerableContainment<T>;

      // The clone's items come from the Clone extension on the sequence and are registered on the
      // clone.
      clone._items = _items.Clone();
      clone.RegisterSubChange(true, clone._items, "Items");

      return clone;
    }

    #endregion
    public class Activator : IObjectActivator
    {
      #region IObjectActivator Members

      public bool CanFillProperties { get { return false; } }

      public object CreateObject(IDeserializationData data)
      {
        // An Items value that is not an IEnumerable<T> becomes null through the as cast and then
        // reaches the constructor's null validation.
        return new EnumerableContainment<T>(data.GetPropertyValue("Items") as IEnumerable<T>);
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotImplementedException();
      }

      #endregion
    }

    #region Variables

    private IEnumerable<T> _items;

    #endregion
  }
}
